/*
 * Registers the web part zone adapter when the feature is activated on a site collection. For each
 * IIS settings entry of the web application, it loads that entry's App_Browsers\compat.browser
 * file. If the default browser's controlAdapters element lacks a matching adapter, it appends one
 * and saves the file. The adapter type is built from the class name and the executing assembly's
 * full name.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Xml.XPath;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

namespace MilaDor.iGoogle.Features.SITE.MilaDor.iGoogle
{
  /// <summary>
  /// This class handles the event raised after the feature has been activated.
  /// </summary>
  /// <remarks>
  /// The GUID attached to this class may be used during packaging and should not be modified.
  /// </remarks>

  [Guid("d5c8a484-9ba2-4027-900b-3e5841b51bd6")]
  public class SITEMilaDorEventReceiver : SPFeatureReceiver
  {
    private const string WEBPART_ADAPTER_CONTROL_TYPE =
      "System.Web.UI.WebControls.WebParts.WebPartZone";
    /// <summary>
    /// Ends in a comma so that appending an assembly full name gives an assembly-qualified type
    /// name.
    /// </summary>
    private const string WEBPART_ADAPTER_TYPE =
      "MilaDor.iGoogle.Common.ControlAdapters.WebPartRenderControlAdapter,";

    public override void FeatureActivated(SPFeatureReceiverProperties properties)
    {
      SPSite site = (SPSite)properties.Feature.Parent;
        UpdateCompatBrowser(site);
    }
    private void UpdateCompatBrowser(SPSite SiteCollection)
    {
      // Each entry has its own physical path, so each file is updated separately.
      foreach (var entry in SiteCollection.WebApplication.IisSettings)
      {
        var filepath = entry.Value.Path + "\\App_Browsers\\compat.browser";
        var browserXml = System.Xml.Linq.XElement.Load(filepath);

        // Both attributes must match exactly, so an entry naming another assembly version does not
        // count and a new one is added beside it.
        var adapter = browserXml.XPathSelectElement(
          string.Format("./browser[@refID = \"default\"]/controlAdapters/adapter[@controlType=\"{0}\" and @adapterType=\"{1}\"]",
        WEBPART_ADAPTER_CONTROL_TYPE,
        WEBPART_ADAPTER_TYPE + System.Reflection.Assembly.GetExecutingAssembly().FullName));

        // Writing only when no match exists keeps repeated activations from adding duplicate
        // adapter entries.
        if (adapter == null)
        {
          var controlAdapters = browserXml.XPathSelectElement("./browser[@refID = \"default\"]/controlAdapters");
          var newAdapter = new System.Xml.Linq.XElement("adapter");
          newAdapter.SetAttributeValue("controlType", WEBPART_ADAPTER_CONTROL_TYPE);
          newAdapter.SetAttributeValue("adapterType", WEBPART_ADAPTER_TYPE +
            System.Reflection.Assembly.GetExecutingAssembly().FullName);
          controlAdapters.Add(newAdapter);
          browserXml.Save(filepath);
        }
      }
    }
  }
}
