#region using directives
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;
using Valnelix.IO.DataTypes;
using System.Diagnostics;
#endregion using directives

namespace Valnelix.IO.Utilities
{
	/// <summary>
	/// Helperclass for the Valnelix.IO library. Used to define the various protocols for the
	/// different supported modules.
	/// </summary>
	public class ProtocolDefinition
	{
		#region Private (static) members
		/// <summary>
		/// Guards only the lazy creation in Instance, so the definition files are parsed at most
		/// once per process.
		/// </summary>
		private static object _instanceLock = new object();
		private static ProtocolDefinition _instance;

		/// <summary>
		/// Mapping of devicetypes - timestamps - protocol versions
		/// </summary>
		internal Dictionary<PWModuleType, Dictionary<DateTime, PWSupportedProtocols>> DeviceToProtocols { get; private set; }

        /// <summary>
        /// Mapping of devicetypes - timestamps - esw versions
        /// </summary>
        internal Dictionary<PWModuleType, Dictionary<DateTime, PWSimpleVersion>> DeviceToEsw { get; private set; }

        /// <summary>
        /// Mapping of base version to INetwork- and IRequest-interfaces
        /// </summary>
        internal Dictionary<PWSimpleVersion, Type> BaseImplementation { get; private set; }

        /// <summary>
        /// Mapping of protocol- and command versions to implementatin classes
        /// </summary>
        internal Dictionary<PWSimpleVersion, Dictionary<string, Type>> CommandImplementation { get; private set; }

        /// <summary>
        /// Mapping of commands to the interface
        /// </summary>
        internal Dictionary<string, Type> CommandToInterface { get; private set; }
		#endregion Private (static) members

		#region Public members
		/// <summary>
		/// Gets the actual instance of the protocol definition. If it is not available, it
		/// will be created.
		/// </summary>
		/// <value>The actual instance of the protocol definition.</value>
		public static ProtocolDefinition Instance
		{
			get
			{
				lock (_instanceLock)
				{
					// The first access builds the whole mapping, so GlobalSettings file locations
					// must be set before Instance is first read.
					if (_instance == null)
					{
						// If the constructor throws, _instance stays null and the next access
						// tries the whole load again.
						_instance = new ProtocolDefinition();
					}
				}

				return _instance;
			}
		}
		#endregion

		#region Private methods
	    /// <summary>
	    /// Generate a protocol definition instance.
	    /// </summary>
	    /// <exception cref="ArgumentException">When the external protocol file is not valid</exception>
	    private ProtocolDefinition()
		{
			var configDocument = new XmlDocument();

			if (string.IsNullOrEmpty(GlobalSettings.ProtocolFileLocation))
			{
				// If no external protocol definition path is specified, use the one which is already in the class
				configDocument.LoadXml(Properties.Resources.Protocol_overview);
			}
			else
			{
				// If an external file is given, this has to exist.
				if (!File.Exists(GlobalSettings.ProtocolFileLocation))
				{
					throw new ArgumentException("Invalid location for the protocol definition file");
				}

				configDocument.Load(GlobalSettings.ProtocolFileLocation);
			}

			// These dictionaries are created before parsing because the mapping methods add to
			// them and do not create them.
			DeviceToProtocols = new Dictionary<PWModuleType, Dictionary<DateTime, PWSupportedProtocols>>();
			DeviceToEsw = new Dictionary<PWModuleType, Dictionary<DateTime, PWSimpleVersion>>();
			BaseImplementation = new Dictionary<PWSimpleVersion, Type>();

			DeviceToProtocolMapping(configDocument);
			// DeviceToEswMapping reads the same devices section again, so a device type listed
			// twice makes Dictionary.Add throw here as well.
			DeviceToEswMapping(configDocument);
			BaseProtocolToImplementation(configDocument);

			// CommandImplementation is created inside BaseProtocolToImplementation, so this call
			// must come after it, and at least one baseprotocols version must exist.
			ProtocolToCommandMapping(configDocument.DocumentElement);
			
			//Read the additional commandmapping document and add it to the mapping
			if (!string.IsNullOrEmpty(GlobalSettings.AdditionalProtocolFileLocation) && File.Exists(GlobalSettings.AdditionalProtocolFileLocation))
			{
			    // Reuses the same XmlDocument. Only the command mappings are read from the
			    // additional file, so any devices or base protocols in it are ignored.
			    configDocument.Load(GlobalSettings.AdditionalProtocolFileLocation);
				ProtocolToCommandMapping(configDocument.DocumentElement);
			}

			// Must run last: it builds the interface map from every command, including the ones
			// from the additional file.
			CommandToInterfaceMapping();
		}
		#endregion

		#region XML Parsing methods
		/// <summary>
		/// Parses the Xml document and initializes the device to protocol mapping.
		/// </summary>
		/// <param name="doc">The XML Document that is read.</param>
		private void DeviceToProtocolMapping(XmlDocument doc)
		{
			XmlNodeList devices = doc.DocumentElement.SelectSingleNode("./devices").SelectNodes("./device");

			foreach (XmlNode device in devices)
			{
				// The type attribute must name a PWModuleType member, or Enum.Parse throws. A
				// repeated device type makes Add throw.
				var moduletype = (PWModuleType)Enum.Parse(typeof(PWModuleType), device.Attributes["type"].Value);
				DeviceToProtocols.Add(moduletype, new Dictionary<DateTime, PWSupportedProtocols>());

				foreach (XmlNode versions in device.ChildNodes)
				{
					var protocolelements = versions as XmlElement;
					// Child nodes that are not elements, such as comments or whitespace, are
					// skipped here, and so are elements without a timestamp.
					if (protocolelements != null && protocolelements.HasAttribute("timestamp"))
					{
						string timestamphex = versions.Attributes["timestamp"].Value;
						DateTime? timestamp = PWHexEncoding.HexStringToTimestampDateTime(timestamphex);

						Debug.Assert(timestamp != null, "timestamp != null");
						// A repeated timestamp for the same device replaces the earlier entry, so
						// the last one in the file wins.
						DeviceToProtocols[moduletype][(DateTime)timestamp] = new PWSupportedProtocols();

						foreach (XmlNode supportedProtocol in versions.SelectNodes("./protocols/protocol"))
						{
							DeviceToProtocols[moduletype][(DateTime)timestamp].Add(new PWComplexVersion(supportedProtocol.InnerText));
						}

                        // Every version element needs a protocols child with a defaultprotocol
                        // attribute, or this line throws a NullReferenceException.
                        DeviceToProtocols[moduletype][(DateTime)timestamp].DefaultVersion = new PWComplexVersion(versions.SelectSingleNode("./protocols").Attributes["defaultprotocol"].Value);
                    }
				}
			}
		}

		/// <summary>
		/// Parses the Xml document and initializes the device to esw version mapping.
		/// </summary>
		/// <param name="doc">The document that is read.</param>
		private void DeviceToEswMapping(XmlDocument doc)
		{
            try
            {
                XmlNodeList devices = doc.DocumentElement.SelectSingleNode("./devices").SelectNodes("./device");

                foreach (XmlNode device in devices)
                {
                    var moduletype = (PWModuleType)Enum.Parse(typeof(PWModuleType), device.Attributes["type"].Value);
                    DeviceToEsw.Add(moduletype, new Dictionary<DateTime, PWSimpleVersion>());

                    // As in the protocol mapping, non-element children and elements without a
                    // timestamp are skipped.
                    // Only an XmlException is caught, so other parse failures still escape the
                    // constructor.
                    foreach (XmlNode versions in device.ChildNodes)
                    {
                        var eswelement = versions as XmlElement;
                        if (eswelement == null || !eswelement.HasAttribute("timestamp"))
                        {
                            continue;
                        }

                        string timestamphex = versions.Attributes["timestamp"].Value;
                        DateTime? timestamp = PWHexEncoding.HexStringToTimestampDateTime(timestamphex);

                        foreach (XmlNode supportedEswVersion in versions.SelectNodes("./esw"))
                        {
                            // A comma in the version text is turned into a dot, so a value like
                            // "2,1" parses the same as "2.1". If several esw nodes are present,
                            // the last one wins.
                            DeviceToEsw[moduletype][timestamp.Value] = new PWSimpleVersion(supportedEswVersion.InnerText.Replace(",", "."));
                        }
                    }
                }
            }
            catch (XmlException)
            {
                Trace.WriteLine("Unable to parse esw version from xml file");
            }
		}

        /// <summary>
        /// Parses the Xml document and initializes the base protocol to its implementation mapping.
        /// </summary>
        /// <param name="doc">The XML Document that is read.</param>
        private void BaseProtocolToImplementation(XmlDocument doc)
        {
            XmlNodeList mapping = doc.DocumentElement.SelectNodes("./baseprotocols/version");

            foreach (XmlNode map in mapping)
            {
                string version = map.Attributes["vnumber"].Value;
                string implementation = map.Attributes["implementation"].Value;

                if (CommandImplementation == null)
                {
                    CommandImplementation = new Dictionary<PWSimpleVersion, Dictionary<string, Type>>();
                }

                // Type.GetType returns null for a name it cannot resolve, and that null is stored
                // without a check. A duplicate vnumber makes Add throw.
                BaseImplementation.Add(new PWSimpleVersion(version), Type.GetType(implementation));
            }
        }

        /// <summary>
        /// Adds the Protocol to Command mappings to the mapping-table.
        /// Based on the base node provided. This way, it is not limited to reading
        /// data from just the original protocol definition file.
        /// This makes it possible to use more extensive sets of protocoldefinitions.
        /// </summary>
        /// <param name="baseNode">The base node from which to read the data.</param>
        private void ProtocolToCommandMapping(XmlNode baseNode)
        {
            XmlNodeList versions = baseNode.SelectSingleNode("./protocol[@name='ame-zigbee-protocol']").SelectNodes("./version");

            foreach (XmlNode protocol in versions)
            {
                // The key is built as vbase.vcommand. Only its command part is used below, so
                // versions that differ only in vbase share one command table.
                var protocolVersion = new PWComplexVersion(protocol.Attributes["vbase"].Value + "." + protocol.Attributes["vcommand"].Value);

                //The basenode which represents the commandgroup "ame-zigbee"
                XmlNode amezigbeecommandgroup = baseNode.SelectSingleNode("./commandgroup[@name='ame-zigbee']");

                CommandGroupVersionToCommand(amezigbeecommandgroup, protocolVersion.CommandVersion, protocolVersion.CommandVersion);
            }
		}

        /// <summary>
        /// Adds the commands to the version specified.
        /// Uses recursion in case a commandgroup has to inherit another one
        /// </summary>
        /// <param name="baseNode">The base node in which the command group should be found.</param>
        /// <param name="pvCurrentVersion">Current version.</param>
        /// <param name="pvActualVersion">The version to which the commands have to be added.</param>
        private void CommandGroupVersionToCommand(XmlNode baseNode, PWSimpleVersion pvCurrentVersion, PWSimpleVersion pvActualVersion)
        {
            // The version lookup matches on PWSimpleVersion.ToString(), so the vnumber attribute
            // text must be written in exactly that format.
            XmlNode commandgroup = baseNode.SelectSingleNode("./version[@vnumber='" + pvCurrentVersion.ToString() + "']");
            XmlNode inheritance = commandgroup.SelectSingleNode("./inherits");

            // The inherited group is loaded first, so commands in this group with the same number
            // overwrite the inherited ones.
            if (inheritance != null)
            {
                string inheritancenumber = inheritance.Attributes["vnumber"].Value;
                // Use parentnode, since the version might not be found in the current group, as it might inherit it from another group.
                CommandGroupVersionToCommand(commandgroup.ParentNode, new PWSimpleVersion(inheritancenumber), pvActualVersion);
            }

            // Create the dictionary for the version if it doesn't exist
		    var caseInsDictionary = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
		    // The table is only created if it is missing. A version repeated in the same file, or
		    // again in the additional file, adds to the existing table instead of replacing it.
		    if (!CommandImplementation.ContainsKey(pvActualVersion) || CommandImplementation[pvActualVersion] == null)
            {
                CommandImplementation[pvActualVersion] = caseInsDictionary;
            }

            XmlNodeList commands = commandgroup.SelectNodes("./command");

            foreach (XmlNode command in commands)
            {
                // Command numbers are keys compared without regard to case, so "0a" and "0A" refer
                // to the same entry.
                CommandImplementation[pvActualVersion][command.Attributes["number"].Value] = Type.GetType(command.Attributes["implementation"].Value);
            }
        }

        /// <summary>
        /// Generates a mapping between the commands and their interfaces.
        /// (Commands all have a single interface, and are Case insensitive)
        /// </summary>
        /// <exception cref="InvalidOperationException">When a command has multiple mappings, and these 
        /// are not consistent throughout the protocols.</exception>
        private void CommandToInterfaceMapping()
        {
            CommandToInterface = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
            Type interf;

            // The check spans every version. The same command number may map to different classes,
            // but all of them must expose the same interface.
            foreach (Dictionary<string, Type> version in CommandImplementation.Values)
            {
                foreach (KeyValuePair<string, Type> commandimpl in version)
                {
                    // This can be null when the class implements none of the recognised
                    // interfaces. Null is then stored and compared like any other value.
                    interf = GetCommandInterface(commandimpl.Value);
                    if (CommandToInterface.ContainsKey(commandimpl.Key))
                    {
                        // Some commands change implementation throughout the protocols.
                        // The interface always remains the same:
                        if (CommandToInterface[commandimpl.Key] != interf)
                        {
                            throw new InvalidOperationException("Command object model inconsistent");
                        }
                    }
                    else
                    {
                        CommandToInterface[commandimpl.Key] = interf;
                    }
                }
            }
        }
		#endregion

        /// <summary>
        /// Gets the actual command interface for the given protocol
        /// Returns null if none is found
        /// </summary>
        /// <param name="pvType">The current type.</param>
        /// <returns>
        /// The interface which is implemented by the given protocol
        /// </returns>
        private Type GetCommandInterface(Type pvType)
        {
            foreach (var interf in pvType.GetInterfaces())
            {
                // Only interfaces from these three namespaces count, and the first one found is
                // used, so the order of GetInterfaces decides which one is returned.
                if (interf.Namespace == "Valnelix.IO.Commands.Interfaces.Sendable" || interf.Namespace == "Valnelix.IO.Commands.Interfaces.Receivable" || interf.Namespace == "Valnelix.IO.Manufacturing")
                {
                    return interf;
                }
            }

            return null;
        }

        /// <summary>
        /// Get the protocol version from the moduleinfo based on the devicetype and the timestamp
        /// </summary>
        /// <param name="moduleInfo">The moduleinfo from which to get the protocol version</param>
        /// <returns>Returns the correct protocol</returns>
        /// <exception cref="InvalidOperationException">When the timestamp is unknown, or
        /// if the modules devicetype is unknown</exception>
        public PWSupportedProtocols GetProtocolVersionFromModule(Results.PWModuleInfoResult moduleInfo)
        {
            if (moduleInfo.Timestamp == null)
            {
                throw new InvalidOperationException("Timestamp of module is unkown");
            }
            
            if (!DeviceToProtocols.ContainsKey(moduleInfo.ModuleType))
            {
                throw new InvalidOperationException("ModuleType is not known to protocol definition");
            }

            // An exact timestamp match wins. Otherwise the all-zero timestamp entry is the
            // fallback for that device type.
            if (DeviceToProtocols[moduleInfo.ModuleType].ContainsKey((DateTime)moduleInfo.Timestamp))
            {
                return DeviceToProtocols[moduleInfo.ModuleType][(DateTime)moduleInfo.Timestamp];
            }

            Debug.Assert(PWHexEncoding.HexStringToTimestampDateTime("0x00000000") != null, "PWHexEncoding.HexStringToTimestampDateTime(\"0x00000000\") != null");
            DateTime pvTimestamp = (DateTime)PWHexEncoding.HexStringToTimestampDateTime("0x00000000");

            if (DeviceToProtocols[moduleInfo.ModuleType].ContainsKey(pvTimestamp))
            {
                return DeviceToProtocols[moduleInfo.ModuleType][pvTimestamp];
            }

            // This runs only when both lookups above have failed, so the indexer throws
            // KeyNotFoundException. GetCommandImplementation relies on that exception.
            return DeviceToProtocols[moduleInfo.ModuleType][moduleInfo.Timestamp.Value];
        }

        /// <summary>
        /// Gets the protocol version based on the timestamp and a specified moduletype.
        /// </summary>
        /// <param name="pvModuleType">Moduletype of the device.</param>
        /// <param name="pvTimestamp">The timestamp of the firmware of the device.</param>
        /// <returns>Returns the correct protocol</returns>
        /// <exception cref="InvalidOperationException">When the devicetype is unknown, or
        /// if the timestamp is not known in the protocol definition file</exception>
        public PWSupportedProtocols GetProtocolVersionFromTimestamp(PWModuleType pvModuleType, DateTime pvTimestamp)
        {
            if (pvModuleType == PWModuleType.Unknown)
            {
                throw new ArgumentException("Moduletype must be known");
            }

            // A device type missing from the file throws KeyNotFoundException here, not the
            // ArgumentException listed in the documentation.
            if (DeviceToProtocols[pvModuleType].ContainsKey(pvTimestamp))
            {
                return DeviceToProtocols[pvModuleType][pvTimestamp];
            }

            DateTime zero = PWHexEncoding.HexStringToTimestampDateTime("0x00000000").Value;

            if (DeviceToProtocols[pvModuleType].ContainsKey(zero))
            {
                return DeviceToProtocols[pvModuleType][zero];
            }
            throw new ArgumentException(string.Format("Module with timestamp {0} is unknown", pvTimestamp));
        }

        /// <summary>
        /// Get the interface for the command number
        /// </summary>
        /// <param name="CommandNumber">The number of the command to get the interface</param>
        /// <returns>The command interface that is mapped to the number</returns>
        internal Type GetInterfaceFromCommandNumber(string CommandNumber)
        {
            if (CommandToInterface.ContainsKey(CommandNumber))
            {
                return CommandToInterface[CommandNumber];
            }

            return null;
        }

        /// <summary>
        /// Get the commandnumber that is mapped to an interface.
        /// This method is very inefficient, so it should be used with care.
        /// </summary>
        /// <param name="T">The CommandInterface</param>
        /// <returns>The commandumber that is mapped to the interface</returns>
        internal string GetCommandNumberFromInterface(Type T)
        {
            foreach (KeyValuePair<string, Type> kvpair in CommandToInterface)
            {
                if (kvpair.Value == T)
                {
                    // Returns the key in upper case. Lookups compare without regard to case, so
                    // this only affects how the number is displayed.
                    return kvpair.Key.ToUpper();
                }
            }
            return null;
        }

        /// <summary>
        /// Gets the command implementation that follows the CommandType for the Node-specification
        /// </summary>
        /// <param name="CommandType">The interface of the command</param>
        /// <param name="ModuleInfo">The node on which the command is executed</param>
        /// <param name="pvCommand">The command number of the CommandType</param>
        /// <returns>The class that represents the CommandType</returns>
        internal Type GetCommandImplementation(Type CommandType, Results.PWModuleInfoResult ModuleInfo, string pvCommand = null)
        {
            if (ModuleInfo == null)
            {
                Network.PWNetworks.Instance.AddLogMessage(null, "Provided moduleinfo is null", PWMessageType.IOException);
                return null;
            }
            
            // A missing timestamp is only logged here. GetProtocolVersionFromModule then throws an
            // InvalidOperationException, which is not caught below.
            if (ModuleInfo.Timestamp == null)
            {
                if (ModuleInfo.Module == null || ModuleInfo.Module.NetworkInterface == null)
                {
                    throw new ArgumentException("Timestamp not set, and moduleinfo is of an invalid or unkown module");
                }
                
                ModuleInfo.Module.NetworkInterface.LogMessage("Timestamp not set", PWMessageType.IOException);
            }

            PWSimpleVersion pvVersion;
            
            try
            {
                pvVersion = GetProtocolVersionFromModule(ModuleInfo).DefaultVersion.CommandVersion;
            }
            catch (KeyNotFoundException e)
            {
                throw new ArgumentException("Commandversion not found for given moduleinfo", e);
            }

            // Hardcoded because of the circular dependency between ESWSendRequest and ESWSendReply

            if (CommandType == typeof(Commands.Interfaces.Sendable.IESWSendRequest))
            {
                return typeof(Commands.V10.PWEswImageSendRequestV1_0);
            }

            if (CommandType == typeof(Commands.Interfaces.Receivable.IESWSendReply))
            {
                return typeof(Commands.V10.PWEswImageSendReplyV1_0);
            }

            Type res;
			try
            {
                res = GetCommandImplementation(CommandType, pvVersion, pvCommand);
            }
            catch (ArgumentNullException e)
            {
                throw new InvalidOperationException("The requested command is not available for the given node", e);
            }
            catch (KeyNotFoundException e)
            {
                throw new InvalidOperationException("The requested command is not available for the given node", e);
            }

            return res;
        }

        /// <summary>
        /// Gets the class that represents the given interface for the provided version of command.
        /// </summary>
        /// <param name="CommandType">The type of command interface</param>
        /// <param name="ForcedVersion">The forced version.</param>
        /// <param name="pvCommand">The command number of the CommandType</param>
        /// <returns>The class implementation of the interface for the given command.</returns>
        internal Type GetCommandImplementation(Type CommandType, PWSimpleVersion ForcedVersion, string pvCommand = null)
        {
            // An unknown version makes the indexer throw KeyNotFoundException before this null
            // check runs.
            if (CommandImplementation[ForcedVersion] == null)
            {
                throw new ArgumentException("Version not found in protocol");
            }
            if (pvCommand != null && CommandImplementation[ForcedVersion].ContainsKey(pvCommand))
            {
                return CommandImplementation[ForcedVersion][pvCommand];
            }

            // Used when no command number is given or the number is not in the table. If no number
            // maps to the interface, the null key throws ArgumentNullException.
            return CommandImplementation[ForcedVersion][GetCommandNumberFromInterface(CommandType)];
        }

        /// <summary>
        /// Gets the class that implements the IRequest interface for the NetworkInterface.
        /// </summary>
        /// <param name="NetworkInterface">The Networkinterface.</param>
        /// <returns>The class that implements the IRequest interface.</returns>
        internal Type GetIRequestImplementation(Network.PWNetworkInterface NetworkInterface)
        {
            if (NetworkInterface.BaseVersion == null)
            {
                throw new ArgumentException("The baseversion of the NetworkInterface must be known");
            }
            
            PWSimpleVersion ver = NetworkInterface.BaseVersion;

            if (BaseImplementation.ContainsKey(ver))
            {
                //Because of the rigid class structure, it is not possible to implement a static interface property.
                //It is accessible via the class itself, which can be acquired via its type.
                //However, it is not possible to get the propery of a class if you only have its type.
                //Therefore, this reflective call is done:
                return (Type)BaseImplementation[ver].InvokeMember("GetRequestImplementation", BindingFlags.InvokeMethod | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static, null, null, null);
            }

            return null;
        }

        /// <summary>
        /// Gets the class that implements the IRequest interface for the forced protocol version.
        /// </summary>
        /// <param name="ForcedVersion">The forced version.</param>
        /// <returns>The class that implements the IRequest interface.</returns>
        internal Type GetIRequestImplementation(PWSimpleVersion ForcedVersion)
        {
            return (Type)BaseImplementation[ForcedVersion].InvokeMember("GetRequestImplementation", BindingFlags.InvokeMethod | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static, null, null, null);
        }

        /// <summary>
        /// Gets the class that implements the IReceived interface for the NetworkInterface.
        /// </summary>
        /// <param name="NetworkInterface">The Networkinterface.</param>
        /// <returns>The class that implements the IRequest interface.</returns>
        internal Type GetIReceivedImplementation(Network.PWNetworkInterface NetworkInterface)
        {
            // Use 1.0 in case of zigbee cooc
            if (NetworkInterface.BaseVersion == null)
            {
                // With no base version known, version 1.0 is used. This throws
                // KeyNotFoundException if the definition has no 1.0 base protocol.
                return (Type)BaseImplementation[new PWSimpleVersion(1, 0)].InvokeMember("GetReceivedImplementation", BindingFlags.InvokeMethod | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static, null, null, null);
            }

            PWSimpleVersion ver = NetworkInterface.BaseVersion;

            if (BaseImplementation.ContainsKey(ver))
            {
                //Because of the rigid class structure, it is not possible to implement a static interface property.
                //It is accessible via the class itself, which can be acquired via its type.
                //However, it is not possible to get the propery of a class if you only have its type.
                //Therefore, this reflective call is done:
                return (Type)BaseImplementation[ver].InvokeMember("GetReceivedImplementation", BindingFlags.InvokeMethod | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static, null, null, null);
            }

            return null;
        }

        /// <summary>
        /// Get the protocol version from the moduleinfo based on the devicetype and the timestamp.
        /// The version that is the highest (and should be used by default) is returned.
        /// </summary>
        /// <param name="pvModuleType">The type of the module to retrieve the version for.</param>
        /// <param name="pvTimestamp">The timestamp of the module to retrieve the version for.</param>
        /// <returns>The PWComplexVersion that is considered default for this module and timestamp.</returns>
        /// <exception cref="InvalidOperationException">When the timestamp is unknown, or
        /// if the modules devicetype is unknown.</exception>
        public PWComplexVersion GetFirstProtocolVersionFromTimestamp(PWModuleType pvModuleType, DateTime pvTimestamp)
        {
            PWSupportedProtocols supportedList = GetProtocolVersionFromTimestamp(pvModuleType, pvTimestamp);
            
            // This sorts the stored list in place, so it changes the order of the cached instance
            // that every caller shares.
            supportedList.Sort();
    
            // Returns the last element after sorting. This throws if the supported list is empty.
            return supportedList[supportedList.Count-1];
        }
    }
}
