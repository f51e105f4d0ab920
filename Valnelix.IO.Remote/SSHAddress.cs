/*
 * Parses an address text into SSH login parts with one shared regular expression and stores them
 * in public fields that callers read directly. ToString renders the parts back as text. The
 * parsing constructor fills in defaults for port and device, while the three-argument constructor
 * fixes port 22 and leaves device unset.
 */
using System;
using System.Text.RegularExpressions;

namespace Valnelix.IO.Remote
{
    public class SSHAddress
    {
        private static Regex _reSsh = new Regex(@"ssh://(?<user>[^:@]*)((:+)(?<password>[^@]*))?@(?<host>[^:\|]*)((:+)(?<port>[^\|]*))?((\|+)(?<device>.*))?");

        public string username;
        public string password;
        public string hostname;
        public string device;
        public int port;

        public SSHAddress(string address)
        {
            try
            {
                Match m = _reSsh.Match(address);
                if (m.Success)
                {
                    username = m.Result("${user}");
                    password = m.Result("${password}");
                    hostname = m.Result("${host}");
                    port = m.Result("${port}").Length > 0 ? Int32.Parse(m.Result("${port}")) : 22;
                    device = m.Result("${device}").Length > 0 ? m.Result("${device}") : "ttyUSB0";
                    if (!device.StartsWith("/dev/")) device = "/dev/" + device;
                }
            }
            catch (Exception) { 

            }
        }

        public SSHAddress(string host, string user, string passwd)
        {
            username = user;
            password = passwd;
            hostname = host;
            port = 22;
        }

        public override string ToString() {
            if (username == "smile")
                return "newssh://" + username + ":" + password + "@" + hostname + ":" + port;
            else
                return "ssh://" + username + ":" + password + "@" + hostname + ":" + port;
        }
    }
}
