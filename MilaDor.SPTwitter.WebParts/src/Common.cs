/*
 * Shared helpers that the three message web parts use to turn a list item into display markup.
 * They produce message text with clickable links, an author link, a picture URL and a relative age
 * string.
 */
namespace MilaDor.SPTwitter.WebParts
{
    using System;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Text.RegularExpressions;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Utilities;
    using Microsoft.SharePoint.WebPartPages;

    public class Common
    {
        /// <summary>
        /// Adds links for web addresses and mentions
        /// </summary>
        /// <param name="input">Input to encode</param>
        /// <returns>Encoded input</returns>
        public static string AddWebAndTwitterLinks(string input)
        {
            string pat1 = @"(^|[\n ])((?i:https?|ftp)://[\w]+[^ \n\r\t< ]*)";
            string pat2 = @"(^|[\n ])((www|ftp)\.[^ \t\n\r< ]*)";
            string pat3 = @"(^|\s)@(\w+)";
            // Encoding comes first, so the anchors added by the replacements below are the only
            // live markup in the result.
            input = SPHttpUtility.HtmlEncode(input ?? string.Empty);
            input = Regex.Replace(input,pat1, " <a href=\"$2\" target=\"_blank\">$2</a>");
            input = Regex.Replace(input, pat2, " <a href=\"http://$2\" target=\"_blank\">$2</a>");
            // "@ann" becomes a link to /my/personal/ann, and the leading whitespace is kept.
            input = Regex.Replace(input, pat3, "$1<a href=\"/my/personal/$2\" target=\"_blank\">@$2</a>");
            return input;
        }
        /// <summary>
        /// Returns an anchor to the creator's personal path, using the HTML-encoded display name
        /// both in the path and as the link text.
        /// </summary>
        public static string GetUserDetails(SPListItem item)
        {
            SPUser SPCreatedBy = GetSPUser(item, "Created By");

            string Name = SPCreatedBy.Name;
            return string.Format("<a href='/my/personal/{0}'>{0}</a>", SPHttpUtility.HtmlEncode(Name));
        }
        public static string GetUserProfilePicture(SPListItem item)
        {
            // Every item gets the same placeholder image; the item argument is not read.
            return "/_layouts/images/O14_person_placeHolder_42.png";
        }
        /// <summary>
        /// Returns the user stored in the named field, or null when that field is not a user field,
        /// its value is empty or the value does not parse as a user value.
        /// </summary>
        public static SPUser GetSPUser(SPListItem item, string key)
        {
            SPFieldUser user = item.Fields[key] as SPFieldUser;
            if (user != null && item[key] != null)
            {
                SPFieldUserValue fieldValueUser = user.GetFieldValue(item[key].ToString()) as SPFieldUserValue;
                if (fieldValueUser != null)
                {
                    return fieldValueUser.User;
                }
            }

            return null;
        }
        /// <summary>
        /// Reports the largest non-zero component of the gap: 1 day 3 h gives "Yesterday", 3 days
        /// gives "3 days ago", 1 h 20 min gives "About an hour ago" and 45 min 30 s gives "45
        /// minutes ago". It reads the Days, Hours, Minutes and Seconds components, not totals. A
        /// zero gap keeps the initial "0 seconds ago", and a TweetDate later than NowDate returns
        /// "Not valid".
        /// </summary>
        public static string GetDifferenceDate(DateTime TweetDate, DateTime NowDate)
        {
            if (DateTime.Compare(NowDate, TweetDate) >= 0)
            {
                TimeSpan interval = NowDate.Subtract(TweetDate);
                string timeago = string.Format("{0} seconds ago", interval.Seconds);
                if (interval.Days > 0)
                {
                    if (interval.Days < 2) { timeago = "Yesterday"; }
                    else
                        timeago = string.Format("{0} days ago", interval.Days);
                }
                if (interval.Days < 1 && interval.Hours > 0)
                {
                    if ((interval.Hours < 2))
                    { timeago = "About an hour ago"; }
                    else { timeago = string.Format("{0} hours ago ", interval.Hours); }
                }
                if ((interval.Days < 1 && interval.Hours < 1 && interval.Minutes > 0)) { timeago = string.Format("{0} minutes ago", interval.Minutes); }
                if ((interval.Days < 1 && interval.Hours < 1 && interval.Minutes < 1 && interval.Seconds > 0)) { timeago = string.Format("{0} seconds ago", interval.Seconds); }
                return timeago;
            }
            return "Not valid";
        }
    }
}
