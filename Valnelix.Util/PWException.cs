/*
 * PWException is an exception type that writes its message to System.Diagnostics.Trace as soon as
 * it is constructed. The static Trace overloads use the same output without throwing anything.
 * With a name or Type, the message is prefixed in square brackets, as "[Name] message".
 */
using System;
using System.Diagnostics;

namespace Valnelix.Util
{
    public class PWException : Exception
    {
        public static void Trace(string message)
        {
            if (Tracing)
                System.Diagnostics.Trace.WriteLine(message);
        }

        public static void Trace(string name, string message) 
        {
            if (Tracing)
                System.Diagnostics.Trace.WriteLine("[" + name + "] " + message);
        }

        /// <summary>
        /// Static and shared across the whole process. Setting it to false silences every Trace
        /// overload and, with them, the tracing done by all four constructors.
        /// </summary>
        public static bool Tracing = true;

        public static void Trace(Type clss, string message)
        {
            if (Tracing)
                System.Diagnostics.Trace.WriteLine("[" + clss.ToString() + "] " + message);
        }

        public PWException(string message)
            : base(message)
        {
            PWException.Trace(message);
        }
	
        public PWException(string message, Exception e)
            : base(message, e)
        {
            // The inner exception's message is appended after a bare colon, so "Read failed" with
            // inner "Timeout" traces "Read failed:Timeout". A null e throws NullReferenceException
            // here.
            PWException.Trace(message + ":" + e.Message);
        }

        public PWException(Type clss, string message)
            : base (message)
        {
            PWException.Trace(clss, message);
        }

        public PWException(Type clss, string message, Exception e)
            : base(message, e)
        {
            PWException.Trace(clss, message + ":" + e.Message);
        }
    }
}
