/*
 * Models a third-party device on the network. It keeps the base construction from either a numeric
 * ID or a module-data description, and it reports a fixed module type. Module info reads as null,
 * and values assigned to it or to the module type are dropped. Every other overridden property and
 * each request method throws NotSupportedException, so callers should check ModuleType before
 * using the rest of the module interface.
 */
using System;
using Valnelix.IO.Data;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Results;

namespace Valnelix.IO.Network
{
    /// <summary>
    /// A PWModuleInterface whose overrides turn off the base module features, for devices that do
    /// not support them.
    /// </summary>
    public class ThirdPartyModuleInterface : PWModuleInterface
    {
        /// <summary>
        /// Initializes the <see cref="Valnelix.IO.Network.ThirdPartyModuleInterface"/> class with the supplied parameters.
        /// </summary>
        /// <param name="sender">The <see cref="Valnelix.IO.Network.PWNetworkInterface"/> where this <see cref="Valnelix.IO.Network.ThirdPartyModuleInterface"/> belongs to.</param>
        /// <param name="pvMacId">The ID of the <see cref="Valnelix.IO.Network.ThirdPartyModuleInterface"/>.</param>
        internal ThirdPartyModuleInterface(PWNetworkInterface sender, UInt64 pvMacId) : base (sender, pvMacId)
        {
           
        }

        /// <summary>
        /// Initializes the <see cref="Valnelix.IO.Network.ThirdPartyModuleInterface"/> class with the supplied parameters.
        /// </summary>
        /// <param name="sender">The <see cref="Valnelix.IO.Network.PWNetworkInterface"/> where this <see cref="Valnelix.IO.Network.ThirdPartyModuleInterface"/> belongs to.</param>
        /// <param name="pvData">The <see cref="Valnelix.IO.Data.PWModuleData"/> that describes the <see cref="Valnelix.IO.Network.ThirdPartyModuleInterface"/>.</param>
        internal ThirdPartyModuleInterface(PWNetworkInterface sender, PWModuleData pvData) : base (sender, pvData)
        {

        }

        /// <summary>
        /// Returns null instead of throwing, so code that reads module info must handle a missing
        /// value for third-party devices.
        /// </summary>
        public override PWModuleInfoResult ModuleInfo
        {
            get
            {
                return null;
            }
            // Assignments are dropped, so the getter keeps returning null whatever value is set.
            internal set
            {
                //do nothing
            }
        }
        /// <summary>
        /// Specialized access is not available, so any read throws.
        /// </summary>
        public override PWAbstractSpecialized Specialized
        {
            get
            {
                throw new NotSupportedException("This property is not supported by third party devices");
            }
        }
        public override PWSimpleVersion CommandGroupVersion
        {
            get
            {
                throw new NotSupportedException("This property is not supported by third party devices");
            }
        }
        /// <summary>
        /// Unlike the ModuleInfo and ModuleType setters, both the getter and the internal setter
        /// throw here, so even internal code cannot assign this flag without an exception.
        /// </summary>
        public override Boolean EswActivated
        {
            get
            {
                throw new NotSupportedException("This property is not supported by third party devices");
            }
            internal set
            {
                throw new NotSupportedException("This property is not supported by third party devices");
            }
        }
        public override PWFeatureSet SupportedFeatures
        {
            get
            {
                throw new NotSupportedException("This property is not supported by third party devices");
            }
        }
        /// <summary>
        /// Constant result: this subclass always identifies itself as ThirdParty.
        /// </summary>
        public override PWModuleType ModuleType
        {
            get
            {
                return PWModuleType.ThirdParty;
            }
            // Dropped assignment keeps the reported type fixed at ThirdParty, even if the internal
            // setter is called with another value.
            internal set
            {
               //do nothing
            }
        }
        /// <summary>
        /// As with EswActivated, both reading and internally assigning the timestamp throw.
        /// </summary>
        public override DateTime? ResidingImageTimestamp
        {
            get
            {
                throw new NotSupportedException("This property is not supported by third party devices");
            }
            internal set
            {
                throw new NotSupportedException("This property is not supported by third party devices");
            }
        }
        /// <summary>
        /// The throw happens before anything else, so this method never calls resultHandler and
        /// never returns a request ID.
        /// </summary>
        public override UInt64 SendModuleInfoRequest(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority)
            {
            throw new NotSupportedException("This method is not supported by third party devices");
        }
        public override UInt64 SendGetFeatureSetRequest(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority)
        {
            throw new NotSupportedException("This method is not supported by third party devices");
        } 
        /// <summary>
        /// The delay argument is accepted only to match the base signature and is never read.
        /// </summary>
        public override UInt64 SendEswImageActivateRequest(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority, Byte delay)
        {
            throw new NotSupportedException("This method is not supported by third party devices");
            }
        
        public override UInt64 SendEswImageValidationRequest(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority)
        {
            throw new NotSupportedException("This method is not supported by third party devices");
        } 
        /// <summary>
        /// Reset requests are refused in the same way as the other requests, and the delay is
        /// ignored.
        /// </summary>
        public override UInt64 SendResetRequest(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority, Byte delay)
        {
            throw new NotSupportedException("This method is not supported by third party devices");
        }
        /// <summary>
        /// Image sending is refused, like activation and validation, so none of the image requests
        /// work on this module type.
        /// </summary>
        public override UInt64 SendEswImageSendRequest(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority)
        {
            throw new NotSupportedException("This method is not supported by third party devices");
        }
    }
}
