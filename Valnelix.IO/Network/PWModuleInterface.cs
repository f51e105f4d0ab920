/*
 * Represents one device on a network, reached through the PWNetworkInterface that queues its
 * commands, and keeps what is known about it: MAC id, module type, info, supported features,
 * command version and firmware image state. CreateModuleInstance picks the concrete class from the
 * MAC id. Setting ModuleType, directly or through ModuleInfo, rebuilds the type-specific
 * Specialized helper. The Send methods enqueue commands and usually chain a private handler in
 * front of the caller's handler, so this object's state is updated before the caller is notified.
 * SaveData and LoadModuleData turn that state into a PWModuleData property bag and back.
 */
namespace Valnelix.IO.Network {
    using System;
    using System.IO;
    using Valnelix.IO.DataTypes;
    using Valnelix.IO.Protocols.Interfaces;
    using Valnelix.IO.Data;
    using Valnelix.IO.Results;
    using Valnelix.IO.Commands;
    using Valnelix.IO.Commands.Interfaces.Sendable;

    public class PWModuleInterface : IDisposable {
        #region Private Fields
        /// <summary>
        /// IsThirdParty compares the top three bytes of a MAC id against this value; its low five
        /// bytes are zero, so only that prefix takes part.
        /// </summary>
        private const ulong LGR_MANIFACTURER_ID = 0x0004740000000000;

        private PWModuleType _ModuleType = PWModuleType.Unknown;
        private PWNetworkInterface _networkInterface;
        private DateTime? _ResidingImageTimestamp = null;

        private PWSimpleVersion _commandVersion = new PWSimpleVersion(1, 0);

        private PWModuleInfoResult _ModuleInfo;
        #endregion Private Fields

        #region Static
        /// <summary>
        /// The mask keeps only bits 63 to 40. For example 0x000474000000ABCD masks to
        /// 0x0004740000000000, which equals the constant, so the result is true; any other upper
        /// three bytes give false.
        /// </summary>
        public static bool IsThirdParty(ulong pvMacId) {
            return ((pvMacId & 0xFFFFFF0000000000) == LGR_MANIFACTURER_ID);
        }

        /// <summary>
        /// Factory for rebuilding a module from stored data: the MAC id picks
        /// ThirdPartyModuleInterface or the base class, and the chosen constructor then loads the
        /// rest of pvData.
        /// </summary>
        public static PWModuleInterface CreateModuleInstance(PWNetworkInterface sender, PWModuleData pvData) {
            PWModuleInterface lvModuleInterface;
            if (IsThirdParty(pvData.MacId)) {
                lvModuleInterface = new ThirdPartyModuleInterface(sender, pvData);
            } else {
                lvModuleInterface = new PWModuleInterface(sender, pvData);
            }

            return lvModuleInterface;
        }
        
        /// <summary>
        /// Factory for a module known only by its MAC id, such as a newly found one. The instance
        /// starts with ModuleType Unknown, no Specialized helper and command version 1.0 until its
        /// info is read.
        /// </summary>
        public static PWModuleInterface CreateModuleInstance(PWNetworkInterface sender, ulong pvMacId) {
            PWModuleInterface lvModuleInterface;
            if (IsThirdParty(pvMacId)) {
                lvModuleInterface = new ThirdPartyModuleInterface(sender, pvMacId);
            } else {
                lvModuleInterface = new PWModuleInterface(sender, pvMacId);
            }

            return lvModuleInterface;
        }

        #endregion Static

        #region Public Properties

        /// <summary>
        /// Settings are held per module type by the network interface, so a module whose type
        /// changes will return a different settings object; null when no network interface can be
        /// found.
        /// </summary>
        public PWModuleSettings Settings {
            get {
                if (NetworkInterface != null) {
                    return NetworkInterface.Settings(ModuleType);
                } else {
                    return null;
                }
            }
        }

        /// <summary>
        /// The internal setter accepts null, which marks the info as unknown and makes
        /// SendResetRequest refuse to run. A result without a Version is treated as invalid and
        /// also stored as null. A valid result pushes its module type and command version into this
        /// object, and the type change may replace Specialized.
        /// </summary>
        public virtual PWModuleInfoResult ModuleInfo {
            get {
                return _ModuleInfo;
            }
            internal set {
                _ModuleInfo = value;
                if (_ModuleInfo == null) {
                    return;
                }
                if (_ModuleInfo.Version == null) {
                    _ModuleInfo = null; //Set module info to null since the result is invalid
                    return;
                }
                ModuleType = _ModuleInfo.ModuleType;
                CommandGroupVersion = _ModuleInfo.Version.CommandVersion;
            }
        }

        public ulong MacId { get; protected set; }

        public virtual PWAbstractSpecialized Specialized { get; private set; }

        /// <summary>
        /// Stays at 1.0 until a valid ModuleInfo supplies the module's own command version.
        /// </summary>
        public virtual PWSimpleVersion CommandGroupVersion {
            get {
                return _commandVersion;
            }
            internal set {
                _commandVersion = value;
            }
        }

        public virtual Boolean EswActivated { get; internal set; }

        public virtual PWFeatureSet SupportedFeatures { get; private set; }

        /// <summary>
        /// Assigning the current value returns early, so the existing Specialized helper is kept
        /// and not rebuilt. Any other value discards the old helper and creates the one that
        /// matches the new type. SerialUnknown, Unknown and any unlisted type leave Specialized
        /// null, so callers must check it before use.
        /// </summary>
        public virtual PWModuleType ModuleType {
            get {
                return _ModuleType;
            }
            internal set {
                if (_ModuleType == value) {
                    return;
                }
                _ModuleType = value;
                switch (_ModuleType) {
                    case PWModuleType.MC:
                        Specialized = new PWStickInterface(this);
                        break;
                    case PWModuleType.NR:
                        Specialized = new PWNRInterface(this);
                        break;
                    case PWModuleType.NC:
                        Specialized = new PWNCInterface(this);
                        break;
                    case PWModuleType.NRSwitch:
                        Specialized = new PWPoweredSwitchInterface(this);
                        break;
                    case PWModuleType.SEDSwitch:
                        Specialized = new PWSleepySwitchInterface(this);
                        break;
                    case PWModuleType.SEDSense:
                        Specialized = new PWSenseInterface(this);
                        break;
                    case PWModuleType.SEDScan:
                        Specialized = new PWScanInterface(this);
                        break;
                    // Both Celsius types share one helper class; the boolean passed tells it
                    // whether the device is the sleepy (SED) variant.
                    case PWModuleType.CelsiusNR:
                        Specialized = new PWCelsiusInterface(this, false);
                        break;
                    case PWModuleType.CelsiusSED:
                        Specialized = new PWCelsiusInterface(this, true);
                        break;
                    case PWModuleType.StealthZE:
                        Specialized = new PWStealthZEInterface(this);
                        break;
                    case PWModuleType.MSPBootload:
                        Specialized = new PWMSPBootloadInterface(this);
                        break;
                    case PWModuleType.Star:
                        Specialized = new PWStarInterface(this);
                        break;
                    case PWModuleType.SEDUnknown:
                        Specialized = new PWSleepyEndDeviceInterface(this);
                        break;
                    case PWModuleType.SerialUnknown:
                        Specialized = null;
                        break;
                    default:
                        Specialized = null;
                        break;
                }
            }
        }

        /// <summary>
        /// When no network interface was given, the getter falls back to this object itself if it
        /// is a PWNetworkInterface. A network interface therefore acts as its own network, and
        /// SaveModuleData then stores its own MAC id as the network MAC id.
        /// </summary>
        public PWNetworkInterface NetworkInterface {
            get {
                if (_networkInterface == null) {
                    _networkInterface = this as PWNetworkInterface;
                }
                return _networkInterface;
            }
            // Moving a module means removing it from the old network's list by MAC id, adding it
            // to the new network, then storing the new reference. Assigning the same network does
            // nothing. An object that is its own network interface is never moved.
            set {
                if (NetworkInterface != value && NetworkInterface != this) {
                    NetworkInterface.RemoveModuleFromList(MacId);
                    value.AddModule(this);
                    _networkInterface = value;
                }
            }
        }

        /// <summary>
        /// Null means no validated firmware image is known. SendEswImageActivateRequest refuses to
        /// run in that state.
        /// </summary>
        public virtual DateTime? ResidingImageTimestamp {
            get {
                return _ResidingImageTimestamp;
            }
            internal set {
                _ResidingImageTimestamp = value;
            }
        }

        #endregion Public Properties

        #region Constructors

        /// <summary>
        /// Leaves _networkInterface null and MacId 0, so NetworkInterface resolves only if the
        /// derived object is itself a PWNetworkInterface.
        /// </summary>
        protected PWModuleInterface() {
            
        }

        internal PWModuleInterface(PWNetworkInterface sender, ulong pvMacId) {
            _networkInterface = sender;
            MacId = pvMacId;
        }

        /// <summary>
        /// The network reference must be set before LoadModuleData, because loading logs its
        /// failures through NetworkInterface.
        /// </summary>
        internal PWModuleInterface(PWNetworkInterface sender, PWModuleData pvData) {
            _networkInterface = sender;
            LoadModuleData(pvData);
        }
        #endregion Constructors

        #region Helpers
        /// <summary>
        /// Writes the module's state into the property bag under fixed keys that LoadModuleData
        /// reads back. NodeType is stored as the enum value. A missing ModuleInfo timestamp is
        /// stored as DateTime.MinValue, which loading turns back into null. Info keys are written
        /// only when ModuleInfo is known, and the Specialized helper then adds its own
        /// type-specific data.
        /// </summary>
        protected void SaveModuleData(PWModuleData pvData) {
            pvData.MacId = MacId;
            pvData.NetworkMacId = NetworkInterface.MacId;
            pvData.Properties["NodeType"] = ModuleType;
            pvData.CommandGroupVersion = CommandGroupVersion;
            pvData.SupportedFeatures = SupportedFeatures;

            if (ModuleInfo != null) {
                pvData.Properties["YearMonthMinute"] = ModuleInfo.YearMonthMinute;
                pvData.Properties["Hz"] = ModuleInfo.Hz;
                pvData.Properties["Moment"] = ModuleInfo.Moment;
                pvData.Properties["PN"] = ModuleInfo.PN;
                if (ModuleInfo.Timestamp != null) {
                    pvData.Properties["Timestamp"] = ModuleInfo.Timestamp.Value;
                } else {
                    pvData.Properties["Timestamp"] = DateTime.MinValue;
                }
            }

            if (Specialized != null) {
                Specialized.SaveData(pvData);
            }
        }

        /// <summary>
        /// MacId is set outside the try, so it is always restored. Any later failure is caught and
        /// logged, including the ArgumentExceptions thrown below, so the caller never sees an
        /// exception and fields after the failing step keep their previous values. ModuleType must
        /// be set before Specialized.LoadData, because setting the type is what creates that
        /// helper.
        /// </summary>
        protected void LoadModuleData(PWModuleData pvData) {
            MacId = pvData.MacId;

            try {
                SupportedFeatures = pvData.SupportedFeatures;

                // NodeType may be stored either as the enum value or as its name; names are parsed
                // case-insensitively, and a name that does not match throws into the catch below.
                if (pvData.Properties.ContainsKey("NodeType") && pvData.Properties["NodeType"] is PWModuleType) {
                    ModuleType = (PWModuleType)pvData.Properties["NodeType"];
                } else if (pvData.Properties.ContainsKey("NodeType") && pvData.Properties["NodeType"] is string) {
                    ModuleType = (PWModuleType)Enum.Parse(typeof(PWModuleType), pvData.Properties["NodeType"].ToString(), true);
                }


                // Module info is rebuilt only when all five keys are present; if any key is
                // missing, ModuleInfo is left unchanged.
                if (pvData.Properties.ContainsKey("YearMonthMinute") &&
                    pvData.Properties.ContainsKey("Hz") &&
                    pvData.Properties.ContainsKey("Moment") &&
                    pvData.Properties.ContainsKey("PN") &&
                    pvData.Properties.ContainsKey("Timestamp")) {

                    PWClockInfo lvYearMonthMinute;
                    if (pvData.Properties["YearMonthMinute"] is PWClockInfo) {
                        lvYearMonthMinute = (PWClockInfo)pvData.Properties["YearMonthMinute"];
                    } else {
                        NetworkInterface.LogMessage("YearMonthMinute is not a PWClockInfo", PWMessageType.HostDataException);
                        throw new ArgumentException("YearMonthMinute is not a PWClockInfo");
                    }
                    PWBasicModuleHz lvHz;
                    if (pvData.Properties["Hz"] is PWBasicModuleHz) {
                        lvHz = (PWBasicModuleHz)pvData.Properties["Hz"];
                    } else {
                        NetworkInterface.LogMessage("Hz is not a PWBasicModuleHz", PWMessageType.HostDataException);
                        throw new ArgumentException("Hz is not a PWBasicModuleHz");
                    }
                    DateTime lvMoment;
                    if (pvData.Properties["Moment"] is DateTime) {
                        lvMoment = (DateTime)pvData.Properties["Moment"];
                    } else {
                        NetworkInterface.LogMessage("Moment is not a DateTime", PWMessageType.HostDataException);
                        throw new ArgumentException("Moment is not a DateTime");
                    }
                    string lvPN;
                    if (pvData.Properties["PN"] is string) {
                        lvPN = (string)pvData.Properties["PN"];
                        lvPN = lvPN.Replace("-", ""); // Strip of the '-' character so the PN is a proper decimal integer format
                    } else {
                        NetworkInterface.LogMessage("PN is not a string", PWMessageType.HostDataException);
                        throw new ArgumentException("PN is not a string");
                    }
                    DateTime? lvTimestamp;
                    // Unlike the other keys, a Timestamp of the wrong type is not an error; it
                    // simply leaves the timestamp unknown.
                    if (pvData.Properties["Timestamp"] is DateTime) {
                        lvTimestamp = (DateTime)pvData.Properties["Timestamp"];
                        if (lvTimestamp == DateTime.MinValue) {
                            lvTimestamp = null;
                        }
                    } else {
                        lvTimestamp = null;
                    }

                    // Goes through the ModuleInfo setter, so the type and command version are
                    // taken from this result only if it carries a Version; otherwise ModuleInfo
                    // ends up null.
                    ModuleInfo = new PWModuleInfoResult(this, lvYearMonthMinute, 0 /*No version here, but since we don't know the ModuleInfo of the proper version*/, false, lvHz, lvPN, lvTimestamp, ModuleType);

                }

                if (Specialized != null) {
                    Specialized.LoadData(pvData);
                }
            } catch (Exception ex) {
                NetworkInterface.LogMessage("Following exception occured while loading modules: " + ex.Message, PWMessageType.HostDataException);
            }
        }

        #endregion Helpers

        #region Basic commands
        /// <summary>
        /// The ping is queued with only the caller's handler; it changes no state here. The
        /// returned handle identifies the queued command.
        /// </summary>
        public virtual UInt64 SendPingRequest(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority) {
            NetworkInterface.ThrowCommandCheck(true, false);
            ISendableCommand command = PWCommandFactory.Instance.CreateSendableCommand<IPingRequest>(this);
            command.RequestProtocol.SetDefaultParameters(tag, resultHandler, priority);
            command.RequestProtocol.Enqueue(NetworkInterface);
            return command.CommandHandle;
        }

        public virtual UInt64 SendGetFeatureSetRequest(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority) {
            NetworkInterface.ThrowCommandCheck(true, false);
            // Delegate.Combine places AfterGetFeatureSetRequest first, so SupportedFeatures is
            // already updated when the caller's handler runs. A null caller handler leaves just
            // the internal one.
            resultHandler = (PWCommandResultHandler)Delegate.Combine(new PWCommandResultHandler(AfterGetFeatureSetRequest), resultHandler);

            ISendableCommand command = PWCommandFactory.Instance.CreateSendableCommand<IGetFeatureSetRequest>(this);
            command.RequestProtocol.SetDefaultParameters(tag, resultHandler, priority);
            command.RequestProtocol.Enqueue(NetworkInterface);

            return command.CommandHandle;
        }

        private void AfterGetFeatureSetRequest(object sender, UInt64 commandHandle, PWCommandResultEventArgs e) {
            if (e.CommandState == PWCommandState.Success) {
                PWGetFeatureSetResult lvGetFeatureSetResult = e.CommandResult as PWGetFeatureSetResult;
                // On success, a result of an unexpected type clears the feature set to 0 instead
                // of keeping the old value; a failed command leaves the features unchanged.
                SupportedFeatures = (PWFeatureSet)(lvGetFeatureSetResult != null ? (ulong)lvGetFeatureSetResult.SupportedFeatureSet : (ulong)0);
            }
        }
        #endregion

        #region Module commands
        public virtual UInt64 SendModuleInfoRequest(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority) {
            NetworkInterface.ThrowCommandCheck(true, false);
            // The internal handler runs first, so ModuleInfo, and through it ModuleType and
            // CommandGroupVersion, is updated before the caller is notified.
            resultHandler = (PWCommandResultHandler)Delegate.Combine(new PWCommandResultHandler(AfterModuleInfoRequest), resultHandler);

            ISendableCommand command = PWCommandFactory.Instance.CreateSendableCommand<IModuleInfoRequest>(this);
            command.RequestProtocol.SetDefaultParameters(tag, resultHandler, priority);
            command.RequestProtocol.Enqueue(NetworkInterface);

            return command.CommandHandle;
        }

        private void AfterModuleInfoRequest(object Sender, UInt64 CommandHandle, PWCommandResultEventArgs e) {
            if (e.CommandState == PWCommandState.Success && e.CommandResult is PWModuleInfoResult) {
                PWModuleInfoResult lvInfoResult = (PWModuleInfoResult)e.CommandResult;
                ModuleInfo = lvInfoResult;
            }
        }
        #endregion Module commands

        #region ESW Commands
        /// <summary>
        /// Activation requires a prior successful SendEswImageValidationRequest, because only that
        /// fills ResidingImageTimestamp. A delay of 0 is rejected before anything is queued.
        /// </summary>
        public virtual UInt64 SendEswImageActivateRequest(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority, byte delay) {
            NetworkInterface.ThrowCommandCheck(true, false);
            if (delay < 1 || delay > 255) {
                NetworkInterface.LogMessage("The delay value must be between 1-255", PWMessageType.IOException);
                throw new ArgumentOutOfRangeException("delay", "The Delay value must be between 1-255");
            }

            if (ResidingImageTimestamp == null) {
                NetworkInterface.LogMessage("This module has no residing timestamp, validate first before activating", PWMessageType.IOWarning);
                throw new ArgumentException("No residing timestamp. Validate first before activating");
            }

            resultHandler = (PWCommandResultHandler)Delegate.Combine(new PWCommandResultHandler(AfterEswImageActivateRequest), resultHandler);

            ISendableCommand command = PWCommandFactory.Instance.CreateSendableCommand<IESWActivateRequest>(this);
            command.RequestProtocol.SetDefaultParameters(tag, resultHandler, priority);
            command.SetExtraParameters(delay);
            command.RequestProtocol.Enqueue(NetworkInterface);

            return command.CommandHandle;
        }

        /// <summary>
        /// On success, ModuleInfo is set to null. SendResetRequest then refuses to run until a new
        /// SendModuleInfoRequest succeeds.
        /// </summary>
        protected virtual void AfterEswImageActivateRequest(Object sender, UInt64 commandHandle, PWCommandResultEventArgs e) {
            if (e.CommandState == PWCommandState.Success) {
                EswActivated = true;
                ModuleInfo = null; //Invalidate the moduleinfo, because the ModuleInfo will change after an activate, we don't know how nor what has changed.
            }
        }

        public virtual UInt64 SendEswImageValidationRequest(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority) {
            NetworkInterface.ThrowCommandCheck(true, false);
            // The timestamp is cleared before queuing, so a failed or unanswered validation leaves
            // it null and activation stays blocked.
            ResidingImageTimestamp = null;
            resultHandler = (PWCommandResultHandler)Delegate.Combine(new PWCommandResultHandler(AfterEswImageValidationRequest), resultHandler);

            ISendableCommand command = PWCommandFactory.Instance.CreateSendableCommand<IESWValidateRequest>(this);
            command.RequestProtocol.SetDefaultParameters(tag, resultHandler, priority);
            command.RequestProtocol.Enqueue(NetworkInterface);

            return command.CommandHandle;
        }

        private void AfterEswImageValidationRequest(object Sender, UInt64 CommandHandle, PWCommandResultEventArgs e) {
            if (e.CommandState == PWCommandState.Success && e.CommandResult is PWEswImageValidationResult) {
                PWEswImageValidationResult lvResult = (PWEswImageValidationResult)e.CommandResult;
                // Writes the backing field directly, so an override of the ResidingImageTimestamp
                // setter is not called here.
                _ResidingImageTimestamp = lvResult.Timestamp;
            }
        }

        /// <summary>
        /// Needs a known ModuleInfo, so after a successful image activation the info must be read
        /// again before a reset can be sent. A delay of 0 is rejected like in activation.
        /// </summary>
        public virtual UInt64 SendResetRequest(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority, byte delay) {
            NetworkInterface.ThrowCommandCheck(true, false);
            if (delay < 1 || delay > 255) {
                NetworkInterface.LogMessage("The delay value must be between 1-255", PWMessageType.IOException);
                throw new ArgumentOutOfRangeException("delay", "The Delay value must be between 1-255");
            }

            if (this.ModuleInfo == null) {
                NetworkInterface.LogMessage("ModuleInfo must be known", PWMessageType.IOException);
                throw new InvalidOperationException("Module info unkown");
            }

            ISendableCommand command = PWCommandFactory.Instance.CreateSendableCommand<IResetRequest>(this);
            command.RequestProtocol.SetDefaultParameters(tag, resultHandler, priority);
            command.SetExtraParameters(delay);
            command.RequestProtocol.Enqueue(NetworkInterface);

            return command.CommandHandle;
        }

        /// <summary>
        /// Sends the network's own validated image to this module. That requires the network
        /// interface to have a residing timestamp, and it cannot target an object that is itself
        /// the network interface.
        /// </summary>
        public virtual UInt64 SendEswImageSendRequest(Object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority) {
            NetworkInterface.ThrowCommandCheck(true, false);

            if (this is PWNetworkInterface) {
                NetworkInterface.LogMessage("Can't send a Esw image to the Master Controller", PWMessageType.IOException);
                throw new IOException("Can't send a Esw image to the Master Controller");
            }

            if (NetworkInterface.ResidingImageTimestamp == null) {
                NetworkInterface.LogMessage("This MC has no residing timestamp, validate first before sending to module", PWMessageType.IOWarning);
                throw new ArgumentException("No residing timestamp on MC. Validate first before sending to module");
            }
            // Clearing this module's timestamp forces a new validation after the transfer before
            // SendEswImageActivateRequest will accept the module.
            _ResidingImageTimestamp = null; // Invalidate our own timestamp

            ISendableCommand command = PWCommandFactory.Instance.CreateSendableCommand<IESWSendRequest>(this);
            command.RequestProtocol.SetDefaultParameters(tag, resultHandler, priority);
            // The module itself is passed as the extra parameter, unlike the reset and activate
            // commands, which pass their delay byte.
            command.SetExtraParameters(this);
            command.RequestProtocol.Enqueue(NetworkInterface);

            return command.CommandHandle;
        }
        #endregion Esw Commands


        #region PWCommonData Interface
        /// <summary>
        /// Each call builds a fresh PWModuleData from the current state and hands it to the shared
        /// storage. Without storage configured, it throws before anything is built.
        /// </summary>
        internal virtual void SaveData() {
            if (PWNetworks.Instance.Storage == null) {
                NetworkInterface.LogMessage("Storage is null", PWMessageType.HostDataException);
                throw new ArgumentException("Storage is null");
            }

            PWModuleData lvModuleData = new PWModuleData();
            SaveModuleData(lvModuleData);
            PWNetworks.Instance.Storage.SaveModule(lvModuleData);
        }
        #endregion

        #region IDisposable
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only drops references to the network, the helper and the info; nothing is sent or
        /// removed from the network's module list. Calling it again does no harm, and a call with
        /// disposing false does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            if (disposing) {
                _networkInterface = null;
                Specialized = null;
                _ModuleInfo = null;
            }
        }
        #endregion IDisposable
    }
}
