/*
 * Renders a SharePoint web part that shows current weather, local time and an optional forecast
 * for one or more configured locations. CreateChildControls registers the CSS and script includes
 * and checks the required settings. It then calls GetLocationXml and GetTimeXml, which each return
 * one XmlDocument per WeatherLocation entry in entry order, from a one-minute cache keyed by the
 * part's ID or from fresh HTTP requests. RenderWeeksWeather turns each pair of documents into a
 * Location element under a shared Locations root, and ConvertXml runs that XML through the
 * configured XSLT to produce the HTML that is added as a literal control. Any exception along that
 * path is caught and shown as an encoded message.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Permissions;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls.WebParts;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Xml.Xsl;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;

namespace MilaDor.Weather.MetroWeather
{
    /// <summary>
    /// Keeps the part out of the designer toolbox; it is still deployed and added as a SharePoint
    /// web part.
    /// </summary>
    [ToolboxItemAttribute(false)] 
    public class MetroWeather : WebPart
    {
        /// <summary>
        /// Path is relative to the site collection's root web; CreateChildControls prefixes the
        /// root web URL.
        /// </summary>
        private const string JsjQueryFileName = "/Style Library/MilaDor.Weather/js/jquery.latest.js";
        /// <summary>
        /// Registration key, so a page with several instances of this part emits the jQuery include
        /// only once.
        /// </summary>
        private const string JsjQueryIncludeScriptKey = "jQueryIncludeScript";

        private const string JsFileName = "/Style Library/MilaDor.Weather/js/Weather.js";
        private const string JsIncludeScriptKey = "jsWeatherIncludeScript";

        /// <summary>
        /// {0} is the script language; {1}{2} concatenates root web URL and file path directly, so
        /// the path must start with "/".
        /// </summary>
        private const string IncludeScriptFormat = "<script language=\"{0}\" src=\"{1}{2}\"></script>";

        /// <summary>
        /// Entries are separated by ';', each as "location,colour" with the colour optional; the
        /// location may hold a "{display name}" part that GetLocationName splits out, e.g.
        /// "London{Head Office},red;Paris".
        /// </summary>
        [WebDescription("Weather Location"),
         Personalizable(PersonalizationScope.Shared),
         WebBrowsable(true),
         Category("MilaDor Config"),
         WebDisplayName("Weather Location")]
        public string WeatherLocation { get; set; }

        /// <summary>
        /// Sent as num_of_days on the weather request; zero or less suppresses the Forcast element
        /// in RenderWeeksWeather.
        /// </summary>
        [WebDescription("Number of Days forcast (Max 5)"),
         WebDisplayName("Number of Days forcast (Max 5)"),
         Personalizable(PersonalizationScope.Shared),
         WebBrowsable(true),
         Category("MilaDor Config")]
        public int NumDays { get; set; }

        /// <summary>
        /// Sent as the key parameter on both the weather and the time-zone requests; empty means
        /// nothing is fetched.
        /// </summary>
        [Personalizable(PersonalizationScope.Shared),
         WebDisplayName("API Key"),
         Category("MilaDor Config"),
         WebDescription("API Key"),
         WebBrowsable(true)]
        public string ApiKey { get; set; }

        /// <summary>
        /// Loaded through an XmlUrlResolver using the default credentials, so it may be a URL or a
        /// path the app identity can read.
        /// </summary>
        [WebBrowsable(true),
         WebDisplayName("XSLT Path"),
         WebDescription("XSLT Path"),
         Personalizable(PersonalizationScope.Shared),
         Category("MilaDor Config")]
        public string XsltPath { get; set; }

        /// <summary>
        /// Written by name (e.g. "SummaryVertical") as the DisplayType attribute of the Locations
        /// root, so the stylesheet matches on these names and renaming a value changes what it
        /// sees.
        /// </summary>
        [WebDescription("Display Type"),
         WebDisplayName("Display Type"),
         WebBrowsable(true),
         Personalizable(PersonalizationScope.Shared),
         Category("MilaDor Config")]
        public DisplayType WeatherDisplayType { get; set; }

        /// <summary>
        /// Both lists hold one document per WeatherLocation entry in the same order;
        /// CreateChildControls pairs them by index.
        /// </summary>
        private List<XmlDocument> xmlList;
        private List<XmlDocument> xmlTimeList;
        /// <summary>
        /// Set from the Force query-string value by both GetLocationXml and GetTimeXml before they
        /// check the cache.
        /// </summary>
        private bool forceUpdate;

        /// <summary>
        /// Parses the XML string into an XPathDocument, compiles the stylesheet with document() and
        /// embedded script disabled, and returns the transform output. No XSLT arguments are
        /// passed, and the stylesheet is compiled again on every call.
        /// </summary>
        public string ConvertXml(string xmlDoc, string xsltPath)
        {
            var resolver = new XmlUrlResolver { Credentials = CredentialCache.DefaultCredentials };
            var settings = new XsltSettings(false, false);

            var xpathNavigable = new XPathDocument(new StringReader(xmlDoc));
            var transform = new XslCompiledTransform();
            transform.Load(xsltPath, settings, resolver);

            var sw = new StringWriter();
            transform.Transform(xpathNavigable, null, sw);

            return sw.ToString();
        }

        public enum DisplayType
        {
            Horizontal,
            Vertical,
            SummaryHorizontal,
            SummaryVertical
        }

        protected override void OnInit(EventArgs e)
        {
            // Removes the title bar and border. ExportMode All places every personalizable
            // property, the API key among them, in an exported .webpart file.
            ChromeType = PartChromeType.None;
            base.OnInit(e);
            
            ExportMode = WebPartExportMode.All;
        }



        protected override void CreateChildControls()
        {
            // Both stylesheets come from the root web's Style Library and need SPContext.Current,
            // so this only works inside a SharePoint request.
            Microsoft.SharePoint.WebControls.CssRegistration.Register(SPContext.Current.Site.RootWeb.Url + "/Style Library/MilaDor.Weather/css/climacons-font.css", true);
            Microsoft.SharePoint.WebControls.CssRegistration.Register(SPContext.Current.Site.RootWeb.Url + "/Style Library/MilaDor.Weather/css/Weather.css", true);

            var clientScriptManager = Page.ClientScript;
            string formattedScriptText;

            // The IsClientScriptBlockRegistered check stops a second instance on the same page
            // from adding the include again.
            if (!(clientScriptManager.IsClientScriptBlockRegistered(JsjQueryIncludeScriptKey)))
            {
                formattedScriptText = string.Format(IncludeScriptFormat,
                                                    "javascript",
                                                    SPContext.Current.Site.RootWeb.Url,
                                                    JsjQueryFileName);

                clientScriptManager.RegisterClientScriptBlock(GetType(), JsjQueryIncludeScriptKey,
                                                              formattedScriptText);
            }

            if (!(clientScriptManager.IsClientScriptBlockRegistered(JsIncludeScriptKey)))
            {
                formattedScriptText = string.Format(IncludeScriptFormat,
                                                    "javascript",
                                                    SPContext.Current.Site.RootWeb.Url,
                                                    JsFileName);

                clientScriptManager.RegisterClientScriptBlock(GetType(), JsIncludeScriptKey, formattedScriptText);
            }

            // Location, XSLT path and key are required; NumDays and display type fall back to
            // their defaults (0 and Horizontal).
            if (!(string.IsNullOrEmpty(WeatherLocation)) && !(string.IsNullOrEmpty(XsltPath)) &&
                !(string.IsNullOrEmpty(ApiKey)))
            {
                try
                {
                    //Root Element
                    var Locations = new XElement("Locations");
                    // The enum is stored through ToString, giving its member name.
                    Locations.SetAttributeValue("DisplayType", WeatherDisplayType);

                    //LocationsXml
                    xmlList = GetLocationXml();

                    
                    // Built from the same WeatherLocation split as the weather list, so its
                    // entries line up with xmlList by index.
                    xmlTimeList = GetTimeXml();

                    // Index i selects the ith ';' entry, its weather document and its time
                    // document. For "London,red;Paris", i=0 gives colour "red" and name "London",
                    // and i=1 gives a null colour and name "Paris".
                    for (int i = 0; i < xmlList.Count; i++)
                    {
                        // ElementAtOrDefault(1) returns null when the entry has no comma;
                        // RenderWeeksWeather then uses "blue".
                        var Colour = WeatherLocation.Split(';')[i].Split(',').ElementAtOrDefault(1);
                        RenderWeeksWeather(xmlList[i], xmlTimeList[i], Colour, Locations, GetLocationName(WeatherLocation.Split(';')[i].Split(',')[0], false));
                    }


                    // Locations is serialized and parsed again by ConvertXml rather than passed as
                    // a node.
                    var transformedXmlString = ConvertXml(Locations.ToString(), XsltPath);

                    Controls.Add(new LiteralControl(transformedXmlString));
                }
                catch (Exception e)
                {
                    // Covers network, XML, XSLT and missing-node failures alike; the message is
                    // HTML-encoded before it is written to the page.
                    Controls.Add(new LiteralControl("An Error occurred.  " + HttpUtility.HtmlEncode(e.Message)));
                }
            }
            else
            {
                Controls.Add(new LiteralControl("No Params Set.  Please Configure WebPart"));
            }
        }

        /// <summary>
        /// Maps a condition code string to a space-separated set of icon words; codes sharing a
        /// result use case fall-through, and any unlisted code, including empty, falls back to
        /// "cloud".
        /// </summary>
        private static string ConvertWeatherCode(string code, bool manageDayNight) //night = on etc.
        {
            //http://developer.worldweatheronline.com/api/weather-icons.aspx
            string returnval;
            switch (code)
            {
                case "119": //Cloudy
                    {
                        returnval = "cloud";
                        break;
                    }
                case "116": //Partly Cloudy/Fine
                    {
                        returnval = "cloud sun";
                        break;
                    }
                case "356":
                    {
                        returnval = "rain";
                        break;
                    }
                case "293":
                    {
                        returnval = "rain sun";
                        break;
                    }
                case "353": //Light rain showers
                    {
                        returnval = "showers";
                        break;
                    }
                case "299":
                case "302":
                    {
                        returnval = "showers sun";
                        break;
                    }
                case "308":
                case "359": //tormenting rain
                    {
                        returnval = "downpour";
                        break;
                    }
                case "305": //tormenting rain
                    {
                        returnval = "downpour sun";
                        break;
                    }
                case "176": //Drizzle 
                    {
                        returnval = "drizzle sun";
                        break;
                    }
                case "320":
                case "317":
                case "365":
                    {
                        returnval = "sleet";
                        break;
                    }
                case "182":
                case "362":
                    {
                        returnval = "sleet sun";
                        break;
                    }
                case "374":
                case "377":
                case "350":
                    {
                        returnval = "hail";
                        break;
                    }
                case "281":
                case "284":
                case "314":
                    {
                        returnval = "flurries";
                        break;
                    }
                case "266":
                case "185":
                case "311":
                    {
                        returnval = "flurries sun";
                        break;
                    }
                case "227":
                case "329":
                case "332":
                case "335":
                case "338":
                case "371":
                case "395":
                    {
                        returnval = "snow";
                        break;
                    }
                case "368":
                case "323":
                case "326":
                case "179":
                    {
                        returnval = "snow sun";
                        break;
                    }
                case "248":
                case "260":
                    {
                        returnval = "fog";
                        break;
                    }
                case "143":
                    {
                        returnval = "haze";
                        break;
                    }
                case "122":
                    {
                        returnval = "haze sun";
                        break;
                    }
                case "230":
                    {
                        returnval = "wind";
                        break;
                    }
                case "392":
                case "389":
                    {
                        returnval = "lightning";
                        break;
                    }
                case "200":
                    {
                        returnval = "lightning sun";
                        break;
                    }
                case "113": 
                    {
                        returnval = "sun";
                        break;
                    }
                default: //Cloudy
                    {
                        returnval = "cloud";
                        break;
                    }
            }

            // Only the current-condition call passes true. The test uses the server clock, not the
            // location's local time.
            if (manageDayNight)
            {
                // Hours above 19 or below 6 means 20:00 to 05:59. At 22:00 "cloud sun" becomes
                // "cloud moon"; at 19:30 Hours is 19, so it stays "cloud sun".
                if (DateTime.Now.TimeOfDay.Hours > 19 || DateTime.Now.TimeOfDay.Hours < 6)
                {
                    returnval = returnval.Replace("sun", "moon");
                }
            }

            return returnval;
        }

        /// <summary>
        /// Appends one Location element to locations, with current conditions and today's range,
        /// plus a Forcast child when forecast days exist. The [0] lookups assume the documents
        /// contain the expected nodes. An empty node list yields a null node, and
        /// RetrieveXmlNodeValue then throws, which CreateChildControls catches.
        /// </summary>
        private void RenderWeeksWeather(XmlDocument weatherXmLdoc, XmlDocument timeXmLdoc, string colour, XElement locations, string displayName)
        {
            if (string.IsNullOrEmpty(colour))
                colour = "blue";

            var timeNodeList = timeXmLdoc.SelectNodes("/data/time_zone");
            // The localtime text is copied unchanged into the Time element.
            var time = RetrieveXmlNodeValue(timeNodeList[0], "localtime");

            var currentConditionsNodeList = weatherXmLdoc.SelectNodes("/data/current_condition");
            var dayDetailsNodeList = weatherXmLdoc.SelectNodes("/data/weather");

            // Only the current condition gets the night substitution; forecast days always keep
            // "sun".
            var currentConditionWeatherCode = ConvertWeatherCode(RetrieveXmlNodeValue(currentConditionsNodeList[0], "weatherCode"), true);
            var currentConditionWeatherDirection = RetrieveXmlNodeValue(currentConditionsNodeList[0], "winddir16Point").ToLower();
            // The unit is appended directly, e.g. "7" becomes "7mph".
            var currentConditionWeatherSpeed = RetrieveXmlNodeValue(currentConditionsNodeList[0], "windspeedMiles").ToLower() + "mph";

            // An empty display name falls back to the query text echoed in the weather response.
            var location = string.IsNullOrEmpty(displayName) ? RetrieveXmlNodeValue(weatherXmLdoc, "/data/request/query") : displayName;

            // The value is the literal text "&deg;C"; XElement escapes the ampersand on
            // serialization, and parsing in ConvertXml restores it, so the stylesheet receives
            // those characters.
            var currentTemp = RetrieveXmlNodeValue(currentConditionsNodeList[0], "temp_C") + "&deg;C";
            // Max and min come from the first weather node, the first forecast day in the
            // response.
            var currentMaxTemp = "Max: " + RetrieveXmlNodeValue(dayDetailsNodeList[0], "tempMaxC") + "&deg;C";
            var currentMinTemp = "Min: " + RetrieveXmlNodeValue(dayDetailsNodeList[0], "tempMinC") + "&deg;C";

            // New XML Nodes
            var newLocation = new XElement("Location", new XElement("Name", location),
                                                 new XElement("Time", time),
                                                 new XElement("Colour", colour),
                                                 new XElement("WeatherCode", currentConditionWeatherCode),
                                                 new XElement("WindDirection", currentConditionWeatherDirection),
                                                 new XElement("WindSpeed", currentConditionWeatherSpeed),
                                                 new XElement("CurrentTemp", currentTemp),
                                                 new XElement("CurrentMinTemp", currentMinTemp),
                                                 new XElement("CurrentMaxTemp", currentMaxTemp));

            locations.Add(newLocation);

            // The number of DayOfWeek elements follows the weather nodes in the response, which
            // include today, not NumDays directly.
            if ((dayDetailsNodeList.Count > 0) && NumDays > 0) //including todays weather
            {
                var days = new XElement("Forcast");

                newLocation.Add(days);

                    foreach (XmlNode dayDetail in dayDetailsNodeList)
                    {
                        // Parsed with the current culture, and ToString("ddd") gives the
                        // abbreviated day name in that culture.
                        var date = DateTime.Parse(RetrieveXmlNodeValue(dayDetail, "date"));


                        var weatherCode = ConvertWeatherCode(RetrieveXmlNodeValue(dayDetail, "weatherCode"), false);
                        var winddirection = RetrieveXmlNodeValue(dayDetail, "winddirection").ToLower();
                        var windspeedMiles = RetrieveXmlNodeValue(dayDetail, "windspeedMiles").ToLower() + "mph";
                        var dayMaxTemp = RetrieveXmlNodeValue(dayDetail, "tempMaxC") + "&deg;C";

                        var day = new XElement("DayOfWeek",
                            new XElement("Day", date.ToString("ddd")),
                            new XElement("WeatherCode", weatherCode),
                            new XElement("WindDirection", winddirection),
                            new XElement("WindSpeed", windspeedMiles),
                            new XElement("MaxTemp", dayMaxTemp));

                        days.Add(day);
                    }
            }
        }


        /// <summary>
        /// Returns the per-entry weather documents. Any non-empty Force query value, or an expired
        /// or missing entry, triggers one sequential request per entry. The list is cached with a
        /// one-minute absolute expiry under a key that includes the part's ID, so instances do not
        /// share data. If any request throws, nothing is cached and the exception reaches
        /// CreateChildControls.
        /// </summary>
        private List<XmlDocument> GetLocationXml()
        {
            var defaultValue = new List<XmlDocument>();
            //Decide on whether to get from the cache or reget.
            forceUpdate = !string.IsNullOrEmpty(Page.Request.QueryString["Force"]);  //to force an update to the cache.

            if (HttpRuntime.Cache[@"WeatherXmlList" + ID] == null || forceUpdate)
            {

                //create a collection of xmlDocs
                //add to the cache

                foreach (var loca in WeatherLocation.Split(';'))
                {
                    // GetLocationName with true strips the "{display name}" part, so only the
                    // location text is sent, URL-escaped.
                    var wrequest = (HttpWebRequest)WebRequest.Create(
                    string.Format("http://api.worldweatheronline.com/free/v1/weather.ashx?q={0}&format=xml&num_of_days={1}&key={2}",
                                  Uri.EscapeDataString(GetLocationName(loca.Split(',')[0], true)),
                                  NumDays,
                                  ApiKey));
                    var wresponse = (HttpWebResponse)wrequest.GetResponse();
                    // With a null resolver the loader does not fetch external DTDs or entities.
                    var doc = new XmlDocument { XmlResolver = null };
                    doc.Load(wresponse.GetResponseStream());
                    // The response is closed only after the stream has been fully loaded.
                    wresponse.Close();
                    defaultValue.Add(doc);
                }

                if (defaultValue.Count > 0)
                {
                    HttpRuntime.Cache.Insert("WeatherXmlList" + ID,
                                      defaultValue,
                                      null,
                                      DateTime.Now.AddMinutes(1),
                                      System.Web.Caching.Cache.NoSlidingExpiration,
                                      System.Web.Caching.CacheItemPriority.Normal,
                                      null);
                }
            }
            else
            {
                // The cached list object itself is handed out on each request, and is shared by
                // every request for this part ID until it expires.
                defaultValue = (List<XmlDocument>)HttpRuntime.Cache[@"WeatherXmlList" + ID];
            }

            return defaultValue;
        }

        /// <summary>
        /// Same flow as GetLocationXml, but against the time-zone endpoint under its own key. The
        /// two caches expire separately, so one list may be refetched while the other comes from
        /// the cache.
        /// </summary>
        private List<XmlDocument> GetTimeXml()
        {
            var defaultValue = new List<XmlDocument>();
            //Decide on whether to get from the cache or reget.
            forceUpdate = !string.IsNullOrEmpty(Page.Request.QueryString["Force"]);  //to force an update to the cache.


            if (HttpRuntime.Cache[@"TimeXmlList" + ID] == null || forceUpdate)
            {
                foreach (var loca in WeatherLocation.Split(';'))
                {
                    var trequest = (HttpWebRequest)WebRequest.Create(
                    string.Format("http://api.worldweatheronline.com/free/v1/tz.ashx?q={0}&format=xml&key={1}",
                                  Uri.EscapeDataString(GetLocationName(loca.Split(',')[0], true)),
                                  ApiKey));


                    var tresponse = (HttpWebResponse)trequest.GetResponse();
                    var tdoc = new XmlDocument { XmlResolver = null };
                    tdoc.Load(tresponse.GetResponseStream());
                    tresponse.Close();
                    defaultValue.Add(tdoc);
                }

                if (defaultValue.Count > 0)
                {
                    HttpRuntime.Cache.Insert("TimeXmlList" + ID,
                                            defaultValue,
                                            null,
                                            DateTime.Now.AddMinutes(1),
                                            System.Web.Caching.Cache.NoSlidingExpiration,
                                            System.Web.Caching.CacheItemPriority.Normal,
                                            null);
                }
            }
            else
            {
                defaultValue = (List<XmlDocument>)HttpRuntime.Cache[@"TimeXmlList" + ID];
            }



            return defaultValue;
        }

        /// <summary>
        /// Uses the first "{...}" group. With returnLocation true, the string is returned minus
        /// that group; otherwise the inner text is returned. "London{Head Office}" gives "London"
        /// or "Head Office", while input without braces comes back unchanged either way. Spaces
        /// around the braces are kept, so "London {HQ}" returns "London " with its trailing space.
        /// </summary>
        private string GetLocationName(string location, bool returnLocation)
        {
            var pattern = @"{([^}]+)\}";

            var match = Regex.Match(location, pattern);
            if (match.Success)
            {
                var naked = match.Groups[1].Value;

                if (returnLocation)
                {
                    return location.Replace("{" + naked + "}", string.Empty);
                }

                return naked;
            }
            else
            {
                return location;
            }
        }

        /// <summary>
        /// Evaluates the XPath relative to node and returns its InnerText, or an empty string when
        /// nothing matches. A null node throws.
        /// </summary>
        private string RetrieveXmlNodeValue(XmlNode node, string value)
        {
            var newVal = string.Empty;

            var x = node.SelectSingleNode(value);

            if (x != null)
            {
                newVal = x.InnerText;
            }

            return newVal;
        }
    }

}
