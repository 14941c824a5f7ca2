/*
 * Checks the Promoted Links list as the loaded site defines it, the PromotedLinks part's tiles,
 * header and messages, and the column readers in Utilities that the part relies on.
 */
namespace MilaDor.Tests
{
    using System;
    using System.Linq;
    using System.Text.RegularExpressions;
    using MilaDor.PromotedLinks.Common;
    using MilaDor.PromotedLinks.Common.WebParts.PromotedLinks;
    using Microsoft.SharePoint;
    using Xunit;

    public class PromotedLinksTests
    {
        [Fact]
        public void AddingTheListUnhidesItsOrderFieldAndKeepsItOutOfListSettings()
        {
            SPField order = TestHost.LoadSite().Lists["Promoted Links"].Fields["Order"];

            // The Order field is visible in the schema yet stays out of list settings.
            Assert.Contains("Hidden=\"FALSE\"", order.SchemaXml);
            Assert.False(order.ShowInListSettings);
        }

        [Fact]
        public void TilesComeInOrderWithTheirIconOrImageAndLaunchBehaviour()
        {
            TestHost.LoadSite();

            string html = TestHost.Render(new PromotedLinks { ID = "Links", ListName = "Promoted Links", TileBGColour = "#2d89ef" });

            Assert.Contains("<style>.tile{background-color:#2d89ef!important;}</style><div class='PromotedLinksHeader'>Promoted Links</div>", html);
            // Titles are taken from the h4 elements in document order, so this asserts that the
            // tiles are sorted by Order.
            Assert.Equal(new[] { "Documents", "Team Calendar", "Weather" },
                Regex.Matches(html, "<h4>([^<]*)</h4>").Cast<Match>().Select(match => match.Groups[1].Value));
            // A tile with no image shows an icon, and a tile with no launch option gets a plain
            // link.
            Assert.Contains("<div class='tile'><a href='http://example.org/documents' ><div class='tileContents'><div class='tileImage'><i class='icon-folder-open'></i></div>"
                + "<div class='tileCaption'><h4>Documents</h4><p>Shared documents</p></div></div></a></div>", html);
            // A dialog tile's URL is passed to PromotedLinksDialog with its quotes encoded as
            // &#39;.
            Assert.Contains("<a href='http://example.org/calendar' onclick=\"return PromotedLinksDialog(&#39;http://example.org/calendar&#39;);\">", html);
            Assert.Contains("<a href='http://example.org/weather' target='_blank'><div class='tileContents'><div class='tileImage'><img src='http://example.org/weather.png' border='0' />", html);
        }

        [Theory]
        [InlineData(null, null, "No List Configured")]
        [InlineData("Empty", null, "No Items Found")]
        [InlineData("Missing", null, "Please Try Again. List &#39;Missing&#39; does not exist at site with URL &#39;http://localhost:8080&#39;.")]
        [InlineData("Promoted Links", "Our links", "<div class='PromotedLinksHeader'>Our links</div>")]
        public void TheHeaderAndMessagesFollowTheConfiguration(string listName, string title, string expected)
        {
            // Each case runs on a fresh site with an extra list that has no items; a null name, a
            // missing list and an empty list each give their own message.
            TestHost.LoadSite().Lists.Add("Empty");

            string html = TestHost.Render(new PromotedLinks { ID = "Links", ListName = listName, WebPartTitle = title });

            Assert.Contains(expected, html);
        }

        [Fact]
        public void ColumnsAreReadAsStringIntOrObjectAndMissingOnesAreRefused()
        {
            // Sorted by Order, so the first item is Documents, with Order 1.
            SPListItem item = TestHost.LoadSite().Lists["Promoted Links"].GetItems(new SPQuery { Query = "<OrderBy><FieldRef Name='Order' /></OrderBy>" }).Cast<SPListItem>().First();

            Assert.Equal("Documents", Utilities.GetColumnStringValue(item, "Title"));
            Assert.Equal(1, Utilities.GetColumnIntValue(item, "Order"));
            // GetColumnValue returns the stored number, a double, while GetColumnIntValue converts
            // it to int.
            Assert.Equal(1.0, Utilities.GetColumnValue(item, "Order"));
            // An empty column reads as an empty string, not null.
            Assert.Equal(string.Empty, Utilities.GetColumnStringValue(item, "PromotedLinksBackgroundImageLocation"));
            Assert.Throws<ArgumentNullException>(() => Utilities.GetColumnStringValue(null, "Title"));
            var missing = Assert.Throws<ArgumentOutOfRangeException>(() => Utilities.GetColumnIntValue(item, "Missing"));
            // A missing field is refused with a message that names both the list and the field.
            Assert.Contains("List Promoted Links does not contain field named Missing", missing.Message);
        }
    }
}
