/*
 * Web part that renders a list from the current site as a grid of link tiles, all written as raw
 * HTML literal controls. CreateChildControls emits script tags from the root site's Style Library,
 * an optional colour override, then a header and one tile per item sorted by the Order column. The
 * three editor properties are shared across users and choose the list, the header text and the
 * tile colour. Any failure while reading the list becomes an inline message instead of a page
 * error.
 */
using System;
using System.Runtime.InteropServices;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls.WebParts;
using System.ComponentModel;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;

namespace MilaDor.PromotedLinks.Common.WebParts.PromotedLinks
{
    [ToolboxItemAttribute(false)]
    public class PromotedLinks : WebPart
    {
        /// <summary>
        /// Title of the list looked up in the current web; when empty, the part shows "No List
        /// Configured".
        /// </summary>
        [WebBrowsable(true),
        Personalizable(PersonalizationScope.Shared),
        Category("MilaDor Config"),
        WebDisplayName("List Name"),
        WebDescription("List Name")]
        public string ListName { get; set; }

        /// <summary>
        /// Header text; when empty it is filled from the list title during rendering, so the
        /// property keeps that value on this instance afterwards.
        /// </summary>
        [WebBrowsable(true),
        Personalizable(PersonalizationScope.Shared),
        Category("MilaDor Config"),
        WebDisplayName("Title"),
        WebDescription("Title")]
        public string WebPartTitle { get; set; }

        [WebBrowsable(true),
        Personalizable(PersonalizationScope.Shared),
        Category("MilaDor Config"),
        WebDisplayName("Tile BG Colour"),
        WebDescription("Tile BG Colour")]
        public string TileBGColour { get; set; }

        protected override void OnInit(EventArgs e)
        {
            // No chrome, so the framework title bar is hidden and the header div rendered below is
            // the only visible title.
            this.ChromeType = PartChromeType.None;
            base.OnInit(e);
            this.ExportMode = WebPartExportMode.All;
        }

        protected override void CreateChildControls()
        {
            // jQuery is added before PromotedLinks.js so the browser loads it first; both paths
            // start at the site collection root, not the current web.
            Controls.Add(new LiteralControl("<script type='text/javascript' src='" + SPContext.Current.Site.RootWeb.Url + "/Style Library/MilaDor.Metro/js/jquery-1.7.1.min.js'></script>"));
            Controls.Add(new LiteralControl("<script type='text/javascript' src='" + SPContext.Current.Site.RootWeb.Url + "/Style Library/MilaDor.Metro/js/PromotedLinks.js'></script>"));

            if (!string.IsNullOrEmpty(TileBGColour))
            {
                // The !important rule overrides any other .tile background; the value is
                // HTML-encoded before it goes into the style block.
                Controls.Add(new LiteralControl("<style>.tile{background-color:" + HttpUtility.HtmlEncode(TileBGColour) + "!important;}</style>"));
            }

            // A list title with no match makes the collection indexer throw, and a missing column
            // throws from Utilities; tiles already added stay on the page with the error text
            // after them.
            try
            {
                if (!string.IsNullOrEmpty(ListName))
                {

                    SPList promotedLinksList = SPContext.Current.Web.Lists[ListName];

                    SPQuery itemsQuery = new SPQuery();
                    itemsQuery.Query = "<OrderBy><FieldRef Name='Order' Ascending='TRUE' /></OrderBy>";

                    SPListItemCollection promotedLinks = promotedLinksList.GetItems(itemsQuery);

                    if (promotedLinks.Count > 0)
                    {
                        if (string.IsNullOrEmpty(WebPartTitle))
                        {
                            WebPartTitle = promotedLinksList.Title;
                        }

                        Controls.Add(new LiteralControl("<div class='PromotedLinksHeader'>" + HttpUtility.HtmlEncode(WebPartTitle) + "</div>"));

                        foreach (SPListItem item in promotedLinks)
                        {
                            string title = Utilities.GetColumnStringValue(item, "Title");
                            string promotedLinksDescription = Utilities.GetColumnStringValue(item, "PromotedLinksDescription");
                            string promotedLinksLaunchBehaviour = Utilities.GetColumnStringValue(item, "PromotedLinksLaunchBehaviour");
                            string promotedLinksIconChoice = Utilities.GetColumnStringValue(item, "PromotedLinksIconChoice");
                            SPFieldUrlValue promotedLinksLinkLocation = new SPFieldUrlValue(Utilities.GetColumnStringValue(item, "PromotedLinksLinkLocation"));
                            SPFieldUrlValue promotedLinksBackgroundImageLocation = new SPFieldUrlValue(Utilities.GetColumnStringValue(item, "PromotedLinksBackgroundImageLocation"));
                            string iconChoice = "";
                            // An image URL wins over the icon; otherwise the choice text becomes a
                            // class name, e.g. "Arrow Right" gives icon-arrow-right.
                            if (string.IsNullOrEmpty(promotedLinksBackgroundImageLocation.Url))
                            {

                                iconChoice = "<i class='icon-" + HttpUtility.HtmlEncode(promotedLinksIconChoice.Replace(" ", "-").ToLower()) + "'></i>";
                            }
                            else
                            {
                                iconChoice = "<img src='" + HttpUtility.HtmlEncode(promotedLinksBackgroundImageLocation.Url) + "' border='0' />";
                            }
                            string navigationLocation = "";
                            // Values must match exactly; "In page navigation" and any unknown
                            // value add no attribute, so the link opens in the same window.
                            switch (promotedLinksLaunchBehaviour)
                            {
                                case "In page navigation":
                                    navigationLocation = "";
                                    break;

                                case "Dialog":
                                    // The URL is escaped for the JavaScript string first, then the
                                    // whole handler is HTML-encoded for the double-quoted
                                    // attribute; if the handler returns false the browser does not
                                    // follow the href.
                                    navigationLocation = "onclick=\"" + HttpUtility.HtmlEncode("return PromotedLinksDialog('" + HttpUtility.JavaScriptStringEncode(promotedLinksLinkLocation.Url) + "');") + "\"";
                                    break;

                                case "New tab":
                                    navigationLocation = "target='_blank'";
                                    break;
                                default:
                                    break;
                            }
                            // {1} and {4} are markup built above and go in as they are; {0}, {2}
                            // and {3} are encoded here.
                            Controls.Add(new LiteralControl(string.Format("<div class='tile'><a href='{0}' {4}><div class='tileContents'><div class='tileImage'>{1}</div><div class='tileCaption'><h4>{2}</h4><p>{3}</p></div></div></a></div>", HttpUtility.HtmlEncode(promotedLinksLinkLocation.Url),
                                iconChoice, HttpUtility.HtmlEncode(title), HttpUtility.HtmlEncode(promotedLinksDescription), navigationLocation)));
                        }
                    }
                    else
                    {
                        Controls.Add(new LiteralControl("No Items Found"));
                    }
                }
                else
                {
                    Controls.Add(new LiteralControl("No List Configured"));
                }

            }
            catch (Exception ex)
            {
                Controls.Add(new LiteralControl("Please Try Again. " + HttpUtility.HtmlEncode(ex.Message)));
            }
        }
    }
}
