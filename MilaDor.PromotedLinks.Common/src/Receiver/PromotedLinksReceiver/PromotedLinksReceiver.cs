/*
 * When a list is created, unhides its Order field by rewriting the Hidden attribute in the field
 * schema, keeps it off the list settings page, and saves the change; lists without that field are
 * left untouched.
 */
using System;
using System.Security.Permissions;
using Microsoft.SharePoint;

namespace MilaDor.PromotedLinks.Common.Receiver.PromotedLinksReceiver
{
    public class PromotedLinksReceiver : SPListEventReceiver
    {
        private const string cfldOrder = "Order";
        public override void ListAdded(SPListEventProperties properties)
        {
            base.ListAdded(properties);

            SPList curlist = properties.List;

            if (curlist.Fields.ContainsField(cfldOrder))
            {
                SPField fldOrder = curlist.Fields[cfldOrder];
                // Plain text replace, so the schema changes only when it holds exactly
                // Hidden="TRUE".
                fldOrder.SchemaXml = fldOrder.SchemaXml.Replace("Hidden=\"TRUE\"", "Hidden=\"FALSE\"");
                fldOrder.ShowInListSettings = false;
                fldOrder.Update();
            }

        }
    }
}
