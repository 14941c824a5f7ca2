/*
 * Renders a SharePoint web part that shows recent tweets for one or more comma-separated accounts
 * as a jQuery UI accordion, one collapsible section per account. Render writes the script and
 * style references, then asks GetTweets for each account's list. GetTweets answers only from a
 * static per-account cache; when an entry is missing or older than CacheTTL seconds, it starts a
 * background thread running Update, so fresh data appears on a later render. Update parses each
 * status and its date with ParseDateTime and stores the list in the cache.
 */
namespace MilaDor.TwitterRollup.WebParts.TwitterRollup
{
    using System;
    using System.Net;
    using System.Runtime.InteropServices;
    using System.Web.UI;
    using System.Web.UI.WebControls.WebParts;
    using System.ComponentModel;
    using System.Globalization;
    using System.Web.Script.Serialization;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Text.RegularExpressions;
    using System.Web;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Administration;
    using Microsoft.SharePoint.WebControls;

    [ToolboxItem(false)]
    public class TwitterRollup : WebPart
    {
        private const string defaultHeaderText = "Twitter Rollup";
        private const string defaultwrapperDivClass = "twitter_wrapper";
        private const string defaultaccount = "";
        private const int defaultTweets = 10;
        /// <summary>
        /// Cache lifetime in seconds; GetTweets compares each entry's age against it.
        /// </summary>
        private const int defaultcacheTTL = 600;
        string[] accountSplit;
        string currentAccount = string.Empty;
        string headerText = defaultHeaderText;
        string wrapperDivClass = defaultwrapperDivClass;
        string account = defaultaccount;
        int tweets = defaultTweets;
        int cacheTTL = defaultcacheTTL;

        /// <summary>
        /// Shared personalization stores one value for every user of the page, and WebBrowsable
        /// lists it in the tool pane.
        /// </summary>
        [Personalizable(PersonalizationScope.Shared)]
        [WebBrowsable(true)]
        [Description("")]
        [Category("Life In SharePoint")]
        [WebDisplayName("Header Text")]
        public string HeaderText
        {
            get
            {
                return this.headerText;
            }
            set
            {
                this.headerText = value;
            }

        }

        [WebBrowsable(true)]
        [Description("")]
        [WebDisplayName("Wrapper Div Class")]
        [Personalizable(PersonalizationScope.Shared)]
        [Category("Life In SharePoint")]
        public string WrapperDivClass
        {
            get
            {
                return this.wrapperDivClass;
            }
            set
            {
                this.wrapperDivClass = value;
            }

        }
        [WebBrowsable(true)]
        [Description("")]
        [WebDisplayName("Twitter Account")]
        [Personalizable(PersonalizationScope.Shared)]
        [Category("Life In SharePoint")]
        public string Account
        {
            get
            {
                return this.account;
            }
            set
            {
                this.account = value;
            }

        }
        /// <summary>
        /// Caps each section's list through Take; zero or a negative value leaves the lists empty.
        /// </summary>
        [WebBrowsable(true)]
        [Description("")]
        [WebDisplayName("Number of Tweets to show")]
        [Personalizable(PersonalizationScope.Shared)]
        [Category("Life In SharePoint")]
        public int Tweets
        {
            get
            {
                return this.tweets;
            }
            set
            {
                this.tweets = value;
            }

        }
        [WebBrowsable(true)]
        [Description("")]
        [WebDisplayName("Default Cache TTL")]
        [Personalizable(PersonalizationScope.Shared)]
        [Category("Life In SharePoint")]
        public int CacheTTL
        {
            get
            {
                return this.cacheTTL;
            }
            set
            {
                this.cacheTTL = value;
            }

        }
        protected override void Render(HtmlTextWriter writer)
        {
            string rootWeb = SPContext.Current.Site.RootWeb.Url;
            // An empty Account still yields one empty name, so one section is written; pieces are
            // not trimmed, so a space after a comma stays in the name and the cache key.
            accountSplit = account.Split(',');

            writer.Write( "<script type='text/javascript' src='" + rootWeb + "/Style Library/MilaDor/Javascript/jquery-1.4.2.js'></script>");
            writer.Write("<script type='text/javascript' src='" + rootWeb + "/Style Library/MilaDor/Javascript/jquery-ui-1.8.custom.min.js'></script>");
            writer.Write("<link rel='stylesheet' href='" + rootWeb + "/Style Library/MilaDor/css/TwitterRollup.css' title='default' type='text/css' media='screen' />");
            writer.Write("<link rel='stylesheet' href='" + rootWeb + "/Style Library/MilaDor/css/cupertino/jquery-ui-1.8.2.custom.css' title='default' type='text/css' media='screen' />");

            writer.Write("<script type='text/javascript'>");
            writer.Write("$(function() {");
            // Makes each h3 inside the accordion div a collapsible header for the div that follows
            // it, the pairing the loop below writes per account.
            writer.Write("$('#accordion').accordion({ header: 'h3', clearStyle: true, autoHeight: false, collapsible: true});");
            writer.Write("});");
            writer.Write("</script>");
            writer.Write("<div class=\"" + HttpUtility.HtmlEncode(wrapperDivClass) + "\" >");
            writer.Write("<div class='twitter_inner_wrapper'>");
            writer.Write("<div class='twitter_header'><h1><a href=\"http://www.twitter.com/" + HttpUtility.HtmlEncode(account) + "\">" + HttpUtility.HtmlEncode(headerText) + "</a></h1></div>");
            writer.Write("<div class='twitter_body'>");
            writer.Write("<div id='accordion'>");

            foreach (string accountName in accountSplit)
            {
                writer.Write("<div>");
                writer.Write("<h3><a href=\"#" + HttpUtility.HtmlEncode(accountName) + "\">" + HttpUtility.HtmlEncode(accountName) + "</a></h3>");
                writer.Write("<div>");
                writer.Write("<ul>");

                // On the first render for an account this is usually empty, because its fetch is
                // still running.
                foreach (var tweet in GetTweets(accountName).Take(this.Tweets))
                {
                    writer.Write("<li>");
                    // Encoding runs first, so the anchors added here are the only raw markup in
                    // the body; each match runs from the scheme to the next whitespace and becomes
                    // both href and link text.
                    string tweetBody = Regex.Replace(
                            (HttpUtility.HtmlEncode(tweet.TwitterBody)),
                            @"(?:https?|ftp)://[^\s]+",
                            x => "<a href='" + x.Value.Replace("'", "&quot;") + "'>" + x.Value + "</a>",
                            RegexOptions.Compiled | RegexOptions.IgnoreCase);
                    writer.Write("<div class='twitter_bodytext'>{0}</div>", tweetBody);
                    writer.Write("<div class='twitter_date'>{0}</div>", tweet.TwitterDate.ToString());
                    writer.Write("</li>");
                }
                writer.Write("</ul>");
                writer.Write("</div>");
                writer.Write("</div>");
            }
            writer.Write("</div>");
            writer.Write("</div>");
            writer.Write("<div class='twitter_footer'>");
            writer.Write("<img src='" + rootWeb + "/Style Library/MilaDor/images/twitter_logo.png' border='0' />");
            writer.Write("</div>");
            writer.Write("</div>");
            writer.Write("</div>");
        }

        public List<Tweets> GetTweets(string selectedAccount)
        {
            currentAccount = selectedAccount;
            // Refresh when the entry is missing or strictly older than CacheTTL: with 600, an
            // entry written 700 seconds ago starts a thread, one written 600 seconds ago does not;
            // every such call starts another thread, and nothing waits for it.
            if (!Cache.ContainsKey(currentAccount) || (DateTime.Now - Cache[currentAccount].Time).TotalSeconds > CacheTTL)
            {
                new Thread(Update).Start(currentAccount);
            }

            // A stale entry is still returned while its refresh runs; only a never-filled account
            // yields an empty list.
            if (!Cache.ContainsKey(currentAccount))
            {
                return new List<Tweets>();
            }
            return Cache[currentAccount].Data;
        }

        /// <summary>
        /// Static, so the cache is shared by every instance and request in the worker process and
        /// lasts until the application domain recycles; concurrent, as renders read it while the
        /// background threads add to it.
        /// </summary>
        static ConcurrentDictionary<string, CachedData<List<Tweets>>> Cache = new ConcurrentDictionary<string, CachedData<List<Tweets>>>();

        /// <summary>
        /// Runs on its own thread with the account name as the argument; any failure is swallowed,
        /// leaving the previous entry and its timestamp as they were, so the next render tries
        /// again.
        /// </summary>
        public void Update(object acc)
        {
            try
            {
                string account = (string)acc;

                List<Tweets> twitters = new List<Tweets>();
                JavaScriptSerializer js = new JavaScriptSerializer();
                // The screen name is appended to the query as given; the response is read as a
                // JSON array of objects, each a dictionary of its fields.
                List<Dictionary<string, object>> twitterData = js.Deserialize<List<Dictionary<string, object>>>(new WebClient().DownloadString("http://api.twitter.com/1/statuses/user_timeline.json?screen_name=" + account));
                foreach (Dictionary<string, object> single in twitterData)
                {
                    // Only the text and created_at fields are kept; a missing key or an unparsable
                    // date throws and drops the whole list for this account.
                    twitters.Add(new Tweets() { TwitterBody = (string)single["text"], TwitterDate = TwitterRollup.ParseDateTime((string)single["created_at"]) });
                }
                // TryAdd creates the entry only on a first fetch; setting Data then stamps the
                // time GetTweets measures age from.
                Cache.TryAdd(account, new CachedData<List<Tweets>>());
                Cache[account].Data = twitters;
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Reads a timeline date by fixed character positions: weekday, month abbreviation,
        /// two-digit day, HH:mm:ss, a five-character offset and the year, each separated by one
        /// space; shorter input throws from Substring.
        /// </summary>
        public static DateTime ParseDateTime(string date)
        {
            string dow = date.Substring(0, 3).Trim();
            string month = date.Substring(4, 3).Trim();
            string day = date.Substring(8, 2).Trim();
            string time = date.Substring(11, 9).Trim();
            string timeZone = date.Substring(20, 5).Trim();
            string year = date.Substring(25, 5).Trim();

            // Rebuilds the value as day-month-year time; the offset is not applied, so the result
            // keeps the clock time as written.
            string twitterDate = string.Format("{0}-{1}-{2} {3}", day, month, year, time);
            // The month is an English abbreviation, so the invariant culture reads it.
            return DateTime.Parse(twitterDate, CultureInfo.InvariantCulture);

        }
    }
}
