/*
 * Public facade over TraceForm. Copy requests from trace windows go to whatever handler the host
 * attaches to OnSetClipboard, and nothing happens when none is attached.
 */
using System;

namespace Valnelix.Debug
{
    public static class Tracing
    {
        public delegate void SetClipboardHandler(string data);
        public static event SetClipboardHandler OnSetClipboard;

        internal static void SetClipboard(string data)
        {
            // Exceptions thrown by the handler are swallowed.
            try
            {
                if (OnSetClipboard != null)
                    OnSetClipboard(data);
            }
            catch (Exception ex)
            {

            }
        }

        public static void AddTrace(object tag)
        {
            TraceForm.AddTrace(tag);
        }

        public static void Trace(object tag, string hdr, string msg)
        {
            TraceForm.Trace(tag, hdr, msg);
        }

        public static void Trace(object tag, string hdr, string msg, params object[] pars)
        {
            // Formatting happens before TraceForm's catch, so a malformed format string throws to
            // the caller.
            TraceForm.Trace(tag, hdr, string.Format(msg, pars));
        }
    }
}
