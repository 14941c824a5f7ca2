/*
 * Tests the SPTwitter parts: NewMessage adding items to the SPTwitter list, AllMessages and
 * MyMessages listing them, and the Common helpers for elapsed time, links and authors. Postbacks
 * go through TestHost.Postback, which renders a freshly built page and then posts a second one
 * with the first one's hidden fields, including the form digest. Messages reads the list back with
 * the newest item first.
 */
namespace MilaDor.Tests
{
    using System;
    using System.Linq;
    using System.Security;
    using System.Web;
    using System.Web.UI.WebControls.WebParts;
    using MilaDor.SPTwitter.WebParts;
    using MilaDor.SPTwitter.WebParts.AllMessages;
    using MilaDor.SPTwitter.WebParts.MyMessages;
    using MilaDor.SPTwitter.WebParts.NewMessage;
    using Microsoft.SharePoint;
    using Xunit;

    public class SPTwitterTests
    {
        private static SPListItem[] Messages(SPWeb web)
        {
            // Sorted by ID, descending, so First is the newest item and Last the oldest.
            return web.Lists["SPTwitter"].GetItems(new SPQuery { Query = "<OrderBy><FieldRef Name='ID' Ascending='FALSE'/></OrderBy>" })
                .Cast<SPListItem>().ToArray();
        }

        private static PartsPage Page(WebPart part)
        {
            // Puts the part in the main zone with an empty iGoogle zone, just as TestHost.Render
            // does for a single part.
            return new PartsPage(new WebPart[0], new[] { part });
        }

        [Fact]
        public void PostingStoresTheMessageWithItsMentions()
        {
            SPWeb web = TestHost.LoadSite();

            // The fields address the part's first two children by their generated names: the text
            // box and the button that posts it.
            string html = TestHost.Postback(() => Page(new NewMessage { ID = "NewMessage" }),
                "NewMessage$ctl00=Hello @MilaDor and @SamPorter, see www.example.org", "NewMessage$ctl01=Post Message");

            SPListItem posted = Messages(web).First();
            // The loaded site holds two messages, so the new one gets ID 3.
            Assert.Equal(3, posted.ID);
            Assert.Equal("Hello @MilaDor and @SamPorter, see www.example.org", posted["Title"]);
            Assert.Equal("@MilaDor,@SamPorter ,", posted["TwitterMentions"]);
            // Created By holds the current user, the first site user, as an "id;#name" lookup
            // value.
            Assert.Equal("1;#Mila Dor", posted["Created By"]);
            Assert.Contains("/Style Library/MilaDor/Javascript/SPTwitter.js'></script>", html);
            Assert.Contains("(Maximum characters: 150)<br/><span class='charLeft'> </span>  Characters left", html);
        }

        [Fact]
        public void AnEmptyPostOrOneWithAnotherUsersDigestStoresNothing()
        {
            SPWeb web = TestHost.LoadSite();

            // An empty text is posted by a single user and adds no item.
            TestHost.Postback(() => Page(new NewMessage { ID = "NewMessage" }), "NewMessage$ctl00=", "NewMessage$ctl01=Post Message");
            // The page is viewed by the first user and posted by the second.
            int views = 0;
            // Postback builds the page twice, so the first build runs as SiteUsers[0] and the
            // second as SiteUsers[1]. The digest from the first view doesn't match the second
            // user, and the page wraps the part's SecurityException in HttpUnhandledException.
            var refused = Assert.Throws<HttpUnhandledException>(() => TestHost.Postback(() =>
            {
                web.CurrentUser = web.SiteUsers[views++];
                return Page(new NewMessage { ID = "NewMessage" });
            }, "NewMessage$ctl00=Hello", "NewMessage$ctl01=Post Message"));
            Assert.IsType<SecurityException>(refused.InnerException);

            // Neither post was stored; only the two loaded messages remain.
            Assert.Equal(2, Messages(web).Length);
        }

        [Fact]
        public void AllMessagesShowsTheNewestAndRetweetsOne()
        {
            SPWeb web = TestHost.LoadSite();
            // Taken before rendering, so the expected elapsed-time text is computed against nearly
            // the same moment as the part's own.
            DateTime now = DateTime.Now;

            string html = TestHost.Render(new AllMessages { ID = "AllMessages" });
            // An image button posts its name with .x and .y; the button named 1 belongs to the
            // newest message, and clicking it retweets that message.
            TestHost.Postback(() => Page(new AllMessages { ID = "AllMessages" }), "AllMessages$1.x=4", "AllMessages$1.y=4");

            Assert.Contains("<img src=\"/_layouts/images/O14_person_placeHolder_42.png\" /><input type=\"image\" name=\"AllMessages$1\" id=\"AllMessages_1\" src=\"http://localhost:8080/Style Library/MilaDor/Images/retweet.png\" />", html);
            Assert.Contains("<div>Welcome to the team <a href=\"/my/personal/MilaDor\" target=\"_blank\">@MilaDor</a> see <a href=\"http://example.org/welcome\" target=\"_blank\">http://example.org/welcome</a><br /></div>"
                + "<div color=\"#bdbabd\">" + Common.GetDifferenceDate(new DateTime(2026, 12, 12, 9, 15, 0), now) + " by <a href='/my/personal/Sam Porter'>Sam Porter</a></div>", html);
            Assert.True(html.IndexOf("Welcome to the team") < html.IndexOf("Weekly report"));
            SPListItem retweet = Messages(web).First();
            // The retweet is "RT @", the author's name and the original text, and it keeps only
            // the original text's mention.
            Assert.Equal("RT @Sam Porter Welcome to the team @MilaDor see http://example.org/welcome", retweet["Title"]);
            Assert.Equal("@MilaDor,", retweet["TwitterMentions"]);
        }

        [Fact]
        public void NumberOfTweetsLimitsBothLists()
        {
            SPWeb web = TestHost.LoadSite();
            // Added last, so it has the highest ID, but its Created value is earlier than the
            // loaded messages; with a limit of one, MyMessages must still choose the welcome
            // message.
            SPListItem mention = web.Lists["SPTwitter"].Items.Add();
            mention["Title"] = "Older news for @MilaDor";
            mention["TwitterMentions"] = "@MilaDor,";
            mention["Created"] = "2026-12-01T08:00:00";
            mention.Update();

            string all = TestHost.Render(new AllMessages { ID = "AllMessages", NumberOfTweets = 1 });
            string mine = TestHost.Render(new MyMessages { ID = "MyMessages", NumberOfTweets = 1 });

            Assert.Contains("Welcome to the team", all);
            Assert.DoesNotContain("Weekly report", all);
            Assert.Contains("Welcome to the team", mine);
            Assert.DoesNotContain("Older news", mine);
        }

        [Fact]
        public void MyMessagesShowsTheMessagesThatMentionTheCurrentUser()
        {
            TestHost.LoadSite();

            string html = TestHost.Render(new MyMessages { ID = "MyMessages" });

            Assert.Contains("<div>Welcome to the team <a href=\"/my/personal/MilaDor\" target=\"_blank\">@MilaDor</a>", html);
            Assert.Contains("by <a href='/my/personal/Sam Porter'>Sam Porter</a></div><br /></div></td></tr></table>", html);
            Assert.DoesNotContain("Weekly report", html);
        }

        [Fact]
        public void MyMessagesSaysWhenThereAreNoneOrTheyFail()
        {
            SPWeb web = TestHost.LoadSite();
            // The second site user is mentioned in no message, so the part shows its empty text
            // and no table.
            web.CurrentUser = web.SiteUsers[1];
            string none = TestHost.Render(new MyMessages { ID = "MyMessages" });
            Assert.Contains("No Messages", none);
            Assert.DoesNotContain("<table", none);

            // An empty web at the same URL has no SPTwitter list; the part catches the failure and
            // shows the exception message.
            SPContext.Current.Web = new SPWeb("http://localhost:8080") { CurrentUser = web.CurrentUser };
            Assert.Contains("Error Displaying Messages : List 'SPTwitter' does not exist at site with URL 'http://localhost:8080'.",
                TestHost.Render(new MyMessages { ID = "MyMessages" }));
        }

        [Theory]
        [InlineData(0, 0, 0, 5, "5 seconds ago")]
        [InlineData(0, 0, 12, 5, "12 minutes ago")]
        [InlineData(0, 1, 12, 0, "About an hour ago")]
        [InlineData(0, 5, 0, 0, "5 hours ago ")]
        [InlineData(1, 5, 0, 0, "Yesterday")]
        [InlineData(3, 0, 0, 0, "3 days ago")]
        [InlineData(0, 0, 0, -1, "Not valid")]
        public void DifferenceDateSaysHowLongAgo(int days, int hours, int minutes, int seconds, string expected)
        {
            var now = new DateTime(2026, 12, 13, 12, 0, 0);

            Assert.Equal(expected, Common.GetDifferenceDate(now - new TimeSpan(days, hours, minutes, seconds), now));
        }

        [Fact]
        public void WebAddressesAndMentionsBecomeLinks()
        {
            Assert.Equal(
                "See <a href=\"/my/personal/MilaDor\" target=\"_blank\">@MilaDor</a> &amp; <a href=\"http://example.org/a?b=1\" target=\"_blank\">http://example.org/a?b=1</a>"
                + " <a href=\"http://www.example.org\" target=\"_blank\">www.example.org</a>",
                Common.AddWebAndTwitterLinks("See @MilaDor & http://example.org/a?b=1 www.example.org"));
            // A scheme other than http is left as plain text.
            Assert.Equal("Debug it in chrome://inspect", Common.AddWebAndTwitterLinks("Debug it in chrome://inspect"));
        }

        [Fact]
        public void AnItemsAuthorIsItsCreatedByUser()
        {
            // The oldest item in the loaded site, created by the second user.
            SPListItem item = Messages(TestHost.LoadSite()).Last();

            Assert.Equal("Sam Porter", Common.GetSPUser(item, "Created By").Name);
            Assert.Equal("<a href='/my/personal/Sam Porter'>Sam Porter</a>", Common.GetUserDetails(item));
        }
    }
}
