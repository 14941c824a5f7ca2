/*
 * Shows the newest items of the SPTwitter list in the current web as a table of posts. Each post
 * has a placeholder picture, a retweet button, the message text with links added, and a relative
 * age with the author. CreateChildControls queries the list through GetAllTweets and keeps the
 * result in the items field. The retweet button's click handler later looks the clicked item up in
 * that same collection, and RetweetCurrentPost adds a new list item quoting it. Helpers in Common
 * build the link markup, the author link and the age text.
 */
namespace MilaDor.SPTwitter.WebParts.AllMessages
{
    using System;
    using System.Web.UI;

    using System.Web.UI.WebControls.WebParts;
    using System.ComponentModel;
    using System.ServiceModel.Syndication;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;
    using System.Security.Policy;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Utilities;

    [ToolboxItem(false)]
    public class AllMessages : WebPart
    {
        private const bool defaultShowAnonymousTweets = false;
        private const int defaultNumberOfTweets = 10;
        /// <summary>
        /// Words of the message being retweeted, split on single spaces; only RetweetCurrentPost
        /// fills and reads it.
        /// </summary>
        private string[] messageSplit;
        /// <summary>
        /// Set by CreateChildControls and read by retweetImage_Click, so the click handler relies
        /// on the child controls having been built earlier in the same request.
        /// </summary>
        private SPListItemCollection items;
        private static string TwitterList = "SPTwitter";
        /// <summary>
        /// Collects @-words as a comma-terminated string that RetweetCurrentPost appends to and
        /// then stores as a whole.
        /// </summary>
        private string mentions = string.Empty;
        /// <summary>
        /// Row limit passed to GetAllTweets; it is 10 until a shared personalization value replaces
        /// it.
        /// </summary>
        private int numberOfTweets = defaultNumberOfTweets;

        private bool showAnonymousTweets;
        [Description("")]
        [Category("Parameters")]
        [Personalizable(PersonalizationScope.Shared)]
        [WebBrowsable(true)]
        [WebDisplayName("Show Anonymous Tweets")]
        public bool ShowAnonymousTweets
        {
            get { return this.showAnonymousTweets; }
            set { this.showAnonymousTweets = value; }
        }

        [Description("")]
        [Category("Parameters")]
        [Personalizable(PersonalizationScope.Shared)]
        [WebBrowsable(true)]
        [WebDisplayName("Number Of Tweets to show")]
        public int NumberOfTweets 
        {
            get { return numberOfTweets; }
            set { numberOfTweets = value; }
        }

        public AllMessages()
        {
        }
        /// <summary>
        /// Builds one table row per list item: the left cell holds the picture and a retweet
        /// ImageButton, and the right cell holds the linked message text and a line with age and
        /// author. Any exception, such as the indexer finding no list with that title, ends in the
        /// catch below, so the part then renders nothing of its own.
        /// </summary>
        protected override void CreateChildControls()
        {
            
            base.CreateChildControls();

            // Root web URL of the site collection, used to build the retweet icon path under Style
            // Library.
            string site = SPContext.Current.Site.RootWeb.Url;
            try
            {
                SPWeb SPTwitterWeb = SPContext.Current.Web;
                    if (SPTwitterWeb != null)
                    {
                        //Allow unsafe update
                        SPTwitterWeb.AllowUnsafeUpdates = true;

                        
                        SPList SPTwitterList = SPTwitterWeb.Lists[TwitterList];
                        // GetAllTweets returns null when its query fails; items.Count then throws
                        // and control goes to the catch.
                        items = GetAllTweets(SPTwitterList, numberOfTweets);
                        if (items.Count > 0)
                        {
                            HtmlGenericControl table = new HtmlGenericControl("Table");
                            table.Attributes.Add("cellpadding", "3");
                            table.Attributes.Add("cellspacing", "0");
                            table.Attributes.Add("border", "0");
                            this.Controls.Add(table);
                           

                            foreach (SPListItem item in items)
                            {
                                HtmlGenericControl tr = new HtmlGenericControl("tr");
                                table.Controls.Add(tr);

                                HtmlGenericControl td = new HtmlGenericControl("td");                                
                                td.Attributes.Add("width", "42");
                                tr.Controls.Add(td);

                                HtmlGenericControl div = new HtmlGenericControl("div");
                                div.Attributes.Add("margin", "5px 5px 0px 0px");
                                td.Controls.Add(div);

                                
                                Image img = new Image();
                                // add the user image
                                img.ImageUrl = Common.GetUserProfilePicture(item);
                                div.Controls.Add(img);

                                ImageButton retweetImage = new ImageButton();
                                retweetImage.ImageUrl = site + "/Style Library/MilaDor/Images/retweet.png";
                                 
                                retweetImage.Click += new ImageClickEventHandler(retweetImage_Click);
                                // The list item ID doubles as the control ID, which is how
                                // retweetImage_Click finds the item again; item IDs are unique
                                // within a list, so each button ID is distinct.
                                retweetImage.ID = item.ID.ToString();
                                div.Controls.Add(retweetImage);

                                HtmlGenericControl tdTweet = new HtmlGenericControl("td");
                                tdTweet.Attributes.Add("margin-left", "5px");
                                tr.Controls.Add(tdTweet);

                                HtmlGenericControl divText = new HtmlGenericControl("div");
                                // AddWebAndTwitterLinks HTML-encodes the title before inserting
                                // anchors, which is why the result can be assigned as InnerHtml.
                                divText.InnerHtml = Common.AddWebAndTwitterLinks(item["Title"].ToString()) + "<br />";
                                tdTweet.Controls.Add(divText);

                                HtmlGenericControl divText1 = new HtmlGenericControl("div");
                                divText1.Attributes.Add("color", "#bdbabd");
                                // Age is measured from Modified rather than Created, so an edited
                                // post shows the time of its last change; the author comes from
                                // the Created By field.
                                divText1.InnerHtml = Common.GetDifferenceDate((DateTime)item["Modified"],DateTime.Now) + " by " + Common.GetUserDetails(item);
                                tdTweet.Controls.Add(divText1);
                            }
                        }
                    }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Parses the item ID back from the clicked button's ID and fetches that item from the
        /// collection loaded in CreateChildControls.
        /// </summary>
        void retweetImage_Click(object sender, ImageClickEventArgs e)
        {
            ImageButton btn = sender as ImageButton;
            int id = Convert.ToInt32(btn.ID);
            SPListItem selectedItem = items.GetItemById(id);
            RetweetCurrentPost(selectedItem);
        }
       



        private void RetweetCurrentPost(SPListItem selectedItem)
        {
            SPWeb SPTwitterWeb = SPContext.Current.Web;
                if (SPTwitterWeb != null)
                {
                    SPUtility.ValidateFormDigest();
                    //Allow unsafe update
                    SPTwitterWeb.AllowUnsafeUpdates = true;
                    SPList SPTwitterList = SPTwitterWeb.Lists[TwitterList];
                    SPListItem vListItem = SPTwitterList.Items.Add();

                    vListItem["Title"] = "RT @" + Common.GetSPUser(selectedItem, "Created By").Name + " " + selectedItem.DisplayName;
                    messageSplit = selectedItem.DisplayName.Split(' ');
                    foreach (string s in messageSplit)
                    {
                        if (s.StartsWith("@"))
                        {
                            mentions = mentions + s.Replace(',', ' ') + ",";
                        }
                    }
                    vListItem["TwitterMentions"] = mentions;
                    vListItem.Update();
                }
        }

        /// <summary>
        /// Returns up to numberOfTweets items ordered by Created, newest first; on any exception it
        /// returns null instead of throwing.
        /// </summary>
        public static SPListItemCollection GetAllTweets(SPList SPTwitterList, int numberOfTweets)
        {
            SPListItemCollection spListItemCollection = null;
            try
            {
                SPQuery _SPQuery = new SPQuery();
                _SPQuery.Query = string.Format(@"<OrderBy><FieldRef Name='Created' Ascending='FALSE'/></OrderBy>");
                _SPQuery.RowLimit = (uint)numberOfTweets;
                spListItemCollection = SPTwitterList.GetItems(_SPQuery);
            }
            catch (Exception e)
            {
            }

            return spListItemCollection;
        }
    }
}
