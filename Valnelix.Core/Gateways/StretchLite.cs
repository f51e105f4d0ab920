/*
 * Keeps one cached wrapper per remote gateway of type "slp", keyed by gateway UUId, and exposes
 * the gateway record's fields and named parameters as typed properties. Get(StretchInfo) finds or
 * creates the stored gateway, copies fresh discovery data onto it, stores it and re-initialises
 * the wrapper. Get(PWGateway) returns the cached wrapper and links it to its network. Init ties
 * the wrapper to a network found by the MCMac parameter and rebuilds the cached connection string,
 * which every setter that feeds that string rebuilds again. Passwords are kept in the gateway
 * parameters as reversible XOR and Base64 text seeded with the UUId.
 */
using System;
using System.Collections.Generic;
using Valnelix.Dal;
using Valnelix.Util;
using Valnelix.IO;
using Valnelix.IO.Remote;
using Valnelix.Settings;

namespace Valnelix.Core.Gateways
{
    /// <summary>
    /// Every instance wraps exactly one PWGateway held in _gateway, and most properties read or
    /// write that record directly, so changes last only once the gateway is stored or flushed.
    /// </summary>
    public class StretchLite
    {
        public bool IsNew;
        /// <summary>
        /// Cache of live wrappers keyed by gateway UUId; writes take a lock on the dictionary, and
        /// Delete removes the entry for the gateway's UUId.
        /// </summary>
        static Dictionary<string, StretchLite> _stretchLites = new Dictionary<string, StretchLite>();

        /// <summary>
        /// Cached result of MakeConnectionString; it goes stale unless ResetConnectionString runs
        /// after Host, UserName, UserPassword or Device change.
        /// </summary>
        string _connectionString = "";

        PWGateway _gateway;
        PWNetwork _network;

        /// <summary>
        /// Returns a copy of the cached values, so callers can iterate while the cache changes.
        /// </summary>
        private static List<StretchLite> List
        {
            get
            {
                return new List<StretchLite>(_stretchLites.Values);
            }
        }

        public static string MakeConnectionString(string host, string user, string passwd, string device)
        {
            return user == "smile" ?
                string.Format("newssh://{0}:{1}@{2}:22|{3}", user, passwd, host, device) :
                string.Format("ssh://{0}:{1}@{2}:22|{3}", user, passwd, host, device);
        }

        public string UUId { get { return _gateway.UUId; } }
        public string Name
        {
            get
            {
                return _gateway.Name;
            }
            set
            {
                _gateway.Name = value;
            }
        }
        public PWGateway Gateway { get { return _gateway; } }

        /// <summary>
        /// Looks the gateway up by MCMac and then by name; a gateway Id of 0 is treated as not
        /// found.
        /// </summary>
        public static StretchLite Get(StretchInfo si)
        {            
            PWGateway gway = PWGateway.GetByMCMac(si.MCMac);
            if(gway.Id==0)
            {
                gway = PWGateway.GetByName(si.Name);
                if (gway.Id == 0)
                {
                    gway = PWGateway.GetByMCMac(si.MCMac);
                    if (gway.Id == 0)
                    {
                        // When no lookup finds a stored record, the unsaved gateway gets its
                        // first-seen time and is stored, so it has an Id before a wrapper is built
                        // for it.
                        gway.FirstSeenDate = DateTime.Now;
                        gway.Store();
                    }                    
                }
            }
            // The cached wrapper may hold a different PWGateway object than the one found, so gway
            // is switched to the wrapper's gateway and the updates below land on the tracked
            // instance.
            StretchLite sl = Get(gway);
            gway = sl.Gateway;
            // Any exception while copying the discovery fields is swallowed, so the fields set
            // before the failure are still stored below.
            try
            {
                gway.LastSeenDate = DateTime.Now;
                gway.RuntimeInfo = sl;
                gway.Name = si.Name;
                gway.Model = si.Model;
                gway.Host = si.IPAddress;
                gway.SetParameter("ncmc", si.NCMac);
                gway.SetParameter("devc", si.Device);
                sl.UserName = si.User;
                sl.WebUiUrl = si.WebUiUrl;
                gway.MacAddress = si.MacAddress;
                sl.ClientIpAddress = si.ClientIpAddress;
                if (si.Status != null)
                    gway.StatusMessage = si.Status;
            }
            catch (Exception)
            {                
            }
            // The gateway is stored before Init so that Init sees the updated record, for example
            // the MCMac it uses to find the network.
            gway.Store();
            // Init runs again so the network link and the connection string reflect the new host,
            // user and device.
            sl.Init(gway);
            return sl;
        }
        /// <summary>
        /// Builds a wrapper only when the UUId is not cached yet; the constructor already runs
        /// Init.
        /// </summary>
        public static StretchLite Get(PWGateway gway)
        {
            StretchLite sl;
            if (!_stretchLites.TryGetValue(gway.UUId, out sl))
            {
                sl = new StretchLite(gway);
                lock (_stretchLites)
                    _stretchLites[gway.UUId] = sl;
            }

            // If an earlier Init found no network for the MCMac, each call tries again, so a
            // network added later gets picked up.
            if (sl.Network == null)
            {
                sl.Init(gway);
            }

            // The network is pointed back at this gateway object, so both sides refer to the same
            // gateway.
            if (sl.Network != null)
            {
                sl.Network.SLP = gway;
            }
            return sl;
        }
        /// <summary>
        /// Private so that instances come only from Get and always land in the cache.
        /// </summary>
        private StretchLite(PWGateway gway)
        {
            // The back-reference is set before Init, which can throw for a gateway that is not of
            // type "slp".
            gway.RuntimeInfo = this;
            Init(gway);
        }

        /// <summary>
        /// Removes the wrapper from the cache first; gateways whose name contains "*TMP" are
        /// hard-deleted and all others go through the normal Delete.
        /// </summary>
        public void Delete()
        {            
            if (_gateway != null)
            {
                _stretchLites.Remove(_gateway.UUId);
                if (_gateway.Name.Contains("*TMP"))
                    _gateway.HardDelete(false);
                else            
                    _gateway.Delete();
            }
        }
        public string MacAddress
        {
            get
            {
                return _gateway.MacAddress;
            }
            set
            {
                _gateway.MacAddress = value;
            }
        }
        public bool Ignore
        {
            get
            {
                return _gateway.Ignore;
            }
            set
            {
                _gateway.Ignore = value;
            }
        }
        /// <summary>
        /// Setting Host, TcpPort, Device, UserName or UserPassword rebuilds the connection string
        /// immediately.
        /// </summary>
        public string Host
        {
            get
            {
                return _gateway.Host;
            }
            set
            {
                _gateway.Host = value;
                ResetConnectionString();
            }
        }

        public int TcpPort
        {
            get
            {
                return _gateway.Port;
            }
            set
            {
                _gateway.Port = value;
                ResetConnectionString();
            }
        }
        public string Device
        {
            get
            {
                return _gateway.GetParameter("devc", "");
            }
            set
            {
                _gateway.SetParameter("devc", value);
                ResetConnectionString();
            }
        }
        /// <summary>
        /// MCMac is the address Init uses to look up the gateway's network.
        /// </summary>
        public string MCMac
        {
            get
            {
                return _gateway.GetParameter("mcmc", "");
            }
            set
            {
                _gateway.SetParameter("mcmc", value);
            }
        }
        public string NCMac
        {
            get
            {
                return _gateway.GetParameter("ncmc", "");
            }
            set
            {
                _gateway.SetParameter("ncmc", value);
            }
        }

        public string ShortMCMac
        {
            get
            {
                return PWFormat.ToShortMac(MCMac);
            }
        }

        public string ShortNCMac
        {
            get
            {
                return PWFormat.ToShortMac(NCMac);
            }
        }

        /// <summary>
        /// Falls back to Constants.SLPUSERNAME when the "usnm" parameter is not set.
        /// </summary>
        public string UserName
        {
            get
            {
                return _gateway.GetParameter("usnm", Constants.SLPUSERNAME);
            }
            set
            {
                _gateway.SetParameter("usnm", value);
                ResetConnectionString();
            }
        }
        public string WebUiUrl
        {
            get
            {
                return _gateway.GetParameter("wurl", "");
            }
            set
            {
                _gateway.SetParameter("wurl", value);
            }
        }
        /// <summary>
        /// Reads UserPassword, so it decrypts the stored password each time it runs.
        /// </summary>
        public void ResetConnectionString()
        {
            _connectionString = MakeConnectionString(Host, UserName, UserPassword, Device);
        }
        public string ConnectionString
        {
            get
            {
                return _connectionString;
            }
        }
        public string Type
        {
            get
            {
                return _gateway.Type;
            }
        }
        public string CustomInfo
        {
            get
            {
                return _gateway.CustomInfo;
            }
            set
            {
                _gateway.CustomInfo = value;
            }
        }
        public string StatusMessage
        {
            get
            {
                return _gateway.StatusMessage;
            }
            set
            {
                _gateway.StatusMessage = value;
            }
        }
        public bool InUse
        {
            set;
            get;
        }
        public string ClientIpAddress
        {
            set;
            get;
        }
        public void Flush()
        {
            _gateway.Flush();
        }

        /// <summary>
        /// Base64-encodes the text, XORs it through _oldEncrypt and Base64-encodes the result; any
        /// exception gives an empty string.
        /// </summary>
        string OldEncrypt(string seed, string data)
        {
            try
            {
                return PWBin.EncodeTo64(_oldEncrypt(seed,PWBin.EncodeTo64(data)));
            }
            catch
            {
            }
            return "";
        }
        /// <summary>
        /// Reverses OldEncrypt: decoding the Base64, applying the same XOR again and decoding the
        /// Base64 once more restores the text, since XOR with the same key undoes itself.
        /// </summary>
        public static string OldDecrypt(string seed, string data)
        {
            try
            {
                return PWBin.DecodeFrom64(_oldEncrypt(seed, PWBin.DecodeFrom64(data)));
            }
            catch
            {
            }
            return "";
        }
        /// <summary>
        /// Symmetric XOR transform: running it twice with the same seed and input length gives back
        /// the input.
        /// </summary>
        static string _oldEncrypt(string seed, string data)
        {
            // The key byte comes from the seed character at index data.Length % 16, so the seed
            // must be longer than that index or Substring throws.
            byte z = (byte)(seed.Substring(data.Length % 16, 1)[0] & 21 );
            byte[] x = PWBin.StrToByteArray(data);
            int xlen=x.Length;
            byte[] q=new byte[xlen];
            int n, i;
            n=xlen;
            n--;
            i=0;
            while(n >= 0)
            {
                // Each byte is XORed with ((n << 1) ^ n) & 15 combined by OR with z. For n = 3
                // that is (6 ^ 3) & 15 = 5, and for n = 5 it is (10 ^ 5) & 15 = 15.
                q[n] = (byte)(x[n] ^ ((((n << 1) ^ n) & 15) | z));
                n--;
                i++;
            }
            string s = PWBin.ByteArrayToStr(q);
            return s;
        }
        /// <summary>
        /// Reverses the text, XORs every byte with one key byte, Base64-encodes, reverses again and
        /// strips the '=' padding; any exception, such as a seed too short for the Substring calls,
        /// gives an empty string.
        /// </summary>
        public static string Encrypt(string seed, string data)
        {
            try
            {
                // The key uses the seed characters at indexes seed.Length % 16 + 2 and + 1, each
                // masked with 21 and combined by OR, so the seed needs at least seed.Length % 16 +
                // 3 characters.
                byte x = (byte)((seed.Substring(seed.Length % 16, 3)[2] & 21) |
                    (seed.Substring(seed.Length % 16, 2)[1] & 21));
                data = PWBin.Reverse(data);
                byte[] qq = PWBin.StrToByteArray(data);
                for (int i = qq.Length - 1; i >= 0; i--)
                    qq[i] ^= x;
                // After the second reversal the Base64 padding sits at the front, and Trim removes
                // it there.
                data = Convert.ToBase64String(qq);
                return PWBin.Reverse(data).Trim(new char[] { '=' });
            }
            catch
            {
            }
            return "";
        }

        /// <summary>
        /// Inverse of Encrypt; the key is built with the OR operands swapped, which gives the same
        /// byte.
        /// </summary>
        public static string Decrypt(string seed, string data)
        {
            try
            {
                // The order of the OR operands does not change the key, so it matches Encrypt's
                // key.
                byte x = (byte)((seed.Substring(seed.Length % 16, 2)[1] & 21) |
                    (seed.Substring(seed.Length % 16, 3)[2] & 21));
                data = PWBin.Reverse(data);
                byte[] qq;
                try
                {
                    // Restores the padding that Encrypt stripped by trying zero, one and then two
                    // '=' characters. Four input bytes give 8 Base64 characters ending in "==";
                    // after stripping, the 6-character text fails and so does the 7-character one,
                    // and the 8-character one decodes.
                    qq = Convert.FromBase64String(data);
                }
                catch
                {
                    try
                    {
                        qq = Convert.FromBase64String(data + "=");
                    }
                    catch
                    {
                        qq = Convert.FromBase64String(data + "==");
                    }
                }
                for (int i = qq.Length - 1; i >= 0; i--)
                    qq[i] ^= x;
                data = PWBin.ByteArrayToStr(qq);
                return PWBin.Reverse(data);
            }
            catch
            {
            }
            return "";
        }


        /// <summary>
        /// Stored encrypted under "uspw" with the UUId as the seed, so the stored value can only be
        /// read back through the same UUId.
        /// </summary>
        public string UserPassword
        {
            get
            {
                return Decrypt(UUId, _gateway.GetParameter("uspw", ""));
            }
            set
            {
                _gateway.SetParameter("uspw", Encrypt(UUId, value));
                ResetConnectionString();
                // For user "smile" the Serial is set from the getter, that is, the value after an
                // encrypt and decrypt round trip.
                if (UserName == "smile")
                {
                    _gateway.Serial = UserPassword;
                }
            }
        }
        /// <summary>
        /// For Device "/dev/ttyUSB0" and Host "gw" this gives "ttyUSB0@gw".
        /// </summary>
        public string PortName
        {
            get
            {
                return string.Format("{0}@{1}", Device.Replace("/dev/", ""), Host);
            }
        }
        
        public PWNetwork Network
        {
            get
            {
                return _network;
            }
        }
        /// <summary>
        /// Can be called repeatedly: Get calls it again to refresh the network link and the
        /// connection string.
        /// </summary>
        private void Init(PWGateway gway)
        {
            // Only gateways of type "slp" are accepted; any other type throws and leaves the
            // wrapper unchanged.
            if (gway.Type != "slp")
            {
                throw new PWException(string.Format("{0}: Wrong gateway type: {1}", Constants.SLPMODELNAME, gway));
            }
            // An unsaved gateway is stored so that it gets an Id.
            if (gway.Id == 0)
                gway.Store();
            _gateway = gway;
            // _gateway must be set before this line because MCMac reads its parameter from it.
            PWNetwork ntw = PWNetwork.GetByAddress(MCMac);
            // With no matching network the gateway is marked ignored, and _network keeps its
            // earlier value, which is null on the first Init.
            if (ntw.Id == 0)
            {
                gway.Ignore = true;
            }
            else
            {
                _network = ntw;
            }
            ResetConnectionString();            
        }

        public DateTime LastConnectionAttempt { get; set; }
    }
}
