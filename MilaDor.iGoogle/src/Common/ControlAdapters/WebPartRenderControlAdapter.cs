/*
 * Wraps each web part of a zone in widget markup, but only when the page is not in a design
 * display mode and the zone's display title contains "iGoogle"; any other zone keeps its default
 * rendering. Each part gets an outer div, a head with collapse, remove and edit links around its
 * encoded title, an edit panel holding a color text input, and a content div into which the part
 * renders itself. Controls that are not web part zones get no output from this adapter.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.Adapters;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint.WebPartPages;
using System.Linq;
using WebPart = System.Web.UI.WebControls.WebParts.WebPart;
using WebPartZone = System.Web.UI.WebControls.WebParts.WebPartZone;

namespace MilaDor.iGoogle.Common.ControlAdapters
{
  public class WebPartRenderControlAdapter : ControlAdapter
  {
    protected override void Render(HtmlTextWriter writer)
    {

      var zone = Control as WebPartZone;
      if (zone != null)
      {
        var wpm = WebPartManager.GetCurrentWebPartManager(zone.Page) as SPWebPartManager;
        // AllowPageDesign is false in browse mode, so page editors still see the standard zone
        // chrome.
        if (!wpm.GetDisplayMode().AllowPageDesign && zone.DisplayTitle.Contains("iGoogle"))
        {
          writer.Indent += 1;
          if (zone.WebParts.Count > 0)
          {
            var wpc = new WebPartCollection(zone.WebParts);
            foreach (WebPart wp in wpc)
            {
              writer.WriteLine();
              // The part's ID is used twice: as the widget id and, prefixed with "color", as the
              // input id, so ID "wp1" yields ids "wp1" and "colorwp1".
              writer.Write("<div id='" + HttpUtility.HtmlAttributeEncode(wp.ID) + "' class='widget'>");

              writer.Write("<div class='widget-head'>");
              writer.Write("<a class='collapse'>collapse</a>");
              writer.Write("<h3>" + HttpUtility.HtmlEncode(wp.Title) + "</h3>");
              writer.Write("<a class='remove'>remove</a>");
              writer.Write("<a class='edit'>edit</a>");
              writer.Write("</div>");
              writer.Write("<div class='widget-edit'>");
              writer.Write("<input type='text' class='iColorPicker' id='color" + HttpUtility.HtmlAttributeEncode(wp.ID) + "' />");
              writer.Write("<div class='clearfix'></div>");
              writer.Write("</div>");
              writer.Write("<div class='widget-content'>");

              // The part writes itself straight into the content div, without the zone's own title
              // bar or frame.
              wp.RenderControl(writer);

              writer.Write("</div>");
              writer.Write("</div>");
            }
          }
          // Undoes the indent added before the loop, including when the zone has no parts.
          writer.Indent -= 1;
          writer.WriteLine();
        }
        else
        {
          base.Render(writer);
        }
      }

    }
  }
}
