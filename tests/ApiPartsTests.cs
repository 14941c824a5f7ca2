namespace MilaDor.Tests
{
    using System;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Threading;
    using MilaDor.TwitterRollup.WebParts.TwitterRollup;
    using MilaDor.Weather.MetroWeather;
    using Xunit;

    /// <summary>
    /// The parts that call the outside APIs, here answered by the API stand-in.
    /// </summary>
    public class ApiPartsTests
    {
        /// <summary>
        /// The weather stylesheet is found from the repository root that TestHost derives, so every
        /// weather render here uses the same XSLT.
        /// </summary>
        private static readonly string Xslt = Path.Combine(TestHost.Repository,
            "MilaDor.Weather.MetroWeather/src/Style Library/MilaDor.Weather/xsl/MetroWeather.xslt");

        /// <summary>
        /// xUnit makes a new instance for each test, so every test starts on a freshly loaded site
        /// with the proxy set.
        /// </summary>
        public ApiPartsTests()
        {
            TestHost.LoadSite();
            TestHost.UseApiStandIn();
        }

        [Fact]
        public void RollupShowsEachAccountsPostsFromItsCacheAfterTheFirstView()
        {
            // A new part is built on each call, so only state kept outside the part carries from
            // one view to the next.
            Func<string> render = () => TestHost.Render(new TwitterRollup { ID = "Rollup", Account = "milador,spdev,nobody", Tweets = 1 });

            string first = render();
            string later = first;
            // The first view finds no posts yet, as the first assertion shows, so this re-renders
            // every 100 ms until the second account's list has an item, for at most 20 seconds.
            for (Stopwatch wait = Stopwatch.StartNew(); !later.Contains("spdev\">spdev</a></h3><div><ul><li>") && wait.Elapsed.TotalSeconds < 20; Thread.Sleep(100))
            {
                later = render();
            }

            Assert.Contains("<h3><a href=\"#milador\">milador</a></h3><div><ul></ul></div>", first);
            // The date is joined in with DateTime's default formatting, so the expected text
            // follows the current culture just as the rendered text does.
            Assert.Contains("<h3><a href=\"#milador\">milador</a></h3><div><ul><li><div class='twitter_bodytext'>Promoted Links now come with background images: "
                + "<a href='http://example.org/promoted-links'>http://example.org/promoted-links</a></div><div class='twitter_date'>"
                + new DateTime(2026, 12, 11, 16, 20, 5) + "</div></li></ul></div>", later);
            Assert.Contains("<h3><a href=\"#spdev\">spdev</a></h3><div><ul><li><div class='twitter_bodytext'>Web part zones that look like widgets; debug them in chrome://inspect</div>", later);
            Assert.Contains("<h3><a href=\"#nobody\">nobody</a></h3><div><ul></ul></div>", later);
        }

        [Fact]
        public void TwitterDatesAreReadFromTheirFixedPlacesWhateverTheServersCulture()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // Thai culture uses a Buddhist calendar by default, so a culture-bound parse would
            // give a different year than the expected 2008.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("th-TH");
            try
            {
                Assert.Equal(new DateTime(2008, 8, 27, 13, 8, 45), TwitterRollup.ParseDateTime("Wed Aug 27 13:08:45 +0000 2008"));
            }
            finally
            {
                // Restored in finally so that later tests on this thread run under the original
                // culture.
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void WeatherShowsEachLocationWithItsForecastThroughTheXslt()
        {
            // The assertions below show the format: ';' separates locations, braces give a display
            // name and the text after a comma a colour; Sydney, given no colour, is still drawn
            // blue.
            string html = TestHost.Render(new MetroWeather { ID = "Weather", WeatherLocation = "London{Home},blue;Sydney", NumDays = 2, ApiKey = "key", XsltPath = Xslt });

            Assert.Contains("<div class=\"MetroWeather Horizontal\">", html);
            Assert.Contains("<div class=\"Location\" style=\"background-color:blue\">\n    <h3 class=\"Name\">Home</h3>\n    <div class=\"Time\">"
                + DateTime.UtcNow.ToString("yyyy-MM-dd"), html);
            // The icon follows the local hour: after 19 or before 6 it is the moon, so at 20:00
            // the text is "cloud moon".
            string sky = DateTime.Now.Hour > 19 || DateTime.Now.Hour < 6 ? "cloud moon" : "cloud sun";
            Assert.Contains("<div class=\"Condition\"><span class=\"climacon " + sky + "\"></span>" + sky + "</div>\n    <div class=\"Wind\">sw\u00a09mph</div>\n"
                + "    <div class=\"CurrentTemp\">7&deg;C</div>\n    <div class=\"MinMax\">Min: 4&deg;C\u00a0Max: 9&deg;C</div>", html);
            // With NumDays = 2 the list ends with tomorrow's forecast, its day name abbreviated in
            // the current culture.
            Assert.Contains("<li><span class=\"Day\">" + DateTime.Today.AddDays(1).ToString("ddd")
                + "</span><span class=\"climacon cloud\"></span>cloud<span class=\"Wind\">w\u00a014mph</span><span class=\"MaxTemp\">8&deg;C</span></li>\n    </ul>", html);
            Assert.Contains("<div class=\"Location\" style=\"background-color:blue\">\n    <h3 class=\"Name\">Sydney</h3>", html);
            // The part adds its icon font stylesheet to the page head, which PartsPage provides.
            Assert.Contains("<head><link href=\"http://localhost:8080/Style Library/MilaDor.Weather/css/climacons-font.css\" rel=\"stylesheet\" type=\"text/css\" />", html);
        }

        [Theory]
        [InlineData("London,blue", "", "No Params Set.  Please Configure WebPart")]
        [InlineData("Atlantis,blue", "key", "An Error occurred.  Object reference not set to an instance of an object\n</div>")]
        public void WeatherSaysWhatIsWrong(string location, string apiKey, string expected)
        {
            // Each case gets its own ID, because the caching test shows that a render reusing an
            // ID can get the earlier location's result. An empty key gives the configuration
            // message; an unknown location gives the error text with the message of the exception.
            Assert.Contains(expected, TestHost.Render(new MetroWeather { ID = "Weather" + location, WeatherLocation = location, ApiKey = apiKey, XsltPath = Xslt }));
        }

        [Fact]
        public void WeatherIsCachedForAMinuteUnlessForced()
        {
            // The ID stays fixed while the location and the query vary.
            Func<string, string, string> render = (location, query) =>
                TestHost.Render(new MetroWeather { ID = "CachedWeather", WeatherLocation = location, NumDays = 1, ApiKey = "key", XsltPath = Xslt }, query);

            render("London,blue", string.Empty);
            // Within the minute, Sydney still gets London's cached 7°C.
            Assert.Contains("<div class=\"CurrentTemp\">7&deg;C</div>", render("Sydney,green", string.Empty));
            // Force=1 in the query skips the cache and fetches Sydney's 26°C.
            Assert.Contains("<div class=\"CurrentTemp\">26&deg;C</div>", render("Sydney,green", "Force=1"));
            // The forced fetch replaced the cached result, so an unforced render now shows Sydney
            // too.
            Assert.Contains("<div class=\"CurrentTemp\">26&deg;C</div>", render("Sydney,green", string.Empty));
        }
    }
}
