// Stand-in for the SharePoint object model: the utilities, page controls and web part manager
// that the parts call.
namespace Microsoft.SharePoint.Utilities
{
    using System;
    using System.Security;
    using System.Security.Cryptography;
    using System.Text;
    using System.Web;

    public static class SPHttpUtility
    {
        public static string HtmlEncode(string value)
        {
            return HttpUtility.HtmlEncode(value);
        }
    }

    public static class SPUtility
    {
        private static readonly byte[] FormDigestKey = Guid.NewGuid().ToByteArray();

        /// <summary>
        /// Refuses a postback whose form does not carry the digest that the page's FormDigest gave
        /// the current user.
        /// </summary>
        public static void ValidateFormDigest()
        {
            if (HttpContext.Current.Request.Form["__REQUESTDIGEST"] != FormDigest())
            {
                throw new SecurityException("The security validation for this page is invalid.");
            }
        }

        /// <summary>
        /// The current user's digest: signed with a key of this process's own.
        /// </summary>
        internal static string FormDigest()
        {
            using (var hmac = new HMACSHA256(FormDigestKey))
            {
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(SPContext.Current.Web.CurrentUser.Name)));
            }
        }
    }
}

namespace Microsoft.SharePoint.WebControls
{
    using System;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using Microsoft.SharePoint.Utilities;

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

    /// <summary>
    /// Gives the page's form the current user's digest, which SPUtility.ValidateFormDigest checks.
    /// </summary>
    public class FormDigest : Control
    {
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            Page.ClientScript.RegisterHiddenField("__REQUESTDIGEST", SPUtility.FormDigest());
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
