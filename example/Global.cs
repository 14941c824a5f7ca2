namespace MilaDor.Example
{
    using System;
    using System.Web;
    using System.Web.Compilation;
    using System.Xml.Linq;
    using MilaDor.PromotedLinks.Common.Receiver.PromotedLinksReceiver;
    using Microsoft.SharePoint;

    /// <summary>
    /// The example site's application: SharePoint's part for the site and its requests.
    /// </summary>
    public class Global : HttpApplication
    {
        protected void Application_Start(object sender, EventArgs e)
        {
            LoadSite(Server.MapPath("~/App_Data/site.xml"), (string)AppDomain.CurrentDomain.GetData("SiteUrl"));
        }

        /// <summary>
        /// Applies the control adapters that App_Browsers/compat.browser names, which Mono reads
        /// but does not apply.
        /// </summary>
        protected void Application_BeginRequest(object sender, EventArgs e)
        {
            ApplyAdapters(Request.Browser, Server.MapPath("~/App_Browsers/compat.browser"));
        }

        /// <summary>
        /// Loads the site from its data file into SPContext.Current: its users (the first is the
        /// current user), then each list with its fields and items. Adding a list fires the list
        /// receiver, as the feature's registration makes SharePoint do.
        /// </summary>
        public static void LoadSite(string dataFile, string siteUrl)
        {
            XElement data = XElement.Load(dataFile);
            var site = new SPSite(siteUrl);
            SPWeb web = site.RootWeb;
            foreach (XElement user in data.Elements("user"))
            {
                web.SiteUsers.Add(new SPUser { ID = (int)user.Attribute("id"), Name = (string)user.Attribute("name") });
            }
            web.CurrentUser = web.SiteUsers[0];
            foreach (XElement listData in data.Elements("list"))
            {
                SPList list = web.Lists.Add((string)listData.Attribute("title"));
                foreach (XElement field in listData.Elements("Field"))
                {
                    list.Fields.AddFieldAsXml(field.ToString());
                }
                new PromotedLinksReceiver().ListAdded(new SPListEventProperties { List = list });
                foreach (XElement itemData in listData.Elements("item"))
                {
                    SPListItem item = list.Items.Add();
                    foreach (XAttribute value in itemData.Attributes())
                    {
                        item[value.Name.LocalName] = value.Value;
                    }
                    item.Update();
                }
            }
            SPContext.Current = new SPContext { Site = site, Web = web };
        }

        public static void ApplyAdapters(HttpBrowserCapabilities browser, string compatBrowser)
        {
            foreach (XElement adapter in XElement.Load(compatBrowser).Descendants("adapter"))
            {
                browser.Adapters[BuildManager.GetType((string)adapter.Attribute("controlType"), true)] =
                    BuildManager.GetType((string)adapter.Attribute("adapterType"), true);
            }
        }
    }
}
