namespace MilaDor.Example
{
    using System;
    using System.IO;
    using System.Web.Hosting;
    using MilaDor.iGoogle.Features.SITE.MilaDor.iGoogle;
    using MilaDor.Stubs.Api;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Administration;

    /// <summary>
    /// Starts the example: the API stand-in on port 8081, SharePoint's part for the site (its
    /// compat.browser and the iGoogle feature's activation), then ASP.NET on the site, served on
    /// port 8080.
    /// </summary>
    public static class Program
    {
        private const string SiteUrl = "http://localhost:8080";
        private const string DefaultBrowser =
            "<browsers>\n  <browser refID=\"default\">\n    <controlAdapters>\n    </controlAdapters>\n  </browser>\n</browsers>\n";

        public static void Main()
        {
            string binFolder = AppDomain.CurrentDomain.BaseDirectory;
            string siteFolder = Path.GetFullPath(Path.Combine(binFolder, ".."));
            new ApiServer(8081, Path.Combine(binFolder, "api-data.xml")).Start();

            ActivateFeature(SiteUrl, siteFolder);

            var host = (SiteHost)ApplicationHost.CreateApplicationHost(typeof(SiteHost), "/", siteFolder);
            Console.WriteLine("Serving " + SiteUrl + "/");
            host.Listen(SiteUrl);
        }

        /// <summary>
        /// SharePoint's part for the site's web application, whose one IIS zone is the site's
        /// folder: its App_Browsers/compat.browser, written when missing, then the iGoogle
        /// feature's activation.
        /// </summary>
        public static void ActivateFeature(string siteUrl, string siteFolder)
        {
            string compatBrowser = Path.Combine(siteFolder, "App_Browsers", "compat.browser");
            if (!File.Exists(compatBrowser))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(compatBrowser));
                File.WriteAllText(compatBrowser, DefaultBrowser);
            }
            var site = new SPSite(siteUrl);
            site.WebApplication.IisSettings[SPUrlZone.Default] = new SPIisSettings { Path = new DirectoryInfo(siteFolder) };
            new SITEMilaDorEventReceiver().FeatureActivated(
                new SPFeatureReceiverProperties { Feature = new SPFeature { Parent = site } });
        }
    }
}
