#region Usings

using System;
using System.Collections.Generic;

#endregion
namespace Valnelix.Rest.Core.DataModel.DirectObjects.Telegrams
{
    /// <summary>
    /// Represents a meter.
    /// </summary>
    public class Meter
    {
        #region Properties

        /// <summary>
        /// Gets or sets the manufacturer.
        /// </summary>
        /// <value>
        /// The manufacturer.
        /// </value>
        public String Manufacturer { get; set; }

        /// <summary>
        /// Gets or sets the model.
        /// </summary>
        /// <value>
        /// The model.
        /// </value>
        public String Model { get; set; }

        /// <summary>
        /// Gets or sets the serialnumber.
        /// </summary>
        /// <value>
        /// The serialnumber.
        /// </value>
        public String Serialnumber { get; set; }

        /// <summary>
        /// Gets or sets the baudrate.
        /// </summary>
        /// <value>
        /// The baudrate.
        /// </value>
        public Int32 Baudrate { get; set; }

        /// <summary>
        /// Gets or sets the lines.
        /// </summary>
        /// <value>
        /// The lines.
        /// </value>
        public List<Line> Lines { get; set; }
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of Meter.
        /// </summary>
        public Meter()
        {
            // Lines starts as an empty list so callers can add to it without a null check.
            Lines = new List<Line>();
        }
        #endregion
    }
}
