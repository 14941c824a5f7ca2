// Stand-in for the SharePoint object model (assembly Microsoft.SharePoint): a site, its web, users
// and lists held in memory, with only the members that the parts and the example call. The host
// builds the site and sets SPContext.Current.
namespace Microsoft.SharePoint
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;
    using Microsoft.SharePoint.Administration;

    public class SPContext
    {
        public static SPContext Current { get; set; }

        public SPSite Site { get; set; }

        public SPWeb Web { get; set; }
    }

    public class SPSite
    {
        public SPSite(string url)
        {
            RootWeb = new SPWeb(url);
            WebApplication = new SPWebApplication();
        }

        public SPWeb RootWeb { get; private set; }

        public SPWebApplication WebApplication { get; private set; }
    }

    public class SPWeb
    {
        public SPWeb(string url)
        {
            Url = url;
            Lists = new SPListCollection(this);
            SiteUsers = new List<SPUser>();
        }

        public string Url { get; private set; }

        public SPListCollection Lists { get; private set; }

        public List<SPUser> SiteUsers { get; private set; }

        public SPUser CurrentUser { get; set; }

        public bool AllowUnsafeUpdates { get; set; }
    }

    public class SPUser
    {
        public int ID { get; set; }

        public string Name { get; set; }
    }

    public class SPListCollection
    {
        private readonly List<SPList> lists = new List<SPList>();
        private readonly SPWeb web;

        public SPListCollection(SPWeb web)
        {
            this.web = web;
        }

        public SPList this[string title]
        {
            get
            {
                SPList list = lists.FirstOrDefault(l => l.Title == title);
                if (list == null)
                {
                    throw new ArgumentException("List '" + title + "' does not exist at site with URL '" + web.Url + "'.");
                }
                return list;
            }
        }

        public SPList Add(string title)
        {
            var list = new SPList(web, title);
            lists.Add(list);
            return list;
        }
    }

    public class SPList
    {
        internal readonly List<SPListItem> items = new List<SPListItem>();

        public SPList(SPWeb parentWeb, string title)
        {
            ParentWeb = parentWeb;
            Title = title;
            Fields = new SPFieldCollection(this);
            Fields.AddFieldAsXml("<Field Name='ID' Type='Counter' />");
            Fields.AddFieldAsXml("<Field Name='Title' Type='Text' />");
            Fields.AddFieldAsXml("<Field Name='Created' Type='DateTime' />");
            Fields.AddFieldAsXml("<Field Name='Modified' Type='DateTime' />");
            Fields.AddFieldAsXml("<Field Name='Author' DisplayName='Created By' Type='User' />");
            Fields.AddFieldAsXml("<Field Name='Editor' DisplayName='Modified By' Type='User' />");
        }

        public SPWeb ParentWeb { get; private set; }

        public string Title { get; private set; }

        public SPFieldCollection Fields { get; private set; }

        public SPListItemCollection Items
        {
            get { return new SPListItemCollection(this, items); }
        }

        /// <summary>
        /// Evaluates the CAML that the parts send: Contains conditions on text, OrderBy on the typed
        /// values (Ascending TRUE unless FALSE), then RowLimit.
        /// </summary>
        public SPListItemCollection GetItems(SPQuery query)
        {
            XElement caml = XElement.Parse("<Query>" + query.Query + "</Query>");
            IEnumerable<SPListItem> found = items;
            foreach (XElement contains in caml.Descendants("Contains"))
            {
                string fieldName = (string)contains.Element("FieldRef").Attribute("Name");
                string value = (string)contains.Element("Value");
                found = found.Where(item => Convert.ToString(item[fieldName]).Contains(value));
            }
            // OrderBy is stable, so sorting by the last key first leaves the first key leading.
            foreach (XElement fieldRef in caml.Elements("OrderBy").Elements("FieldRef").Reverse())
            {
                string fieldName = (string)fieldRef.Attribute("Name");
                found = (string)fieldRef.Attribute("Ascending") == "FALSE"
                    ? found.OrderByDescending(item => item[fieldName])
                    : found.OrderBy(item => item[fieldName]);
            }
            if (query.RowLimit > 0)
            {
                found = found.Take((int)query.RowLimit);
            }
            return new SPListItemCollection(this, found.ToList());
        }
    }

    public class SPQuery
    {
        public string Query { get; set; }

        public uint RowLimit { get; set; }
    }

    public class SPListItemCollection : IEnumerable
    {
        private readonly SPList list;
        private readonly List<SPListItem> items;

        public SPListItemCollection(SPList list, List<SPListItem> items)
        {
            this.list = list;
            this.items = items;
        }

        public int Count
        {
            get { return items.Count; }
        }

        public SPListItem GetItemById(int id)
        {
            SPListItem item = items.FirstOrDefault(i => i.ID == id);
            if (item == null)
            {
                throw new ArgumentException("Item does not exist.");
            }
            return item;
        }

        /// <summary>
        /// A new item of the list; it joins the list, with its ID, at its first Update.
        /// </summary>
        public SPListItem Add()
        {
            return new SPListItem(list);
        }

        public IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }

    public class SPListItem
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public SPListItem(SPList parentList)
        {
            ParentList = parentList;
        }

        public SPList ParentList { get; private set; }

        public SPFieldCollection Fields
        {
            get { return ParentList.Fields; }
        }

        public int ID
        {
            get { return Convert.ToInt32(this["ID"]); }
        }

        public string DisplayName
        {
            get { return Convert.ToString(this["Title"]); }
        }

        /// <summary>
        /// A value by the field's internal or display name, typed as SharePoint gives it: DateTime
        /// for dates, double for numbers, "ID;#Name" for users, "url, description" for URLs.
        /// </summary>
        public object this[string fieldName]
        {
            get
            {
                object value;
                values.TryGetValue(Fields[fieldName].InternalName, out value);
                return value;
            }
            set
            {
                SPField field = Fields[fieldName];
                values[field.InternalName] = field.ParseValue(value);
            }
        }

        /// <summary>
        /// Saves the item: a new one gets its ID and, where not set, Created, Author, Modified and
        /// Editor from the clock and the current user; a saved one gets Modified and Editor.
        /// </summary>
        public void Update()
        {
            DateTime now = DateTime.Now;
            SPUser user = ParentList.ParentWeb.CurrentUser;
            string userValue = user.ID + ";#" + user.Name;
            if (ID == 0)
            {
                values["ID"] = ParentList.items.Select(item => item.ID).DefaultIfEmpty().Max() + 1;
                ParentList.items.Add(this);
                SetWhereUnset("Created", now);
                SetWhereUnset("Author", userValue);
                SetWhereUnset("Modified", now);
                SetWhereUnset("Editor", userValue);
            }
            else
            {
                values["Modified"] = now;
                values["Editor"] = userValue;
            }
        }

        private void SetWhereUnset(string fieldName, object value)
        {
            if (!values.ContainsKey(fieldName))
            {
                values[fieldName] = value;
            }
        }
    }
}
