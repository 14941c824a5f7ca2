/*
 * Carries requests from an HttpListener into ASP.NET. Program creates a SiteHost inside the site's
 * ASP.NET application domain and calls Listen, which stores the site URL for
 * Global.Application_Start, then accepts requests in an endless loop. Each request is queued on a
 * pool thread, where a ListenerWorkerRequest answers HttpRuntime's questions from the listener's
 * request and writes the response back to it. The request body is read in full when the worker
 * request is built, and EndOfRequest closes the listener's response.
 */
namespace MilaDor.Example
{
    using System;
    using System.IO;
    using System.Net;
    using System.Threading;
    using System.Web;
    using System.Web.Hosting;

    /// <summary>
    /// Runs in the site's ASP.NET application domain and hands every request that an HttpListener
    /// takes to ASP.NET.
    /// </summary>
    public class SiteHost : MarshalByRefObject
    {
        /// <summary>
        /// Null gives the remote object an unlimited lease, so Program's proxy stays valid while
        /// Listen blocks for the life of the process.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        public void Listen(string siteUrl)
        {
            // Global.Application_Start reads this slot when ASP.NET starts the application on its
            // first request, so it must be set before any request is taken.
            AppDomain.CurrentDomain.SetData("SiteUrl", siteUrl);
            // Requests wait on pool threads for the parts' API calls, which need pool threads too.
            ThreadPool.SetMinThreads(32, 32);
            var listener = new HttpListener();
            // HttpListener prefixes must end in "/".
            listener.Prefixes.Add(siteUrl + "/");
            listener.Start();
            while (true)
            {
                // GetContext blocks until the next request; handing each one to a pool thread lets
                // the loop take the next without waiting for the page.
                HttpListenerContext context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(state => HttpRuntime.ProcessRequest(new ListenerWorkerRequest(context)));
            }
        }
    }

    /// <summary>
    /// Passes a request's method, path (the site's root being Default.aspx), query, headers and
    /// body in, and its status, headers and body out.
    /// </summary>
    public class ListenerWorkerRequest : SimpleWorkerRequest
    {
        private readonly HttpListenerContext context;
        private readonly byte[] body;

        public ListenerWorkerRequest(HttpListenerContext context)
            : base(PagePath(context.Request.Url), context.Request.Url.Query.TrimStart('?'), TextWriter.Null)
        {
            this.context = context;
            var buffer = new MemoryStream();
            // The body is buffered whole so that GetPreloadedEntityBody can hand it over at once;
            // a GET without a body gives an empty array.
            context.Request.InputStream.CopyTo(buffer);
            body = buffer.ToArray();
        }

        private static string PagePath(Uri url)
        {
            // The leading "/" is dropped and escapes are decoded, so
            // "/MilaDor.Weather/Default.aspx" gives "MilaDor.Weather/Default.aspx", and "/" gives
            // "", which becomes Default.aspx.
            string path = Uri.UnescapeDataString(url.AbsolutePath.Substring(1));
            return path.Length == 0 ? "Default.aspx" : path;
        }

        /// <summary>
        /// The whole path names the file: folders such as "MilaDor.Weather" hold dots.
        /// </summary>
        public override string GetFilePath()
        {
            return GetUriPath();
        }

        public override string GetPathInfo()
        {
            return string.Empty;
        }

        public override string GetHttpVerbName()
        {
            return context.Request.HttpMethod;
        }

        public override string GetKnownRequestHeader(int index)
        {
            // GetKnownRequestHeaderName turns HttpWorkerRequest's header index into the header's
            // name.
            return context.Request.Headers[GetKnownRequestHeaderName(index)];
        }

        public override string GetUnknownRequestHeader(string name)
        {
            return context.Request.Headers[name];
        }

        public override byte[] GetPreloadedEntityBody()
        {
            return body;
        }

        public override bool IsEntireEntityBodyIsPreloaded()
        {
            return true;
        }

        public override void SendStatus(int statusCode, string statusDescription)
        {
            // The description is dropped, so HttpListenerResponse supplies the standard reason
            // phrase for the code.
            context.Response.StatusCode = statusCode;
        }

        public override void SendKnownResponseHeader(int index, string value)
        {
            SendUnknownResponseHeader(GetKnownResponseHeaderName(index), value);
        }

        public override void SendUnknownResponseHeader(string name, string value)
        {
            switch (name)
            {
                // Body framing is left to HttpListenerResponse, which settles it from what is
                // written and how the response is closed.
                case "Content-Length":
                case "Transfer-Encoding":
                    break;
                case "Content-Type":
                    context.Response.ContentType = value;
                    break;
                default:
                    context.Response.AddHeader(name, value);
                    break;
            }
        }

        public override void SendResponseFromMemory(byte[] data, int length)
        {
            context.Response.OutputStream.Write(data, 0, length);
        }

        public override void SendResponseFromFile(string filename, long offset, long length)
        {
            using (FileStream file = File.OpenRead(filename))
            {
                file.Seek(offset, SeekOrigin.Begin);
                // A negative length means the rest of the file: with a 1000-byte file and offset
                // 200, the buffer is 800 bytes.
                var data = new byte[length < 0 ? file.Length - offset : length];
                int read = file.Read(data, 0, data.Length);
                // Read may return fewer bytes than asked for, and only the bytes read are sent.
                SendResponseFromMemory(data, read);
            }
        }

        public override void EndOfRequest()
        {
            // Closing the response completes it for the client.
            context.Response.Close();
        }
    }
}
