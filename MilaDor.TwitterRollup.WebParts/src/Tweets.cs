using System;

namespace MilaDor.TwitterRollup.WebParts.TwitterRollup
{
    /// <summary>
    /// Holds one post: its text and creation time as parsed from the feed.
    /// </summary>
    public class Tweets
    {
        /// <summary>
        /// Gets or sets TwitterDate (of type DateTime)
        /// </summary>
        public DateTime TwitterDate
        {
            get;
            set;
        }
        /// <summary>
        /// Gets or sets TwitterBody (of type string)
        /// </summary>
        public string TwitterBody
        {
            get;
            set;
        }
    }
}
