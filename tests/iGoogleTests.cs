/*
 * Checks the feature activation that writes an App_Browsers/compat.browser mapping WebPartZone to
 * WebPartRenderControlAdapter, and pages rendered with that file applied. Parts in the iGoogle
 * zone are wrapped in widget markup unless the page is in design mode, and parts in the main zone
 * are never wrapped.
 */
namespace MilaDor.Tests
{
    using System;
    using System.IO;
    using System.Web.UI.WebControls.WebParts;
    using System.Xml.Linq;
    using MilaDor.Example;
    using MilaDor.iGoogle.Common.ControlAdapters;
    using MilaDor.PromotedLinks.Common.WebParts.PromotedLinks;
    using Xunit;

    public class iGoogleTests
    {
        /// <summary>
        /// Activates the feature twice into a new temporary folder and returns the file's path,
        /// with its text after the first activation passed out, so a test can check that activating
        /// again changes nothing.
        /// </summary>
        private static string ActivateTwice(out string afterFirst)
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            string compatBrowser = Path.Combine(folder, "App_Browsers", "compat.browser");
            Program.ActivateFeature("http://localhost:8080", folder);
            afterFirst = File.ReadAllText(compatBrowser);
            Program.ActivateFeature("http://localhost:8080", folder);
            return compatBrowser;
        }

        [Fact]
        public void ActivationAddsTheZoneAdapterOnceToCompatBrowser()
        {
            string afterFirst;
            string compatBrowser = ActivateTwice(out afterFirst);

            Assert.Equal(afterFirst, File.ReadAllText(compatBrowser));
            // Single fails unless the file holds exactly one adapter element.
            XElement adapter = Assert.Single(XElement.Load(compatBrowser).Element("browser").Element("controlAdapters").Elements("adapter"));
            Assert.Equal("System.Web.UI.WebControls.WebParts.WebPartZone", (string)adapter.Attribute("controlType"));
            // The adapter type is assembly-qualified, so BuildManager can find it among the
            // assemblies that TestHost registers.
            Assert.Equal(typeof(WebPartRenderControlAdapter).FullName + "," + typeof(WebPartRenderControlAdapter).Assembly.FullName,
                (string)adapter.Attribute("adapterType"));
        }

        [Theory]
        [InlineData("", true)]
        [InlineData("DisplayMode=Design", false)]
        public void IGoogleZoneRendersItsPartsAsWidgetsOutsideDesignMode(string query, bool widgets)
        {
            string afterFirst;
            string compatBrowser = ActivateTwice(out afterFirst);
            TestHost.LoadSite();
            var page = new PartsPage(
                new WebPart[] { new PromotedLinks { ID = "Links", Title = "Links <1>", ListName = "Promoted Links" } },
                new WebPart[] { new PromotedLinks { ID = "MoreLinks", Title = "More Links", ListName = "Promoted Links" } });

            // Passing the file makes Render apply its adapters to the request's browser.
            string html = TestHost.Render(page, query, null, compatBrowser);

            // The title is HTML-encoded, and the widget content opens with the part's own div,
            // which carries its client ID.
            string widget = "<div id='Links' class='widget'><div class='widget-head'><a class='collapse'>collapse</a><h3>Links &lt;1&gt;</h3>"
                + "<a class='remove'>remove</a><a class='edit'>edit</a></div><div class='widget-edit'><input type='text' class='iColorPicker' id='colorLinks' />"
                + "<div class='clearfix'></div></div><div class='widget-content'><div id=\"Links\">";
            Assert.Equal(widgets, html.Contains(widget));
            Assert.Contains("<div class='PromotedLinksHeader'>Promoted Links</div>", html);
            // The same adapter serves both zones, yet the main zone's part is not wrapped; it
            // renders only its own div.
            Assert.DoesNotContain("class='widget'><div class='widget-head'><a class='collapse'>collapse</a><h3>More Links", html);
            Assert.Contains("<div id=\"MoreLinks\">", html);
        }
    }
}
