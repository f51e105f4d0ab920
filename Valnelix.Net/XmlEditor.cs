using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using Valnelix.Util;

namespace Valnelix.Net
{
    /// <summary>
    /// Helpers that build the XML documents sent to the portal.
    /// </summary>
    public static class XmlEditor
    {
        public static XmlElement AddChildElement(XmlElement parent, string name)
        {
            return (XmlElement)parent.AppendChild(parent.OwnerDocument.CreateElement(name));
        }

        /// <summary>
        /// The child element of that name, added when the parent has none yet.
        /// </summary>
        public static XmlElement CreateChildElement(XmlElement parent, string name)
        {
            XmlElement child = parent[name];
            return child ?? AddChildElement(parent, name);
        }

        public static XmlElement AddChildElementText(XmlElement parent, string name, string text)
        {
            XmlElement child = AddChildElement(parent, name);
            child.InnerText = text ?? "";
            return child;
        }

        public static XmlElement AddChildElementTextAtStart(XmlElement parent, string name, string text)
        {
            XmlElement child = (XmlElement)parent.PrependChild(parent.OwnerDocument.CreateElement(name));
            child.InnerText = text ?? "";
            return child;
        }

        /// <summary>
        /// The text goes in a CDATA section, as is.
        /// </summary>
        public static XmlElement AddChildElementData(XmlElement parent, string name, string text)
        {
            XmlElement child = AddChildElement(parent, name);
            child.AppendChild(parent.OwnerDocument.CreateCDataSection(text ?? ""));
            return child;
        }

        /// <summary>
        /// Sets the attribute on the element and returns the element.
        /// </summary>
        public static XmlElement AddAttribute(XmlElement element, string name, string value)
        {
            element.SetAttribute(name, value ?? "");
            return element;
        }

        /// <summary>
        /// Adds a child element with the attribute set and returns the child.
        /// </summary>
        public static XmlElement AddAttribute(XmlElement parent, string element, string name, string value)
        {
            return AddAttribute(AddChildElement(parent, element), name, value);
        }

        public static XmlElement AddXmlList(XmlElement parent, string listname, string itemname, List<Hashtable> rows, List<string> columns)
        {
            return AddXmlList(parent, AddChildElement(parent, listname), itemname, rows, columns);
        }

        /// <summary>
        /// One item element per row in the list element, with the row's columns as attributes;
        /// dates are written as "yyyy-MM-dd HH:mm:ss".
        /// </summary>
        public static XmlElement AddXmlList(XmlElement parent, XmlElement list, string itemname, List<Hashtable> rows, List<string> columns)
        {
            foreach (Hashtable row in rows)
            {
                XmlElement item = AddChildElement(list, itemname);
                foreach (string column in columns)
                {
                    object value = row[column];
                    AddAttribute(item, column, value is DateTime ? PWFormat.ISODateTimeString((DateTime)value) : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
                }
            }
            return list;
        }

        public static string ToString(XmlDocument doc)
        {
            return doc.OuterXml;
        }
    }
}
