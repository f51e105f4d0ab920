/*
 * Defines exceptions for a module whose info is not known and for a failed CRC check, and each has
 * a protected constructor for serialization.
 */
using System;
using System.Runtime.Serialization;

namespace Valnelix.IO.Exceptions
{
    [Serializable()]
    public class PWInfoMissingException : Exception
    {
        public PWInfoMissingException():base("Moduleinfo not known")
        {

        }
        /// <summary>
        /// Both message overloads put the fixed "Moduleinfo not known: " text before the caller's
        /// message.
        /// </summary>
        public PWInfoMissingException(string pvMessage): base("Moduleinfo not known: " + pvMessage)
        {

        }
        public PWInfoMissingException(string pvMessage, Exception pvInnerException) : base("Moduleinfo not known: " + pvMessage, pvInnerException)
        {

        }
        protected PWInfoMissingException(SerializationInfo pvInfo, StreamingContext pvContext) : base(pvInfo, pvContext)
        {

        }
        
    }

    [Serializable()]
    public class CRCCheckException : System.Exception
    {
        /// <summary>
        /// The constructors are internal, so only this assembly can create the exception, and only
        /// this overload adds the "CRC check failed: " prefix.
        /// </summary>
        internal CRCCheckException(string pvData)
            :
            base("CRC check failed: "
                + pvData)
        {
         
        }
        internal CRCCheckException()
            :
            base()
        {
            
        }
        /// <summary>
        /// The text is used as given here, without the CRC prefix.
        /// </summary>
        internal CRCCheckException(string pvData, Exception InnerException)
            :
            base(pvData, InnerException)
        {

        }
        protected CRCCheckException(SerializationInfo pvSerializationInfo, StreamingContext pvStreamingContext) : base(pvSerializationInfo, pvStreamingContext)
        {
        }
    }
   
}
