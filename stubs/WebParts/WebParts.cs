// Stand-in for the ASP.NET web-part classes that Mono's System.Web lacks: WebPartManager,
// WebPartDisplayMode, WebPartZone and WebPartCollection, with only the members that the parts and
// the example call. The zone derives from Control, not WebControl: under Mono a WebControl hands
// its Render to its adapter, and an adapter's base.Render would then call itself.
// WebPartAdapter stands in for what Mono's WebPart lacks: its Direction throws
// NotImplementedException, so its own begin tag cannot be rendered, and its Controls are a
// collection apart from the one that Control renders, searches and saves.
namespace System.Web.UI.WebControls.WebParts
{
    using System.Collections;
    using System.Linq;
    using System.Reflection;
    using System.Web.UI.WebControls.Adapters;

    public class WebPartDisplayMode
    {
        public WebPartDisplayMode(bool allowPageDesign)
        {
            AllowPageDesign = allowPageDesign;
        }

        public bool AllowPageDesign { get; private set; }
    }

    public class WebPartManager : Control
    {
        public static readonly WebPartDisplayMode BrowseDisplayMode = new WebPartDisplayMode(false);
        public static readonly WebPartDisplayMode DesignDisplayMode = new WebPartDisplayMode(true);

        public WebPartManager()
        {
            DisplayMode = BrowseDisplayMode;
        }

        public WebPartDisplayMode DisplayMode { get; set; }

        public static WebPartManager GetCurrentWebPartManager(Page page)
        {
            return page.Items[typeof(WebPartManager)] as WebPartManager;
        }

        /// <summary>
        /// Registers the manager with its page, and WebPartAdapter for the web parts that the
        /// zones after it hold.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            Page.Items[typeof(WebPartManager)] = this;
            Page.Request.Browser.Adapters[typeof(WebPart)] = typeof(WebPartAdapter);
        }
    }

    /// <summary>
    /// A zone whose parts are given in markup through its ZoneTemplate; it renders them one after
    /// the other.
    /// </summary>
    [ParseChildren(true), PersistChildren(false)]
    public class WebPartZone : Control
    {
        public string HeaderText { get; set; }

        public string DisplayTitle
        {
            get { return HeaderText ?? string.Empty; }
        }

        [PersistenceMode(PersistenceMode.InnerProperty), TemplateInstance(TemplateInstance.Single)]
        public ITemplate ZoneTemplate { get; set; }

        public WebPartCollection WebParts
        {
            get { return new WebPartCollection(Controls.OfType<WebPart>().ToList()); }
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            EnsureChildControls();
        }

        protected override void CreateChildControls()
        {
            if (ZoneTemplate != null)
            {
                ZoneTemplate.InstantiateIn(this);
            }
        }
    }

    public class WebPartCollection : ReadOnlyCollectionBase
    {
        public WebPartCollection(ICollection webParts)
        {
            InnerList.AddRange(webParts);
        }
    }

    /// <summary>
    /// Renders a web part as its own Render does, or, where it keeps WebControl's, as a div with
    /// its client ID around its contents.
    /// </summary>
    public class WebPartAdapter : WebControlAdapter
    {
        private static readonly MethodInfo ControlRender = typeof(Control).GetMethod(
            "Render", BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(HtmlTextWriter) }, null);

        private static readonly FieldInfo ControlControls = typeof(Control).GetField(
            "_controls", BindingFlags.Instance | BindingFlags.NonPublic);

        private bool inControlRender;

        protected override void OnInit(EventArgs e)
        {
            ControlControls.SetValue(Control, ((Part)Control).Controls);
            base.OnInit(e);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            if (inControlRender)
            {
                // WebControl.Render hands itself back to the adapter.
                base.Render(writer);
                return;
            }
            inControlRender = true;
            try
            {
                ControlRender.Invoke(Control, new object[] { writer });
            }
            finally
            {
                inControlRender = false;
            }
        }

        protected override void RenderBeginTag(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Id, Control.ClientID);
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
        }

        protected override void RenderEndTag(HtmlTextWriter writer)
        {
            writer.RenderEndTag();
        }
    }
}
