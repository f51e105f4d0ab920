using System;
using System.Linq;
using Valnelix.IO.Network;
using Valnelix.IO.Commands.Interfaces.Sendable;
using Valnelix.IO.Commands.V10;
using System.Reflection;
using Valnelix.IO.Utilities;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Protocols.Base.RequestProto;
using Valnelix.IO.Exceptions;
using Valnelix.IO.DataTypes;

namespace Valnelix.IO.Commands
{
    /// <summary>
    /// Builds sendable commands and parses received ones; the implementation types for each side
    /// come from ProtocolDefinition.
    /// </summary>
    class PWCommandFactory
    {
        /// <summary>
        /// This is the access point for the <see cref="PWCommandFactory"/> class.
        /// It is an implementation of the Singleton Pattern, which guarantees that this class is only available once.
        /// To access the class use: <example>PWCommandFactory.Instance</example>
        /// </summary>
        private static PWCommandFactory _instance;
        public static PWCommandFactory Instance
        {
            get
            {
                if (_instance == null)
                {
                    // Created on first access to Instance; the private constructor keeps this the
                    // only way to get one.
                    _instance = new PWCommandFactory();
                }
                return _instance;
            }
        }
        private PWCommandFactory()
        {
        }
        /// <summary>
        /// Creates a ISendableCommand based on the Command and the ModuleInformation
        /// </summary>
        /// <typeparam name="T">Mandatory Generic  implementing the ISendableCommand, use <see cref="ISendableCommand"/> for the best match</typeparam>
        /// <param name="Module">The module wich will receive the command</param>
        /// <returns>A command which can be send over the air</returns>
        internal ISendableCommand CreateSendableCommand<T>(PWModuleInterface Module) where T : ICommand, ISendableCommand
        {
            //Hack to create the StackStatusRequest on V1.x hardware
            if (typeof(T) == typeof(IStackStatusRequest) && Module is PWNetworkInterface)
            {
                // Stack status on a network interface is built directly as the 1.0 command and
                // protocol, without a ProtocolDefinition lookup.
                PWStackStatusRequestV1_0 stackStatusCommand = new PWStackStatusRequestV1_0();
                IRequestProtocol requestProto = new RequestProtoV1_0(Module, stackStatusCommand);
                // The protocol is built with the command and then assigned back, so the command
                // and its protocol refer to each other.
                stackStatusCommand.RequestProtocol = requestProto;
                //Due the fact that StackStatus is send instantly this is not really necessary.
                stackStatusCommand.CommandHandle = PWSerialGen.getNextSerial();
                return stackStatusCommand;
            }
            
            // The request protocol depends on the module's network interface, not on the module's
            // own version.
            Type requestProtocolType = ProtocolDefinition.Instance.GetIRequestImplementation(Module.NetworkInterface);

            Type commandType;
            // A module info request uses the module's reported command version if it has one, and
            // 1.0 otherwise, since the version is only known after this request succeeds.
            if (typeof(T) == typeof(IModuleInfoRequest) && Module.ModuleInfo != null && Module.ModuleInfo.Version != null)
            {
                commandType = ProtocolDefinition.Instance.GetCommandImplementation(typeof(T), Module.ModuleInfo.Version.CommandVersion);
            }
            else if (typeof(T) == typeof(IModuleInfoRequest))
            {
                commandType = ProtocolDefinition.Instance.GetCommandImplementation(typeof(T), new DataTypes.PWSimpleVersion(1,0));
            }
            else if (typeof(T) == typeof(IPopulateRequest) && Module.ModuleInfo == null)
            {
                // A populate request on a module without module info falls back to 1.0. With
                // module info it takes the general path below.
                commandType = ProtocolDefinition.Instance.GetCommandImplementation(typeof(T), new DataTypes.PWSimpleVersion(1, 0));
            }
            else if (typeof(T) == typeof(INCOwnershipRequest))
            {
                // Ownership requests and join permission replies are always built as version 1.0,
                // whatever the module reports.
                commandType = ProtocolDefinition.Instance.GetCommandImplementation(typeof(T), new DataTypes.PWSimpleVersion(1, 0));
            }
            else if (typeof(T) == typeof(IJoinPermisionReply))
            {
                commandType = ProtocolDefinition.Instance.GetCommandImplementation(typeof(T), new DataTypes.PWSimpleVersion(1, 0));
            }
            else
            {
                // Other commands are resolved from the module's info, so they depend on module
                // info having been requested first.
                commandType = ProtocolDefinition.Instance.GetCommandImplementation(typeof(T), Module.ModuleInfo);
            }
            // A null from either lookup leads to the exception below.
            if (requestProtocolType != null && commandType != null)
            {
                T command = (T) Activator.CreateInstance(commandType);
                // The arguments must match the protocol constructor order: module first, then
                // command.
                IRequestProtocol requestProto = (IRequestProtocol) Activator.CreateInstance(requestProtocolType, Module, command);
                command.RequestProtocol = requestProto;
                // Each built command gets the next serial as its handle.
                command.CommandHandle = PWSerialGen.getNextSerial();
                return command;
            }
            else
            {
                throw new ArgumentException("Module info should be request before executing this command.");
            }
        }
        /// <summary>
        /// This method, creates a command to be received, it will validated the checksum, and the command, if all goes well it will return an instance of the type HANDLER.
        /// This will be a command derived from the correct interface. This commands contain a full version of the command. When it's not valid it throws an exception.
        /// </summary>
        /// <param name="command">Command representation(4 char hex)</param>
        internal IReceivedProtocol CreateReceivableCommandV1(string command, string data, string checksum, PWNetworkInterface NetworkInterface)
        {

            // Messages starting with "OTA" skip the length and checksum checks and always map to
            // IESWSendReply.
            Boolean isOta = false;
            if (command.StartsWith("OTA", StringComparison.OrdinalIgnoreCase))
            {
                isOta = true;
            }
            // Other command codes must be exactly 4 characters.
            if (!isOta && command.Length != 4)
            {
                throw new ArgumentException("Provided commandstring too short");
            }
            // The checksum covers the command code followed by the data; a mismatch is raised
            // before any type lookup.
            if (!isOta && CRC16.GetCRC16(command + data) != checksum)
            {
                throw new CRCCheckException(checksum + ", expected: " + CRC16.GetCRC16(command + data));
            }

            // Retrieve Received command Interface based on commandnotation (not a full command imp, you should giveback that Handle is needed) 
            Type requestCommand;
            if (!isOta)
            {
                // A code with no known interface yields null and the packet is rejected below.
                requestCommand = ProtocolDefinition.Instance.GetInterfaceFromCommandNumber(command);
            }
            else 
            {
                requestCommand = typeof(Valnelix.IO.Commands.Interfaces.Receivable.IESWSendReply);
            }

            if (requestCommand == null)
            {
                throw new ArgumentException("Invalid command, packet dropped");
            }

            //Get the type implementing IReceivedProtocol
            Type commandType = ProtocolDefinition.Instance.GetIReceivedImplementation(NetworkInterface);
            // The arguments must match the received protocol constructor order: interface, reply
            // type, data, checksum.
            IReceivedProtocol result = (IReceivedProtocol)Activator.CreateInstance(commandType, NetworkInterface, requestCommand, data, checksum);
            //Assigning the command string to the command
            result.Command = command;
 
            return result;
        }
        
        /// <summary>
        /// This method, creates a command to be received, it will validated the checksum, and the command, if all goes well it will return an instance of the type HANDLER.
        /// This will be a command derived from the correct interface. This commands contain a full version of the command. When it's not valid it throws an exception.
        /// </summary>
        /// <param name="command">Command representation(4 char hex)</param>
        /// <param name="NCH">Network Command Handle, can be empty (4 char hex)</param>
        internal IReceivedProtocol CreateReceivableCommandV2(string command,string NCH, string data, string checksum, PWNetworkInterface NetworkInterface)
        {

            Boolean isOta = false;
            if (command.StartsWith("OTA", StringComparison.OrdinalIgnoreCase))
            {
                isOta = true;
            }
            if (!isOta && command.Length != 4)
            {
                throw new ArgumentException("Provided commandstring too short");
            }
            // Other messages must carry a handle of exactly 4 characters.
            if (!isOta && NCH.Length != 4)
            {
                throw new ArgumentException("Provided NCHstring too short");
            }
            // In this version the handle is part of the checksummed text: command, then handle,
            // then data.
            if (!isOta && CRC16.GetCRC16(command + NCH + data) != checksum)
            {
                throw new CRCCheckException(checksum + ", expected: " + CRC16.GetCRC16(command + NCH + data));
            }

            // Retrieve Received command Interface based on commandnotation (not a full command imp, you should giveback that Handle is needed) 
            Type requestCommand;
            if (!isOta)
            {
                requestCommand = ProtocolDefinition.Instance.GetInterfaceFromCommandNumber(command);
            }
            else 
            {
                requestCommand = typeof(Valnelix.IO.Commands.Interfaces.Receivable.IESWSendReply);
            }
            
            if (requestCommand == null)
            {
                throw new ArgumentException("Invalid command, packet dropped");
            }

            //Get the type implementing IReceivedProtocol
            Type commandType = ProtocolDefinition.Instance.GetIReceivedImplementation(NetworkInterface);
            IReceivedProtocol result = (IReceivedProtocol) Activator.CreateInstance(commandType,NetworkInterface,requestCommand, data, checksum);
            //Assigning the command string to the command
            result.Command = command;

            if (!isOta)
            {
                // The 4 hex characters become a 16-bit handle.
                result.NetworkHandle = PWHexEncoding.HexStringToUInt16(NCH);
            }
            else {
                // OTA messages carry no handle, so they get 0.
                result.NetworkHandle = (UInt16?)0;
            }
            
           

            return result;
        }
        /// <summary>
        /// This method takes a pluwise datastream of hex chars and parses this into the given types.
        /// NOTE: It only handles the basic valnelix type like UInt16, UInt64,etc and PWStringData and BCD.
        /// </summary>
        /// <param name="Data">The data to be parsed</param>
        /// <param name="pvObjects">All the variables to be filled with the parsed data</param>
        /// <returns>The given object array with the filled data</returns>
        internal object[] ParseData(string Data, params object[] pvObjects)
        {
            // Index into Data in hex characters; each byte takes 2 of them.
            int dataStringPosition = 0;
            
                // Fields are read in array order, so the array must list them in the order they
                // appear in Data.
                for (int i = 0; i < pvObjects.Length; i++)
                {
                    // Each element must be non-null; its runtime type alone picks how many
                    // characters are read, so a boxed default value is enough as a template.
                    switch (Type.GetTypeCode(pvObjects[i].GetType()))
                    {
                            
                        case TypeCode.UInt64:
                            // A field that does not fit in the rest of Data keeps its template
                            // value and the position does not move, so a later, shorter field
                            // still reads from here.
                            if (dataStringPosition + 16 <= Data.Length)
                            {
                                // Example: a UInt64 at position 0 reads characters 0 to 15, and
                                // the next field starts at 16.
                                pvObjects[i] = PWHexEncoding.HexStringToUInt64(Data.Substring(dataStringPosition, 16));
                                dataStringPosition = dataStringPosition + 16;
                            }
                            break;
                        case TypeCode.UInt32:
                            if (dataStringPosition + 8 <= Data.Length)
                            {
                                pvObjects[i] = PWHexEncoding.HexStringToUInt32(Data.Substring(dataStringPosition, 8));
                                dataStringPosition = dataStringPosition + 8;
                            }
                            break;
                        case TypeCode.Int32:
                            if (dataStringPosition + 8 <= Data.Length)
                            {
                                pvObjects[i] = PWHexEncoding.HexStringToInt32(Data.Substring(dataStringPosition, 8));
                                dataStringPosition = dataStringPosition + 8;
                            }
                            break;
                        case TypeCode.Single:
                            if (dataStringPosition + 8 <= Data.Length)
                            {
                                pvObjects[i] = PWHexEncoding.HexStringToSingle(Data.Substring(dataStringPosition, 8));
                                dataStringPosition = dataStringPosition + 8;
                            }
                            break;
                        case TypeCode.UInt16:
                            if (dataStringPosition + 4 <= Data.Length)
                            {
                                pvObjects[i] = PWHexEncoding.HexStringToUInt16(Data.Substring(dataStringPosition, 4));
                                dataStringPosition = dataStringPosition + 4;
                            }
                            break;
                        case TypeCode.Int16:
                            if (dataStringPosition + 4 <= Data.Length)
                            {
                                pvObjects[i] = PWHexEncoding.HexStringToInt16(Data.Substring(dataStringPosition, 4));
                                dataStringPosition = dataStringPosition + 4;
                            }
                            break;
                        case TypeCode.Byte:
                            if (dataStringPosition + 2 <= Data.Length)
                            {
                                pvObjects[i] = PWHexEncoding.HexStringToUInt8(Data.Substring(dataStringPosition, 2));
                                dataStringPosition = dataStringPosition + 2;
                            }
                            break;
                        case TypeCode.SByte:
                            if (dataStringPosition + 2 <= Data.Length)
                            {
                                // Read as a base-16 signed byte from 2 characters.
                                pvObjects[i] = Convert.ToSByte(Data.Substring(dataStringPosition, 2), 16);
                                dataStringPosition = dataStringPosition + 2;
                            }
                            break;
                        case TypeCode.Boolean:
                            if (dataStringPosition + 2 <= Data.Length)
                            {
                                pvObjects[i] = PWHexEncoding.HexStringToBoolean(Data.Substring(dataStringPosition, 2));
                                dataStringPosition = dataStringPosition + 2;
                            }
                            break;
                        case TypeCode.DateTime:
                            if (dataStringPosition + 8 <= Data.Length)
                            {
                                //We assume all datetimes are at timestamps.
                                pvObjects[i] = PWHexEncoding.HexStringToTimestampDateTime(Data.Substring(dataStringPosition, 8));
                                dataStringPosition = dataStringPosition + 8;
                            }
                            break;
                        default :
                            if (pvObjects[i] is PWStringData)
                            {
                                // The string object is filled in place, so the slot keeps the same
                                // reference.
                                PWStringData templateString = (PWStringData)pvObjects[i];
                                // The template's Length gives how many characters to read.
                                if (dataStringPosition + templateString.Length <= Data.Length)
                                {
                                    string tempString = Data.Substring(dataStringPosition, templateString.Length);
                                    templateString.SetData(tempString);
                                    dataStringPosition = dataStringPosition + templateString.Length;
                                }
                            }
                            else if (pvObjects[i] is BCD)
                            {
                                if (dataStringPosition + 2 <= Data.Length)
                                {
                                    //BSD is actually a UInt8 in hex format
                                    pvObjects[i] = PWHexEncoding.BCDStringToUInt16(Data.Substring(dataStringPosition, 2));
                                    dataStringPosition = dataStringPosition + 2;
                                }
                            }
                            else
                            {
                                // Any other type stops the parse with an exception; elements
                                // already parsed stay changed in the array.
                                throw new ArgumentException("Unknown type for (ParseData)");
                            }
                            
                            break;
                    }
                    
            }
            // The same array is returned, filled in place.
            return pvObjects;
        }
    }
}
