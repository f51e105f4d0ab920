using System;

namespace Valnelix.Rest.Core.CommunicationsClient
{
    /// <summary>
    /// Describes one received response: the request's method, type, url and user state, with the
    /// body that came back. Type tells the consumer what to deserialize Data into.
    /// </summary>
    public class ValnelixWebResponse
    {
        public Nullable<DateTime> HandledDate { get; set; }
        public Type Type { get; set; }
        public RequestMethod Method { get; set; }
        public String Url { get; set; }
        public Byte[] Data { get; set; }
        public Object UserState { get; set; }
    }
}
