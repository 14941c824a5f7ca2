// The tests share the site in SPContext.Current and the request in HttpContext.Current.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace MilaDor.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Reflection;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Web;
    using System.Web.Compilation;
    using System.Web.Hosting;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls.WebParts;
    using MilaDor.Example;
    using MilaDor.iGoogle.Common.ControlAdapters;
    using MilaDor.Stubs.Api;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.WebControls;
    using Microsoft.SharePoint.WebPartPages;
    using Xunit;

    /// <summary>
    /// Runs pages in this process as the example's host runs its Default.aspx: in an ASP.NET
    /// application, on the example's site data, with the parts in an iGoogle zone and a plain zone
    /// after an SPWebPartManager.
    /// </summary>
    internal static class TestHost
    {
        public static readonly string Repository =
            Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));

        private static readonly Lazy<int> ApiStandInPort = new Lazy<int>(StartApiStandIn);

        static TestHost()
        {
            // What ApplicationHost gives the domain of an application.
            AppDomain domain = AppDomain.CurrentDomain;
            domain.SetData(".appPath", domain.BaseDirectory);
            domain.SetData(".appVPath", "/");
            domain.SetData(".hostingVirtualPath", "/");
            domain.SetData(".hostingInstallDir", "/usr/lib/mono/4.5");
            domain.SetData(".appId", "MilaDor.Tests");
            // Where BuildManager finds the types that compat.browser names, as it finds those of
            // an application's bin/.
            var assemblies = (List<Assembly>)typeof(BuildManager).GetField("TopLevel_Assemblies", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            assemblies.Add(typeof(WebPartZone).Assembly);
            assemblies.Add(typeof(WebPartRenderControlAdapter).Assembly);
        }

        /// <summary>
        /// Loads the example's site afresh, as its Global does, and returns its web.
        /// </summary>
        public static SPWeb LoadSite()
        {
            Global.LoadSite(Path.Combine(Repository, "example/Site/App_Data/site.xml"), "http://localhost:8080");
            return SPContext.Current.Web;
        }

        /// <summary>
        /// Sends the parts' API calls to the API stand-in, started once on a port of its own, as
        /// the example's web.config and host do.
        /// </summary>
        public static void UseApiStandIn()
        {
            // As the example's host does: the parts' API calls wait for pool threads.
            ThreadPool.SetMinThreads(32, 32);
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + ApiStandInPort.Value);
        }

        public static string Render(WebPart part, string query = "")
        {
            return Render(new PartsPage(new WebPart[0], new[] { part }), query);
        }

        /// <summary>
        /// Runs the page for a GET, or for a POST of the given form, and returns its HTML; the
        /// adapters that compatBrowser names apply, as the example's Global applies them.
        /// </summary>
        public static string Render(Page page, string query = "", string form = null, string compatBrowser = null)
        {
            var output = new StringWriter();
            var context = new HttpContext(new TestRequest(query, form, output)) { Handler = page };
            HttpContext.Current = context;
            // Reading the browser lets its adapters apply: Mono looks for them only once it is read.
            HttpBrowserCapabilities browser = context.Request.Browser;
            if (compatBrowser != null)
            {
                Global.ApplyAdapters(browser, compatBrowser);
            }
            page.ProcessRequest(context);
            context.Response.Flush();
            return output.ToString();
        }

        /// <summary>
        /// Views a page, then posts it back, as a browser does, with the given fields
        /// ("name=value") beside the hidden ones; returns the postback's HTML.
        /// </summary>
        public static string Postback(Func<Page> newPage, params string[] fields)
        {
            IEnumerable<string> hidden = Regex.Matches(Render(newPage()), "<input type=\"hidden\" name=\"([^\"]+)\" id=\"[^\"]+\" value=\"([^\"]*)\"")
                .Cast<Match>()
                .Select(match => match.Groups[1].Value + "=" + match.Groups[2].Value);
            string form = string.Join("&", hidden.Concat(fields).Select(field =>
                HttpUtility.UrlEncode(field.Substring(0, field.IndexOf('='))) + "=" + HttpUtility.UrlEncode(field.Substring(field.IndexOf('=') + 1))));
            return Render(newPage(), string.Empty, form);
        }

        private static int StartApiStandIn()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            new ApiServer(port, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "api-data.xml")).Start();
            return port;
        }

        private class TestRequest : SimpleWorkerRequest
        {
            private readonly byte[] form;

            public TestRequest(string query, string form, TextWriter output)
                : base("Default.aspx", query, output)
            {
                this.form = form == null ? null : Encoding.UTF8.GetBytes(form);
            }

            public override string GetHttpVerbName()
            {
                return form == null ? "GET" : "POST";
            }

            public override string GetKnownRequestHeader(int index)
            {
                if (form != null && index == HeaderContentType)
                {
                    return "application/x-www-form-urlencoded";
                }
                return form != null && index == HeaderContentLength ? form.Length.ToString() : null;
            }

            public override byte[] GetPreloadedEntityBody()
            {
                return form;
            }

            public override bool IsEntireEntityBodyIsPreloaded()
            {
                return true;
            }
        }
    }

    /// <summary>
    /// The example's Default.aspx in code: the form digest and the manager, then a zone titled
    /// "iGoogle Zone" and a zone titled "Main Zone" with the given parts.
    /// </summary>
    internal class PartsPage : Page
    {
        private readonly WebPart[] iGoogleParts;
        private readonly WebPart[] mainParts;

        public PartsPage(WebPart[] iGoogleParts, WebPart[] mainParts)
        {
            this.iGoogleParts = iGoogleParts;
            this.mainParts = mainParts;
        }

        protected override void FrameworkInitialize()
        {
            base.FrameworkInitialize();
            var form = new HtmlForm { ID = "Form" };
            Controls.Add(new HtmlHead());
            Controls.Add(form);
            form.Controls.Add(new FormDigest());
            form.Controls.Add(new SPWebPartManager { ID = "WebPartManager" });
            form.Controls.Add(Zone("iGoogleZone", "iGoogle Zone", iGoogleParts));
            form.Controls.Add(Zone("MainZone", "Main Zone", mainParts));
        }

        private static WebPartZone Zone(string id, string headerText, WebPart[] parts)
        {
            return new WebPartZone
            {
                ID = id,
                HeaderText = headerText,
                ZoneTemplate = new CompiledTemplateBuilder(zone => Array.ForEach(parts, zone.Controls.Add))
            };
        }
    }
}
