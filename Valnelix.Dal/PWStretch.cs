/*
 * Maps stretch rows from one database table to PWStretch objects and keeps a lazily built static
 * cache of them, with filtered views by status and by type. Init must run first: it sets the table
 * name, creates the id 0 root instance and resets every positive Status to 0, and the static
 * queries rely on both. Column values go through the indexer, while login, device and flags are
 * read and written with GetParameter and SetParameter. Each stretch also links itself to the
 * PWNetwork whose address matches its MCMac, and keeps some state only in memory, such as
 * connection attempts and error counts.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using Valnelix.Util;

namespace Valnelix.Dal
{
    public class PWStretch: PWClassObject
    {
        internal static PWStretch _instance;
        internal static string _tablename;
        /// <summary>
        /// Cache behind List; it stays null until List is first read, and ClearList sets it back to
        /// null so the next read queries the table again.
        /// </summary>
        private static List<PWStretch> _stretches = null;

        private PWNetwork _network;

        #region Static methods

        /// <summary>
        /// Resolves each id through Get and keeps only results with Id &gt; 0, so ids that match no
        /// row are dropped and the input order is kept.
        /// </summary>
        public static List<PWStretch> ToList(List<int> ids)
        {
            List<PWStretch> objl = new List<PWStretch>(ids.Count);
            foreach (int id in ids)
            {
                PWStretch s = PWStretch.Get(id);
                if (s.Id > 0)
                {
                    objl.Add(s);
                }
            }
            return objl;
        }

        public static void ClearAllStatus()
        {
            // Runs in Init after _tablename is set; without that order the query would name no
            // table.
            ExecuteQuery(
                String.Format(@"UPDATE [{0}] SET [Status]=0 WHERE [Status]>0", _tablename)
            );
        }

        #endregion

        #region static properties

        public static IList<PWStretch> List
        {
            get
            {
                if (_stretches == null)
                {
                    // Loads rows that are not deleted, or whose DeletedDate is earlier than
                    // CreatedDate, and whose Status is not negative, ordered by Name; the result
                    // is cached until ClearList.
                    _stretches = ToList(_instance.FetchIds(@"([DeletedDate] IS NULL OR [DeletedDate]<[CreatedDate]) AND [Status]>=0", "[Name]", 0));
                }                
                return _stretches;
            }
        }

        /// <summary>
        /// Reading Count loads and caches the full list if it is not built yet.
        /// </summary>
        public static int Count
        {
            get
            {
                return List.Count;
            }
        }

        public static List<PWStretch> ActiveList
        {
            get
            {
                List<PWStretch> collection = new List<PWStretch>(10);
                foreach (PWStretch stretch in List)
                {
                    // Any Status above zero counts here, so a stretch with Status 2 is in
                    // ActiveList although its Active property returns false.
                    if (stretch.Status > 0)
                    {
                        collection.Add(stretch);
                    }
                }
                return collection;
            }
        }

        public static List<PWStretch> ListByType(string type)
        {
            // Only the argument is lowercased, so a stretch matches only when its stored Type
            // equals the lowercased text exactly; for example "Serial" finds stored "serial" but
            // not stored "Serial".
            type = type.ToLower();
            List<PWStretch> collection = new List<PWStretch>(List.Count);
            lock (List)
            {
                foreach (PWStretch stretch in List)
                {
                    if (stretch.Type == type)
                    {
                        collection.Add(stretch);
                    }
                }
            }
            return collection;
        }

        #endregion

        #region static methods/properties

        public static PWClassObject Root
        {
            get
            {
                // Returns null until Init has run.
                return _instance;
            }
        }

        public override string TableName
        {
            get
            {
                return _tablename;
            }
        }

        public override void Init()
        {
            // The static guard makes later Init calls do nothing, so the status reset runs at most
            // once per process.
            if (_instance != null)
            {
                return;
            }

            _tablename = PWDataObject.GetTableName(GetType());
            _instance = new PWStretch(0);
            PWStretch.ClearAllStatus();
        }

        public static PWStretch Get(int id)
        {
            return (PWStretch)PWClassObject.Get(typeof(PWStretch), id);
        }

        public static PWStretch Find(int id)
        {
            PWClassObject instance = PWStretch.Get(id);
            // Get returns an object with Id <= 0 for an unknown id; Find turns that into null.
            if (instance.Id <= 0)
            {
                return null;
            }
            else
            {
                return (PWStretch)instance;
            }
        }

        public static PWStretch GetByName(string name)
        {
            return (PWStretch)PWClassObject.GetByName(typeof(PWStretch), name);
        }

        public static PWStretch GetByAddress(string address)
        {
            return (PWStretch)PWClassObject.Get(typeof(PWStretch), "MCMACAddress", address);
        }

        #endregion

        public PWStretch()
        {
            // Starting one hour in the past makes LastConnectionAttemptSeconds begin at about 3600
            // rather than 0.
            LastConnectionAttempt = DateTime.Now.AddHours(-1);
        }

        public PWStretch(int id)
            : base(id)
        {
            LastConnectionAttempt = DateTime.Now.AddHours(-1);
            // Reading Network here links the stretch and its network as soon as the row carries an
            // MCMACAddress column; the local variable is not used.
            if (Row.Contains("MCMACAddress"))
            {
                PWNetwork net = Network;
            }
        }

        public PWStretch(Hashtable row)
            : base(row)
        {
            LastConnectionAttempt = DateTime.Now.AddHours(-1);

            if (Row.Contains("MCMACAddress"))
            {
                PWNetwork net = Network;
            }
        }

        public override bool ClearList()
        {
            _stretches = null;
            return true;
        }

        public override bool Refresh()
        {
            return base.Refresh();
        }

        public override void Delete()
        {
            base.Delete();
        }

        public override void Delete(bool deleteChilds)
        {
            base.Delete(deleteChilds);
        }

        public override void HardDelete(bool deleteChilds)
        {
            base.HardDelete(deleteChilds);
        }

        public override int Store()
        {
            return base.Store();
        }

        #region public properties

        public string Type
        {
            get
            {
                return this["Type"].ToString();
            }
            set
            {
                this["Type"] = value;
            }
        }

        public override string ImageName
        {
            get { return "stretch"; }
        }

        public string HostAddress
		{
			get
			{
				return this["HostAddress"].ToString();
			}
			set
			{
				this["HostAddress"] = value;
			}
		}

        public DateTime LastSeenDate
        {
            get
            {
                return ((DateTime)this["LastSeenDate"]);
            }
            set
            {
                this["LastSeenDate"] = value;
            }
        }

        public DateTime FirstSeenDate
        {
            get
            {
                return ((DateTime)this["FirstSeenDate"]);
            }
            set
            {
                this["FirstSeenDate"] = value;
            }
        }

        public string Model
        {
            get
            {
                // A stretch with ID <= 0, such as the root made in Init, reports an empty model
                // without reading the row.
                return (ID > 0 ? this["Model"].ToString() : "");
            }
            set
            {
                this["Model"] = value;
            }
        }

        public string UserName
        {
            get
            {
                return GetParameter("usnm", "stretch");
            }
            set
            {
                SetParameter("usnm", value);
            }
        }

        public string UserPassword
        {
            get
            {
                return GetParameter("uspw", "stretch");
            }
            set
            {
                SetParameter("uspw", value);
            }
        }

        public string Device
        {
            get
            {
                return GetParameter("dvce", "/dev/ttyUSB0");
            }
            set
            {
                SetParameter("dvce", value);
            }
        }

        public string ConnectionString
        {
            get
            {
                if (UserName == "smile")
                {
                    return
                        String.Format("newssh://{0}:{1}@{2}:22|{3}",
                            UserName, UserPassword, HostAddress, Device
                        );
                }
                else
                {
                    return
                        String.Format("ssh://{0}:{1}@{2}:22|{3}",
                            UserName, UserPassword, HostAddress, Device
                        );
                }
            }
        }

        public bool Ignore
        {
            get
            {
                return GetParameter("ignr", false);
            }
            set
            {
                SetParameter("ignr", value);
            }                
        }

        public string MCMac
		{
			get
			{
                return this["MCMACAddress"].ToString();
            }
			set
			{
                this["MCMACAddress"] = value;
			}
		}

        public string NCMac
        {
            get
            {
                return this["NCMACAddress"].ToString();
            }
            set
            {
                this["NCMACAddress"] = value;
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
        /// A parameter value, kept apart from the MCMACAddress and NCMACAddress columns.
        /// </summary>
        public string MacAddress
        {
            get
            {
                return GetParameter("lnmc", "");
            }
            set
            {
                SetParameter("lnmc", value);
            }
        }

        /// <summary>
        /// This and the following auto properties live only on the object and are not read from or
        /// written to the row through the indexer.
        /// </summary>
        public string StatusMessage
        {
            set;
            get;
        }

        public bool Accessible
        {
            set;
            get;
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

        public bool IsMyNetwork
        {
            set;
            get;
        }

        public bool Active
        {
            get
            {
                // Only Status 1 counts as active here; setting Active writes 1 or 0, replacing any
                // other status value.
                return (this.Status == 1);
            }
            set
            {
                this.Status = (value ? 1 : 0);
            } 
        }

        public string PortName
        {
            get
            {
                // Strips the "/dev/" prefix, so Device "/dev/ttyUSB0" on host "hostA" gives
                // "ttyUSB0@hostA".
                return String.Format("{0}@{1}", Device.Replace("/dev/", ""), HostAddress);
            }
        }

        public int ErrorCount
        {
            set;
            get;
        }

        public DateTime LastConfigCheck
        {
            set;
            get;
        }

        public string CheckSum
        {
            set;
            get;
        }

        public DateTime LastConnectionAttempt
        {
            set;
            get;
        }

        public PWNetwork Network
        {
            get
            {
                // Looks up the network again on every read, so a changed MCMac is picked up the
                // next time Network is read.
                PWNetwork net = PWNetwork.GetByAddress(MCMac);
                if (!ReferenceEquals(_network,  net))
                {
                    if (_network != null)
                    {
                        // Clears the back-link on the old network before switching, so that
                        // network no longer points at this stretch.
                        _network.Stretch = null;
                    }
                    // _network is replaced only when the lookup finds a network with Id > 0;
                    // otherwise the earlier reference is returned, its back-link already cleared.
                    if (net.Id > 0)
                    {
                        _network = net;
                        net.Stretch = this;
                    }
                }
               return _network;
            }
        }

        public int LastConnectionAttemptSeconds
        {
            get
            {
                // Whole seconds since the last attempt, with the fraction cut off; an attempt 90.7
                // seconds ago gives 90.
                return (int)DateTime.Now.Subtract(LastConnectionAttempt).TotalSeconds;
            }
        }

        #endregion
    }
}
