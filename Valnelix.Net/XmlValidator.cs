/*
 * Reads the XML once through a schema-validating reader and reports the first error-severity
 * message. If no such message came first, it reports the message of the exception thrown while
 * loading the schema or parsing. The string overload returns only the message part of the bool
 * overload, where an empty string means valid.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Schema;

namespace Valnelix.Net
{
    /// <summary>
    /// Checks an XML text against an XML schema text.
    /// </summary>
    public static class XmlValidator
    {
        /// <summary>
        /// Returns "" when the document is valid, else the first error.
        /// </summary>
        public static string Validate(string xml, string schema)
        {
            string error;
            Validate(xml, schema, out error);
            return error;
        }

        public static bool Validate(string xml, string schema, out string error)
        {
            string first = null;
            try
            {
                XmlReaderSettings settings = new XmlReaderSettings();
                settings.ValidationType = ValidationType.Schema;
                // No external resources are resolved, and a DTD in the document throws; the catch
                // below turns that exception into the error.
                settings.XmlResolver = null;
                settings.DtdProcessing = DtdProcessing.Prohibit;
                using (XmlReader schemareader = XmlReader.Create(new StringReader(schema)))
                {
                    settings.Schemas.Add(null, schemareader);
                }
                settings.ValidationEventHandler += (sender, e) =>
                {
                    // Warnings are ignored and later errors are dropped, so only the first error
                    // is kept.
                    if (first == null && e.Severity == XmlSeverityType.Error)
                        first = e.Message;
                };
                using (XmlReader reader = XmlReader.Create(new StringReader(xml), settings))
                {
                    while (reader.Read())
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                if (first == null)
                    first = ex.Message;
            }
            error = first ?? "";
            return first == null;
        }
    }
}
