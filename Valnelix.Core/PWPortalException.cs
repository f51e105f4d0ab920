using Valnelix.Util;

namespace Valnelix.Core
{
    /// <summary>
    /// A portal or licence error. ErrorCode is the portal's code (2 no licence, 5 no internet
    /// connection, ...); the message is a translation key such as "{No internet connection.}".
    /// </summary>
    public class PWPortalException : PWException
    {
        public int ErrorCode { get; private set; }

        public PWPortalException(int errorcode, string message)
            : base(message)
        {
            ErrorCode = errorcode;
        }
    }
}
