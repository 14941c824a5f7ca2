// Stand-in for the SharePoint object model: a list's fields, defined by their schema XML, and the
// field values that the parts read.
namespace Microsoft.SharePoint
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Xml.Linq;

    public class SPFieldCollection
    {
        private readonly List<SPField> fields = new List<SPField>();
        private readonly SPList list;

        public SPFieldCollection(SPList list)
        {
            this.list = list;
        }

        /// <summary>
        /// A copy of the field found by its display or internal name: changes to it stay with the
        /// copy until its Update.
        /// </summary>
        public SPField this[string name]
        {
            get
            {
                SPField field = Find(name);
                if (field == null)
                {
                    throw new ArgumentException("Field '" + name + "' does not exist in list '" + list.Title + "'.");
                }
                return field.Copy();
            }
        }

        public bool ContainsField(string name)
        {
            return Find(name) != null;
        }

        public string AddFieldAsXml(string schemaXml)
        {
            SPField field = (string)XElement.Parse(schemaXml).Attribute("Type") == "User"
                ? new SPFieldUser(list, schemaXml)
                : new SPField(list, schemaXml);
            fields.Add(field);
            return field.InternalName;
        }

        internal void Save(SPField field)
        {
            fields[fields.IndexOf(Find(field.InternalName))] = field.Copy();
        }

        private SPField Find(string name)
        {
            return fields.Find(f => f.Title == name) ?? fields.Find(f => f.InternalName == name);
        }
    }

    public class SPField
    {
        public SPField(SPList parentList, string schemaXml)
        {
            XElement schema = XElement.Parse(schemaXml);
            ParentList = parentList;
            SchemaXml = schemaXml;
            InternalName = (string)schema.Attribute("Name");
            Title = (string)schema.Attribute("DisplayName") ?? InternalName;
            TypeAsString = (string)schema.Attribute("Type") ?? "Text";
            ShowInListSettings = true;
        }

        public SPList ParentList { get; private set; }

        public string InternalName { get; private set; }

        public string Title { get; private set; }

        public string TypeAsString { get; private set; }

        public string SchemaXml { get; set; }

        public bool ShowInListSettings { get; set; }

        public void Update()
        {
            ParentList.Fields.Save(this);
        }

        internal SPField Copy()
        {
            return (SPField)MemberwiseClone();
        }

        /// <summary>
        /// The value that the field holds for text set on an item: numbers and dates typed.
        /// </summary>
        internal object ParseValue(object value)
        {
            var text = value as string;
            if (text == null || text.Length == 0)
            {
                return value;
            }
            switch (TypeAsString)
            {
                case "Number":
                    return double.Parse(text, CultureInfo.InvariantCulture);
                case "DateTime":
                    return DateTime.Parse(text, CultureInfo.InvariantCulture);
                default:
                    return text;
            }
        }
    }

    public class SPFieldUser : SPField
    {
        public SPFieldUser(SPList parentList, string schemaXml)
            : base(parentList, schemaXml)
        {
        }

        public object GetFieldValue(string value)
        {
            return new SPFieldUserValue(ParentList.ParentWeb, value);
        }
    }

    /// <summary>
    /// A user field's "ID;#Name" value; User is the site's user with that ID.
    /// </summary>
    public class SPFieldUserValue
    {
        public SPFieldUserValue(SPWeb web, string fieldValue)
        {
            int lookupId = int.Parse(fieldValue.Substring(0, fieldValue.IndexOf(";#", StringComparison.Ordinal)));
            User = web.SiteUsers.Find(user => user.ID == lookupId);
        }

        public SPUser User { get; private set; }
    }

    /// <summary>
    /// A URL field's "url, description" value.
    /// </summary>
    public class SPFieldUrlValue
    {
        public SPFieldUrlValue(string fieldValue)
        {
            int separator = fieldValue.IndexOf(", ", StringComparison.Ordinal);
            Url = separator < 0 ? fieldValue : fieldValue.Substring(0, separator);
        }

        public string Url { get; private set; }
    }
}
