/*
 * Lists the newest SPTwitter items whose TwitterMentions field contains the current user's name
 * with spaces removed, writing the table markup straight to the output while rendering.
 * RenderContents calls GetAllTweets and writes one row per item using the Common helpers. It
 * writes "No Messages" for an empty result and the exception message on failure. No child controls
 * are built, so there is no retweet button or postback handling here.
 */
namespace MilaDor.SPTwitter.WebParts.MyMessages
{
    using System;
    using System.Web.UI;
    using System.Web.UI.WebControls.WebParts;
    using System.ComponentModel;
    using System.ServiceModel.Syndication;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;
    using System.Security;
    using System.Security.Policy;
    using Microsoft.SharePoint;

    [ToolboxItem(false)]
    public class MyMessages : WebPart
    {
        private const uint defaultNumberOfTweets = 10;
        private static string TwitterList = "SPTwitter";
        /// <summary>
        /// Passed straight to SPQuery.RowLimit, which is unsigned, so no cast is needed.
        /// </summary>
        private uint numberOfTweets = defaultNumberOfTweets;

        [Description("")]
        [Category("Parameters")]
        [Personalizable(PersonalizationScope.Shared)]
        [WebBrowsable(true)]
        [WebDisplayName("Number Of Tweets to show")]
        public uint NumberOfTweets
        {
            get { return numberOfTweets; }
            set { numberOfTweets = value; }
        }
        public MyMessages()
        {
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            // The base output is written first, then this part's own markup.
            base.RenderContents(writer);
            try
            {
                SPWeb SPTwitterWeb = SPContext.Current.Web;
                    if (SPTwitterWeb != null)
                    {
                        //Allow unsafe update
                        SPTwitterWeb.AllowUnsafeUpdates = true;
                        SPList SPTwitterList = SPTwitterWeb.Lists[TwitterList];
                        // A null collection from a failed query makes items.Count throw, which
                        // lands in the catch and is shown as an error.
                        SPListItemCollection items = GetAllTweets(SPTwitterList, numberOfTweets);
                        if (items.Count > 0)
                        {
                            writer.Write("<table cellpadding='3' cellspacing='0' border='0'>");                           
                            foreach (SPListItem item in items)
                            {                                
                                writer.Write("<tr>");
                                writer.Write("<td>");
                                writer.Write("<div style='margin:5px 5px 0px 0px;'>");
                                writer.Write("<img src='" + Common.GetUserProfilePicture(item) + "' border='0'/>");
                                writer.Write("</div>");
                                writer.Write("</td>");
                                writer.Write("<td style='margin-left:5px;'>");
                                writer.Write("<div>");
                                // The text is encoded and linked by AddWebAndTwitterLinks before
                                // it is written unchanged.
                                writer.Write(Common.AddWebAndTwitterLinks(item["Title"].ToString())+"<br />");
                                // Age runs from Modified up to the server's current local time.
                                writer.Write("<div style='color:#bdbabd;'>" + Common.GetDifferenceDate((DateTime)item["Modified"],DateTime.Now) + " by " + Common.GetUserDetails(item) + "</div><br />");
                                writer.Write("</div>");
                                writer.Write("</td>");
                                writer.Write("</tr>");
                            }
                            writer.Write("</table>");
                        }
                        else { writer.Write("No Messages"); }
                    }
            }
            catch (Exception ex)
            {
                // Failures are reported inline in the part instead of being passed on to the page.
                writer.Write("Error Displaying Messages : "+ex.Message);
            }
        }
        /// <summary>
        /// Returns up to numberOfTweets items, newest first, or null if building or running the
        /// query throws.
        /// </summary>
        public static SPListItemCollection GetAllTweets(SPList SPTwitterList, uint numberOfTweets)
        {
            SPListItemCollection spListItemCollection = null;
            try
            {
                SPQuery _SPQuery = new SPQuery();
                SPUser user = SPContext.Current.Web.CurrentUser;
                // Mentions are stored as "@Word," entries, so a user named "Jane Doe" is searched
                // as "JaneDoe", which matches a stored "@JaneDoe,". SecurityElement.Escape keeps
                // characters such as "&" or "<" in the name from breaking the CAML XML.
                _SPQuery.Query = string.Format(@"<Where><Contains><FieldRef Name='TwitterMentions' /><Value Type='Text'>{0}</Value></Contains></Where><OrderBy><FieldRef Name='Created' Ascending='FALSE'/></OrderBy>",SecurityElement.Escape(user.Name.Replace(" ","")));
                _SPQuery.RowLimit = numberOfTweets;
                spListItemCollection = SPTwitterList.GetItems(_SPQuery);
            }
            catch (Exception e)
            {
            }

            return spListItemCollection;
        }
    }
}
