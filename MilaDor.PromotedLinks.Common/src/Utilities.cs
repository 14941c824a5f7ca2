/*
 * Static helpers that read one column of a SharePoint list item by field name. Every getter
 * rejects a null item, then calls EnsureFieldExists, which prints a message naming the list and
 * field to the console and throws ArgumentOutOfRangeException when the field is absent; only then
 * is the value read. A null value becomes an empty string or 0 depending on the getter, while
 * GetColumnValue returns the raw object, null included.
 */
using System;
using Microsoft.SharePoint;
using System.Globalization;

namespace MilaDor.PromotedLinks.Common
{
    public class Utilities
    {
        public static string GetColumnStringValue(SPListItem item, string fieldName)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }
            EnsureFieldExists(item, fieldName);
            object columnValue = item[fieldName];
            if (columnValue != null)
            {
                return columnValue.ToString();
            }
            return string.Empty;
        }
        public static object GetColumnValue(SPListItem item, string fieldName)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }
            EnsureFieldExists(item, fieldName);
            return item[fieldName];
        }
        public static void EnsureFieldExists(SPListItem item, string fieldName)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            if (!item.Fields.ContainsField(fieldName))
            {
                string error =
                    string.Format(CultureInfo.CurrentCulture,
                    "List {0} does not contain field named {1}", item.ParentList.Title, fieldName);
                Console.WriteLine(error);
                throw new ArgumentOutOfRangeException(error);
            }

        }

        public static int GetColumnIntValue(SPListItem item, string fieldName)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            EnsureFieldExists(item, fieldName);
            object columnValue = item[fieldName];

            if (columnValue != null)
            {
                // Convert.ToInt32 rounds a fractional number to the nearest even integer, so 2.5
                // gives 2 and 3.5 gives 4; text that is not a number throws FormatException.
                return Convert.ToInt32(columnValue);
            }
            return 0;
        }
    }
}
