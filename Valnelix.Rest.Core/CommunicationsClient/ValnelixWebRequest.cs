/*
 * Describes one queued web request: target URL, expected result Type, body bytes, caller state and
 * creation time. Assigning a non-null Data switches Method to Post unless a method was already
 * assigned, so set Method first to send a body with another verb.
 */
using System;
using System.Text;

namespace Valnelix.Rest.Core.CommunicationsClient
{
    public class ValnelixWebRequest
    {
        public ValnelixWebRequest()
        {
            CreatedDate = DateTime.Now;
        }
        public DateTime CreatedDate { get; internal set; }
        public Nullable<DateTime> HandledDate { get; set; }
        public Type Type { get; set; }
        private RequestMethod _Method;
        public RequestMethod Method
        {
            get { return _Method; }
            set
            {
                // Any assignment marks the method as chosen, including the automatic Post from
                // Data, so later Data changes never alter it.
                _Method = value;
                MethodSpecified = true;
            }
        }
        public String Url { get; set; }
        private Byte[] _Data;
        public Byte[] Data
        {
            get { return _Data; }
            set
            {
                _Data = value;
                if (value != null && !MethodSpecified)
                {
                    Method = RequestMethod.Post;
                }
            }
        }
        /// <summary>
        /// A UTF-8 view of Data; setting it goes through Data, so the Post default applies here
        /// too.
        /// </summary>
        public String Text
        {
            get
            {
                if (Data == null)
                {
                    return null;
                }
                return System.Text.Encoding.UTF8.GetString(Data);
            }
            set
            {
                Data = value != null ? System.Text.Encoding.UTF8.GetBytes(value) : null;
            }
        }
        public Object UserState { get; set; }
        public Boolean MethodSpecified { get; internal set; }
    }
}
