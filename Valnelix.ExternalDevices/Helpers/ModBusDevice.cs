using System;

namespace Valnelix.ExternalDevices.Helpers
{
    /// <summary>
    /// Describes a ModBus device connected to an ethernet device
    /// </summary>
    public class ModBusDevice
    {
        /// <summary>
        /// Gets or sets the GUID.
        /// </summary>
        /// <value>The GUID.</value>
        public string Guid { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; set; }


        /// <summary>
        /// Gets or sets the model.
        /// </summary>
        /// <value>The model.</value>
        public string Model { get; set; }

        /// <summary>
        /// Gets or sets the model GUID.
        /// </summary>
        /// <value>The model GUID.</value>
        public string ModelGuid { get; set; }

        /// <summary>
        /// Gets or sets the modBus address.
        /// </summary>
        /// <value>The modBus address.</value>
        public byte ModBusAddress { get; set; }

        /// <summary>
        /// Gets or sets the remarks.
        /// </summary>
        /// <value>The remarks.</value>
        public string Remarks { get; set; }

        /// <summary>
        /// Gets or sets the meter type.
        /// </summary>
        /// <value>The meter type.</value>
        public string MeterType { get; set; }

        /// <summary>
        /// Gets or sets the parent.
        /// </summary>
        /// <value>The parent.</value>
        public EthernetDevice Parent { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ModBusDevice"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        public ModBusDevice(string name)
        {
            // Model defaults to an empty string and MeterType to "submeter", so neither is null on
            // a new device.
            this.Name = name;
            this.Model = "";
            this.MeterType = "submeter";
        }
    }
}
