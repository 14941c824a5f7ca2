// Stand-in for the SharePoint object model: the utilities, page controls and web part manager
// that the parts call.
namespace Microsoft.SharePoint.Utilities
{
    using System.Web;

    public static class SPHttpUtility
    {
        public static string HtmlEncode(string value)
        {
            return HttpUtility.HtmlEncode(value);
        }
    }
}

namespace Microsoft.SharePoint.WebControls
{
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;

    public static class CssRegistration
    {
        /// <summary>
        /// Adds a stylesheet link to the head of the page that the current request runs; the flag
        /// changes nothing here.
        /// </summary>
        public static void Register(string url, bool flag)
        {
            var link = new HtmlLink { Href = url };
            link.Attributes["rel"] = "stylesheet";
            link.Attributes["type"] = "text/css";
            ((Page)HttpContext.Current.Handler).Header.Controls.Add(link);
        }
    }
}

namespace Microsoft.SharePoint.WebPartPages
{
    using System;
    using System.Web.UI.WebControls.WebParts;

    /// <summary>
    /// The page's web part manager; "?DisplayMode=Design" puts the page in design mode.
    /// </summary>
    public class SPWebPartManager : WebPartManager
    {
        public WebPartDisplayMode GetDisplayMode()
        {
            return DisplayMode;
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            if (Page.Request.QueryString["DisplayMode"] == "Design")
            {
                DisplayMode = DesignDisplayMode;
            }
        }
    }
}
