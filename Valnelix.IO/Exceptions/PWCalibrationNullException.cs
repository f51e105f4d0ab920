/*
 * Exception for a missing calibration, whose constructors taking a message put "Calibration is
 * Null: " in front of it.
 */
using System;
using System.Runtime.Serialization;

namespace Valnelix.IO.Exceptions
{
    [Serializable]
    public class PWCalibrationNullException : Exception
    {
        public PWCalibrationNullException()
            : base("Calibration is Null")
        {
        }

        /// <summary>
        /// A null pvMessage still gives the prefix, because C# string concatenation treats null as
        /// empty.
        /// </summary>
        public PWCalibrationNullException(string pvMessage)
            : base("Calibration is Null: " + pvMessage)
        {
        }

        public PWCalibrationNullException(string pvMessage, Exception pvInnerException)
            : base("Calibration is Null: " + pvMessage, pvInnerException)
        {
        }

        /// <summary>
        /// Serialization formatters call this constructor to rebuild the exception.
        /// </summary>
        protected PWCalibrationNullException(SerializationInfo pvInfo, StreamingContext pvContext)
            : base(pvInfo, pvContext)
        {
        }
    }
}
