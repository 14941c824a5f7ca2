// Stand-in for the outside web APIs that the parts call: the Twitter v1 timeline API and the
// WorldWeatherOnline weather and time-zone APIs. It answers from a data file (api-data.xml) and
// listens on a wildcard prefix, so that requests sent to it as a proxy reach it with their
// original host and path.
namespace MilaDor.Stubs.Api
{
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Net;
    using System.Text;
    using System.Threading;
    using System.Web.Script.Serialization;
    using System.Xml.Linq;

    public class ApiServer
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly XElement data;

        public ApiServer(int port, string dataFile)
        {
            data = XElement.Load(dataFile);
            listener.Prefixes.Add("http://*:" + port + "/");
        }

        public void Start()
        {
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                Answer(context);
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var query = context.Request.QueryString;
            HttpListenerResponse response = context.Response;
            string body;
            switch (context.Request.Url.AbsolutePath)
            {
                case "/1/statuses/user_timeline.json":
                    response.ContentType = "application/json";
                    body = Timeline(query["screen_name"], response);
                    break;
                case "/free/v1/weather.ashx":
                    response.ContentType = "text/xml";
                    body = Weather(query["q"], int.Parse(query["num_of_days"] ?? "1"));
                    break;
                case "/free/v1/tz.ashx":
                    response.ContentType = "text/xml";
                    body = LocalTime(query["q"]);
                    break;
                default:
                    response.StatusCode = 404;
                    body = "Not found";
                    break;
            }
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }

        /// <summary>
        /// The account's posts, newest first, as a JSON array of objects with text and created_at.
        /// </summary>
        private string Timeline(string screenName, HttpListenerResponse response)
        {
            XElement account = Find("account", screenName);
            if (account == null)
            {
                response.StatusCode = 404;
                return "{\"error\":\"Not found\"}";
            }
            // Each post carries only text and created_at, whereas Twitter's timeline objects also
            // carry fields such as id and user.
            var posts = account.Elements("post").Select(post => new
            {
                text = post.Value,
                created_at = (string)post.Attribute("created_at")
            });
            return new JavaScriptSerializer().Serialize(posts);
        }

        /// <summary>
        /// The location's current condition and its forecast for numberOfDays days from today.
        /// </summary>
        private string Weather(string query, int numberOfDays)
        {
            XElement location = Find("location", query);
            if (location == null)
            {
                return Error();
            }
            var weather = Response(location);
            weather.Add(Flatten("current_condition", location.Element("current")));
            foreach (var day in location.Elements("day").Take(numberOfDays).Select((day, index) => new { day, index }))
            {
                XElement forecast = Flatten("weather", day.day);
                forecast.AddFirst(new XElement("date", DateTime.Today.AddDays(day.index).ToString("yyyy-MM-dd")));
                weather.Add(forecast);
            }
            return weather.ToString();
        }

        /// <summary>
        /// The location's local time, from its UTC offset and the clock.
        /// </summary>
        private string LocalTime(string query)
        {
            XElement location = Find("location", query);
            if (location == null)
            {
                return Error();
            }
            double utcOffset = double.Parse((string)location.Attribute("utcOffset"), CultureInfo.InvariantCulture);
            var timeZone = Response(location);
            timeZone.Add(new XElement("time_zone",
                new XElement("localtime", DateTime.UtcNow.AddHours(utcOffset).ToString("yyyy-MM-dd HH:mm")),
                new XElement("utcOffset", utcOffset.ToString("0.0", CultureInfo.InvariantCulture))));
            return timeZone.ToString();
        }

        private XElement Find(string kind, string name)
        {
            return data.Elements(kind).FirstOrDefault(
                element => string.Equals((string)element.Attribute("name"), name, StringComparison.OrdinalIgnoreCase));
        }

        private static XElement Response(XElement location)
        {
            return new XElement("data",
                new XElement("request", new XElement("type", "City"), new XElement("query", (string)location.Attribute("name"))));
        }

        private static XElement Flatten(string name, XElement source)
        {
            return new XElement(name, source.Attributes().Select(attribute => new XElement(attribute.Name, attribute.Value)));
        }

        private static string Error()
        {
            return new XElement("data", new XElement("error",
                new XElement("msg", "Unable to find any matching weather location to the query submitted!"))).ToString();
        }
    }
}
