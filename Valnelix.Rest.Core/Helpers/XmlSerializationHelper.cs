/*
 * Shared XML plumbing: cached XmlSerializer instances, lazily built namespace, override, reader
 * and writer settings, and helpers that wrap or unwrap a document in a restxml element.
 * SerializeObject builds serializers with the Overrides table so the listed members stay out of
 * its output, while DeserializeObject uses plain or root-specific serializers. Both report failure
 * by returning false or null instead of throwing. Cached serializers are looked up by a string key
 * under a lock, and event handlers are attached once to each newly built serializer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

using Valnelix.Rest.Core.DataModel.DirectObjects;
using Valnelix.Rest.Core.DataModel.DirectObjects.Composites.Groups;
using Valnelix.Rest.Core.DataModel.DirectObjects.Leafs.Appliances;
using Valnelix.Rest.Core.DataModel.DirectObjects.Modules;
using Valnelix.Rest.Core.DataModel.Protocols.HomeNetworkSystem;
using Valnelix.Rest.Core.DataModel.Services.Actuators;

namespace Valnelix.Rest.Core.Helpers
{
    public static class XmlSerializationHelper
    {
        /// <summary>
        /// Created on first property access and reused afterwards; nothing here resets them.
        /// </summary>
        private static XmlSerializerNamespaces _Namespaces;
        private static XmlAttributeOverrides _Overrides;
        private static XmlReaderSettings _ReaderSettings;
        private static XmlWriterSettings _WriterSettings;
        /// <summary>
        /// The "O|" and "R|" key prefixes keep object-serializer and root-serializer entries apart
        /// even for the same type.
        /// </summary>
        private static readonly Dictionary<string, XmlSerializer> _Serializers = new Dictionary<string, XmlSerializer>();

        /// <summary>
        /// On a miss, create runs and its result is stored while the lock is held, so two threads
        /// cannot add the same key. created is true only on that miss, letting callers wire event
        /// handlers once per cached serializer.
        /// </summary>
        private static XmlSerializer GetSerializer(string key, Func<XmlSerializer> create, out bool created)
        {
            lock (_Serializers)
            {
                XmlSerializer serializer;
                created = !_Serializers.TryGetValue(key, out serializer);
                if (created)
                {
                    serializer = create();
                    _Serializers.Add(key, serializer);
                }
                return serializer;
            }
        }

        /// <summary>
        /// An empty prefix mapped to an empty namespace makes XmlSerializer omit the default xsi
        /// and xsd declarations; the Count check re-adds that entry if the collection is empty.
        /// </summary>
        public static XmlSerializerNamespaces Namespaces
        {
            get
            {
                if (_Namespaces == null)
                {
                    _Namespaces = new XmlSerializerNamespaces();
                }
                if (_Namespaces.Count <= 0)
                {
                    _Namespaces.Add("", "");
                }
                return _Namespaces;
            }
        }
        /// <summary>
        /// Passed only to serializers built by SerializeObject, so these members are skipped when
        /// writing; DeserializeObject never uses this table.
        /// </summary>
        public static XmlAttributeOverrides Overrides
        {
            get
            {
                if (_Overrides == null)
                {
                    // One shared XmlAttributes instance with XmlIgnore set serves every type and
                    // member pair below.
                    XmlAttributes ignore = new XmlAttributes() { XmlIgnore = true };
                    _Overrides = new XmlAttributeOverrides();
                    // Ignore Unneeded Members
                    _Overrides.Add(typeof(DataModel.DomainObject), "_CreatedDate", ignore);
                    _Overrides.Add(typeof(DataModel.DomainObject), "_ModifiedDate", ignore);
                    _Overrides.Add(typeof(DataModel.DomainObject), "_DeletedDate", ignore);
                    _Overrides.Add(typeof(DataModel.DomainObject), "Rules", ignore);
                    _Overrides.Add(typeof(DataModel.DirectObjects.DirectObject), "Actuators", ignore);
                    _Overrides.Add(typeof(DataModel.DirectObjects.DirectObject), "Logs", ignore);
                    _Overrides.Add(typeof(DataModel.DirectObjects.DirectObject), "Rules", ignore);
                    _Overrides.Add(typeof(DataModel.DirectObjects.DirectObject), "Services", ignore);
                    _Overrides.Add(typeof(DataModel.DirectObjects.Leafs.Appliances.Appliance), "Actuators", ignore);
                    _Overrides.Add(typeof(DataModel.DirectObjects.Leafs.Appliances.Appliance), "Logs", ignore);
                    _Overrides.Add(typeof(DataModel.DirectObjects.Leafs.Appliances.Appliance), "CumulativeLogs", ignore);
                    _Overrides.Add(typeof(DataModel.DirectObjects.Leafs.Appliances.Appliance), "IntervalLogs", ignore);
                    _Overrides.Add(typeof(DataModel.DirectObjects.Leafs.Appliances.Appliance), "PointLogs", ignore);
                    _Overrides.Add(typeof(DataModel.DirectObjects.Leafs.Appliances.Appliance), "Protocols", ignore);
                    _Overrides.Add(typeof(DataModel.DirectObjects.Leafs.Appliances.Appliance), "Services", ignore);
                    _Overrides.Add(typeof(DataModel.DirectObjects.Composites.Groups.Group), "Actuators", ignore);
                    _Overrides.Add(typeof(DataModel.DirectObjects.Composites.Groups.Group), "Logs", ignore);
                    _Overrides.Add(typeof(DataModel.DirectObjects.Composites.Groups.Group), "CumulativeLogs", ignore);
                    _Overrides.Add(typeof(DataModel.DirectObjects.Composites.Groups.Group), "IntervalLogs", ignore);
                    _Overrides.Add(typeof(DataModel.DirectObjects.Composites.Groups.Group), "PointLogs", ignore);
                    _Overrides.Add(typeof(DataModel.DirectObjects.Composites.Groups.Group), "Protocols", ignore);
                    _Overrides.Add(typeof(DataModel.DirectObjects.Composites.Groups.Group), "Services", ignore);
                    _Overrides.Add(typeof(DataModel.DirectObjects.Composites.Locations.Location), "Actuators", ignore);
                    _Overrides.Add(typeof(DataModel.DirectObjects.Composites.Locations.Location), "Logs", ignore);
                    _Overrides.Add(typeof(DataModel.DirectObjects.Composites.Locations.Location), "CumulativeLogs", ignore);
                    _Overrides.Add(typeof(DataModel.DirectObjects.Composites.Locations.Location), "IntervalLogs", ignore);
                    _Overrides.Add(typeof(DataModel.DirectObjects.Composites.Locations.Location), "PointLogs", ignore);
                    _Overrides.Add(typeof(DataModel.DirectObjects.Composites.Locations.Location), "Protocols", ignore);
                    _Overrides.Add(typeof(DataModel.DirectObjects.Composites.Locations.Location), "Services", ignore);
                    _Overrides.Add(typeof(DataModel.DirectObjects.Modules.Module), "Actuators", ignore);
                    _Overrides.Add(typeof(DataModel.DirectObjects.Modules.Module), "Logs", ignore);
                    _Overrides.Add(typeof(DataModel.DirectObjects.Modules.Module), "CumulativeLogs", ignore);
                    _Overrides.Add(typeof(DataModel.DirectObjects.Modules.Module), "IntervalLogs", ignore);
                    _Overrides.Add(typeof(DataModel.DirectObjects.Modules.Module), "PointLogs", ignore);
                    _Overrides.Add(typeof(DataModel.DirectObjects.Modules.Module), "Protocols", ignore);
                    _Overrides.Add(typeof(DataModel.DirectObjects.Modules.Module), "Services", ignore);
                    // Node and Relay each drop a single member, unlike the per-type sets above.
                    _Overrides.Add(typeof(DataModel.Protocols.HomeNetworkSystem.Node), "Network", ignore);
                    _Overrides.Add(typeof(DataModel.Services.Actuators.Relay), "DelegationStrategy", ignore);
                }
                return _Overrides;
            }
        }

        /// <summary>
        /// With ProhibitDtd set, a reader built from these settings throws when the input contains
        /// a DTD.
        /// </summary>
        public static XmlReaderSettings ReaderSettings
        {
            get
            {
                if (_ReaderSettings == null)
                {
                    _ReaderSettings = new XmlReaderSettings() { ProhibitDtd = true };
                }
                return _ReaderSettings;
            }
        }
        /// <summary>
        /// Writes an XML declaration, indents elements and encodes output as ISO-8859-1.
        /// </summary>
        public static XmlWriterSettings WriterSettings
        {
            get
            {
                if (_WriterSettings == null)
                {
                    _WriterSettings = new XmlWriterSettings() { OmitXmlDeclaration = false, Indent = true, Encoding = System.Text.Encoding.GetEncoding("ISO-8859-1") };
                }
                return _WriterSettings;
            }
        }

        /// <summary>
        /// Wraps the whole document in a new restxml root, e.g. &lt;a/&gt; becomes
        /// &lt;restxml&gt;&lt;a/&gt;&lt;/restxml&gt;, and returns a new MemoryStream rewound to
        /// position 0.
        /// </summary>
        public static Stream AddRestContainer(Stream inStream)
        {
            // Load The XML Document
            XmlDocument xdoc = new XmlDocument();
            // With a null resolver, loading does not fetch external entities or DTDs.
            xdoc.XmlResolver = null;
            xdoc.Load(inStream);

            // Wrap The Root Element
            XmlElement oldRoot = xdoc.DocumentElement;
            XmlElement newRoot = xdoc.CreateElement("restxml");
            // AppendChild moves oldRoot out of the document, leaving it without an element, so
            // newRoot can become the document element.
            newRoot.AppendChild(oldRoot);
            xdoc.AppendChild(newRoot);

            // Save And Return The Document
            MemoryStream outStream = new MemoryStream();
            xdoc.Save(outStream);
            outStream.Flush();
            // Rewinding lets the caller read the saved XML from the start.
            outStream.Position = 0;
            return outStream;
        }
        /// <summary>
        /// Reverses AddRestContainer: the children of a restxml root are moved up to document level
        /// and saved to a new rewound MemoryStream.
        /// </summary>
        public static Stream RemoveRestContainer(Stream inStream)
        {
            // Load The XML Document
            XmlDocument xdoc = new XmlDocument();
            xdoc.XmlResolver = null;
            xdoc.Load(inStream);

            // Remove The Root Element
            XmlElement root = xdoc.DocumentElement;
            // A document not wrapped in restxml comes back as the same stream rewound to 0, which
            // needs inStream to be seekable.
            if (root.Name != "restxml")
            {
                inStream.Flush();
                inStream.Position = 0;
                return inStream;
            }
            XmlNodeList nodes = root.ChildNodes;
            // Removing root first frees the document to accept its children as top-level nodes.
            xdoc.RemoveChild(root);
            // ChildNodes is a live list, so each AppendChild removes nodes[0] from it and the loop
            // ends once root is empty.
            while (nodes.Count > 0)
            {
                xdoc.AppendChild(nodes[0]);
            }

            // Save And Return The Document
            {
                MemoryStream outStream = new MemoryStream();
                xdoc.Save(outStream);
                outStream.Flush();
                outStream.Position = 0;
                return outStream;
            }
        }

        /// <summary>
        /// Writes obj as XML using a cached serializer built with Overrides and the empty
        /// Namespaces. Returns false for a null stream or object, or when serialization throws, in
        /// which case the exception is printed to the console.
        /// </summary>
        public static bool SerializeObject(Stream stream, object obj)
        {
            if (stream == null || obj == null)
            {
                return false;
            }
            bool created;
            // The key uses the runtime type, so a derived object gets its own serializer instead
            // of sharing its declared base type's.
            XmlSerializer serializer = GetSerializer("O|" + obj.GetType().AssemblyQualifiedName, () => new XmlSerializer(obj.GetType(), Overrides), out created);
            if (created)
            {
                serializer.UnknownAttribute += new XmlAttributeEventHandler(serializer_UnknownAttribute);
                serializer.UnknownElement += new XmlElementEventHandler(serializer_UnknownElement);
                serializer.UnknownNode += new XmlNodeEventHandler(serializer_UnknownNode);
                serializer.UnreferencedObject += new UnreferencedObjectEventHandler(serializer_UnreferencedObject);
            }

            // GetDirectoryName strips the {0}.xml part, so only the folder is created when absent;
            // this method writes no file there.
            string filename = @"C:\Temp\Valnelix.Rest.Core\{0}.xml";
            string folder = Path.GetDirectoryName(filename);
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }

            try
            {
                serializer.Serialize(stream, obj, Namespaces);
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine("Error while serializing Object XML:\r\n{0}", e);
            }
            return false;
        }
        /// <summary>
        /// Reads one object of type from stream, or returns null when stream or type is null or
        /// deserialization throws, discarding the exception. With root the serializer is cached and
        /// extraTypes is not used; without root a new serializer is built on every call.
        /// </summary>
        public static object DeserializeObject(Stream stream, Type type, XmlRootAttribute root = null, Type[] extraTypes = null)
        {
            if (stream == null || type == null)
            {
                return null;
            }

            XmlSerializer serializer = null;
            bool created = true;
            if (root != null)
            {
                // This sets IsNullable on the caller's own attribute object before it is used in
                // the key and the serializer.
                root.IsNullable = true;
                // Element name, namespace and data type all go into the key, so one type read
                // under two root names gets two serializers.
                serializer = GetSerializer("R|" + type.AssemblyQualifiedName + "|" + root.ElementName + "|" + root.Namespace + "|" + root.DataType, () => new XmlSerializer(type, root), out created);
            }
            else
            {
                serializer = extraTypes != null ? new XmlSerializer(type, extraTypes) : new XmlSerializer(type);
            }
            // created stays true on the uncached path, so each fresh serializer gets handlers,
            // while a cached one already has them.
            if (created)
            {
                serializer.UnknownAttribute += new XmlAttributeEventHandler(serializer_UnknownAttribute);
                serializer.UnknownElement += new XmlElementEventHandler(serializer_UnknownElement);
                serializer.UnknownNode += new XmlNodeEventHandler(serializer_UnknownNode);
                serializer.UnreferencedObject += new UnreferencedObjectEventHandler(serializer_UnreferencedObject);
            }

            try
            {
                return serializer.Deserialize(stream);
            }
            catch (Exception)
            {
            }
            return null;
        }

        #region XmlSerializerEvents

        /// <summary>
        /// Unknown attributes, nodes and unreferenced objects are ignored; only unknown elements
        /// are reported.
        /// </summary>
        public static void serializer_UnknownAttribute(object sender, XmlAttributeEventArgs e)
        {
        }
        /// <summary>
        /// Prints the line, position and name of the unexpected element, then each comma-separated
        /// expected element, trimmed, on its own line.
        /// </summary>
        public static void serializer_UnknownElement(object sender, XmlElementEventArgs e)
        {
            // Get the list of expected elements.
            String[] elementsExpected = e.ExpectedElements.Split(',');
            Console.WriteLine("Unknown Element at line {0}, pos {1}: {2}\r\nExpected:", e.LineNumber, e.LinePosition, e.Element.Name, e.ExpectedElements);
            foreach (String element in elementsExpected)
            {
                Console.Write("{0}\r\n", element.Trim());
            }
            Console.WriteLine();
        }
        public static void serializer_UnknownNode(object sender, XmlNodeEventArgs e)
        {
        }
        public static void serializer_UnreferencedObject(object sender, UnreferencedObjectEventArgs e)
        {
        }

        #endregion
    }
}
