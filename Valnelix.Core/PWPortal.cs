/*
 * Acts as the static link between the local application and the validation and update server: it
 * holds the current PWLicense, applies proxy settings, registers personal info, and asks the
 * server for software or firmware updates. An update check builds an UpdateRequest2 XML document
 * from system, software, database and module details and sends it through License.CheckForUpdates.
 * It then keeps the returned file nodes in a shared list, which the index-based getters such as
 * GetFirmwareUrl and GetFilePath read by position. A firmware check also fills a per-module map of
 * FirmwareUpdate objects, and DownloadFirmware walks the file list to fetch each image into a temp
 * file keyed by type and hardware version. All state is static, so a software or firmware check
 * must run before the getters or DownloadFirmware return anything useful, and a later check
 * replaces what an earlier one stored.
 */
using Valnelix.Dal;
using Valnelix.Images;
using Valnelix.Net;
using Valnelix.Settings;
using Valnelix.Util;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Security.Cryptography;
using Valnelix.Rest.Core;

namespace Valnelix.Core
{
    /// <summary>
    /// Holds everything in static fields, so every caller in the process shares one license, one
    /// update file list and one firmware map; nothing here locks them.
    /// </summary>
    public static class PWPortal
    {
        /// <summary>
        /// Current license: null until CheckLicenseHash or StoreLicenseHash creates one.
        /// ClearLicenseHash resets it to null, and so does CheckLicense when an unconfirmed license
        /// fails. Most members test it for null, but the update checks, the crash report methods
        /// and SendPersonalInfo rely on CheckLicenseHash or an earlier call having created it.
        /// </summary>
        public static PWLicense License;

        /// <summary>
        /// Message set by StoreLicenseHash when the hash setting could not be saved; nothing in
        /// this class clears it again.
        /// </summary>
        public static String Error = null;

        /// <summary>
        /// One firmware update per module from the last firmware check; only
        /// _checkForFirmwareUpdate fills it, and it clears the map before each fill.
        /// </summary>
        private static Dictionary<PWModule, FirmwareUpdate> _firmwareupdates = new Dictionary<PWModule, FirmwareUpdate>();

        public static Dictionary<PWModule, FirmwareUpdate> FirmwareUpdates { get { return _firmwareupdates; } }

        /// <summary>
        /// Maps a "type_hwversion" key, as built by GetHardwareType, to the local temp path of a
        /// downloaded image. Only DownloadFirmware adds to it and it never overwrites, so the first
        /// file for a key stays and entries survive later checks.
        /// </summary>
        private static Dictionary<string, string> _firmwarefiles = new Dictionary<string, string>();

        public static Dictionary<string, string> FirmwareFiles { get { return _firmwarefiles; } }

        /// <summary>
        /// Raw XML nodes from the last update check; every index-based getter below reads this list
        /// by position.
        /// </summary>
        private static List<XmlNode> _updateFiles = new List<XmlNode>();

        public static FirmwareUpdate GetFirmwareUpdate(PWModule mod)
        {
            FirmwareUpdate up;

            if (_firmwareupdates.TryGetValue(mod, out up))
            {
                // NeedsImage is recomputed on every lookup from the update's current flags.
                // Example: IsUpToDate false and ReadyForActivate false gives true; if either flag
                // is true it gives false.
                up.NeedsImage = !up.IsUpToDate && !up.ReadyForActivate;

                return up;
            }

            // Modules absent from the last firmware check get null, not an empty update.
            return null;
        }

        /// <summary>
        /// Call this method after double check with portal (UploadStick function)
        /// </summary>
        public static void DownloadFirmware()
        {
            // A null progress indicator is passed, so downloads run without percentage feedback.
            HttpDownload http = new HttpDownload((IPWPercentageIndicator)null);
            // The loop walks _updateFiles by index until GetFirmwareName gives an empty name,
            // which happens once i reaches the end of the list because GetFirmwareUrl then returns
            // an empty string.
            int i = 0;

            do
            {
                string infile = GetFirmwareName(i);
                
                if (infile.Length == 0)
                    break;

                // no need to download readme file
                if (infile.ToLower().Contains("readme."))
                    return;

                // Turns the bare name taken from the URL into a path under the settings' temp
                // location.
                infile = PWSettings.GetTempFileName(infile);
                int hwtype = GetFirmwareType(i);
                
                // A Type attribute that is not an integer gives -1, and that ends the whole
                // download run.
                if (hwtype < 0)
                    return;

                PWCore.dbgWrite("PWPortal: {0} Downloading {1}...", i, infile);
                // Downloads synchronously; an exception from HttpDownload reaches the caller, and
                // files fetched before it stay registered in FirmwareFiles.
                http.Download(GetFirmwareUrl(i), infile);

                // Example key: Type 3 and HWVersion 2 give "3_2".
                string hwrev = GetHardwareType(i);

                if (!FirmwareFiles.ContainsKey(hwrev))
                    FirmwareFiles.Add(hwrev, infile);

                i++;
            } while (true);
        }

        public static bool HasInternetConnection
        {
            // A null license counts as having no connection; otherwise this reports what the
            // license found on its last contact.
            get { return License != null && License.HasInternetConnection; }
        }

        public static bool CheckServerConnection()
        {
            if (License == null)
                return false;

            if (License.CheckServerConnection())
                return true;

            // If the direct attempt fails, automatic proxy detection is switched on and the check
            // runs once more; the switch stays on whatever the second result is.
            Http.UseAutoProxy = true;
            return License.CheckServerConnection();
        }

        public static void Init()
        {
            // Does nothing unless the core is open and the settings are writable, so in read-only
            // mode the proxy keeps its current state.
            if (!PWCore.IsOpen)
                return;

            if (PWSettings.ReadOnly)
                return;

            // Copies the stored manual proxy settings into the shared ProxySettings table; if any
            // lookup or conversion throws, manual mode is turned off instead.
            try
            {
                if (PWSetting.GetByName("Proxy.Manual").Bool)
                {
                    PWSettings.ProxySettings["manual"] = true;
                    PWSettings.ProxySettings["address"] = PWSetting.GetByName("Proxy.Address").String;
                    PWSettings.ProxySettings["port"] = PWSetting.GetByName("Proxy.Port").Int;
                    PWSettings.ProxySettings["user"] = PWSetting.GetByName("Proxy.User").String;
                    PWSettings.ProxySettings["password"] = PWSetting.GetByName("Proxy.Password").String;
                }
            }
            catch (Exception)
            {
                PWSettings.ProxySettings["manual"] = false;
            }
            // Runs in every case, so HTTP always ends up with either the manual proxy or the
            // default one.
            SetupProxy();
        }

        public static void SaveProxySettings()
        {
            // When the settings are overruled, the in-memory table is applied but not written to
            // stored settings. The casts expect a bool under "manual" and an int under "port";
            // other types throw InvalidCastException.
            if (!PWSettings.OverruleProxySettings)
            {
                PWSetting.GetByName("Proxy.Manual").Bool = (bool)PWSettings.ProxySettings["manual"];
                // Address, port, user and password are written only in manual mode, so switching
                // to automatic keeps the last manual values stored.
                if ((bool)PWSettings.ProxySettings["manual"])
                {
                    PWSetting.GetByName("Proxy.Address").String = PWSettings.ProxySettings["address"].ToString();
                    PWSetting.GetByName("Proxy.Port").Int = (int)PWSettings.ProxySettings["port"];
                    PWSetting.GetByName("Proxy.User").String = PWSettings.ProxySettings["user"].ToString();
                    PWSetting.GetByName("Proxy.Password").String = PWSettings.ProxySettings["password"].ToString();
                }
            }
            SetupProxy();
        }

        public static bool ClearLicenseHash()
        {
            // Returns false and changes nothing when no license is loaded.
            if (License == null)
                return false;

            // Clear hash and confirm settings
            // Clear Uuid only if not in master mode - which is determined by the existence of the portaluuid setting
            PWSetting.GetByName("LicenseHash").String = "";
            PWSetting.GetByName("LicenseConfirmed").Bool = false;
            PWSetting.GetByName("LicenseUUid").String = "";

            // After this, the next CheckLicenseHash creates a fresh PWLicense instance.
            License = null;

            return true;
        }

        public static bool StoreLicenseHash(string hash)
        {
            // Store hash
            PWSetting PWsetHash = PWSetting.GetByName("LicenseHash");
            // A UUID that already has 32 characters, the length of a GUID without its four dashes,
            // is kept; any other value, including an empty one, is replaced further down by a new
            // uppercase GUID without dashes.
            PWSetting PWsetUUId = PWSetting.GetByName("LicenseUUid");

            PWsetHash.String = hash;

            // An Id of zero or less after the assignment means the setting was not stored; the
            // UUID is then blanked and the call fails with Error set.
            if (PWsetHash.Id <= 0)
            {
                PWsetUUId.String = "";
                Error = "{Can not store license.}";
                return false;
            }

            // If not master mode...
            if (PWsetUUId.String.Length != 32)
            {
                //  Uuid as UUId (without -)
                PWsetUUId.String = Guid.NewGuid().ToString().Replace("-", "").ToUpper();
            }

            // reset confirmed setting
            PWSetting.GetByName("LicenseConfirmed").Bool = false;
            // The license instance is created only after the hash and UUID are written and
            // LicenseConfirmed is false, so the next CheckLicense(bool) contacts the server.
            License = new PWLicense();

            return true;
        }
        // called from outside, break on exception 
        public static bool CheckLicense(bool connect)
        {
            // With no hash, the license is marked unconfirmed and PWPortalException code 2 is
            // thrown, so callers must catch it.
            if (!CheckLicenseHash())
            {
                PWSetting.GetByName("LicenseConfirmed").Bool = false;
                throw new PWPortalException(2, "{License missing. Run configuration wizard.}");
            }

            PWSetting setting = PWSetting.GetByName("LicenseConfirmed");

            // In read-only mode a present hash is enough; no validation runs and no setting is
            // written.
            if (PWSettings.ReadOnly)
                return true;

            try
            {
                // Contacts the server when the caller asks for it or when the license was never
                // confirmed, then stores the result as the new confirmed flag. Example: connect
                // false with LicenseConfirmed true validates nothing and returns true; connect
                // false with LicenseConfirmed false goes to the server.
                return setting.Bool = CheckLicense(License, connect || !setting.Bool);
            }
            catch (PWPortalException e)
            {
                // A license confirmed earlier survives a failed check; only an unconfirmed one is
                // dropped, so the next call creates a new instance.
                if (!setting.Bool)
                    License = null;

                throw e;
            }
        }

        // called from outside...
        public static bool GetLicenseFeatures(PWLicense license)
        {
            // Validates against the normal validation URL with the CheckFeatures action and
            // returns the result without touching any setting.
            return license.Validate(PWSettings.ValidationUrl, "CheckFeatures");
        }

        /// <summary>
        /// Returns false only for a null license; every other outcome is true or an exception.
        /// </summary>
        public static bool CheckLicense(PWLicense license, bool connect)
        {
            if (license == null)
                return false;

            // features are switch off...
            if (PWSettings.DoNotSendInfo)
                return true;

            // Errors are raised only when connect is set and validation fails; without connect the
            // license is accepted as it is.
            if (connect && !license.Validate(PWSettings.ValidationUrl))
            {
                // A System error with code -1 becomes code 5 (no internet connection). Code 99
                // passes through as success. Any other code is thrown with the resource key
                // registererror_ plus the code, e.g. registererror_3 for code 3.
                if (license.ErrorType == "System" && license.ErrorCode == -1)
                    throw new PWPortalException(5, "{No internet connection.}");

                if (license.ErrorCode != 99)
                    throw new PWPortalException(license.ErrorCode, "{" + String.Format("registererror_{0}", license.ErrorCode) + "}");
            }

  
            // license confirmed, clear stored cached features
            if (license.HasInternetConnection)
                PWSettings.ClearFeatures();

            return true;
        }

        public static XmlElement AddXMLNodeInfo(XmlElement parent, PWModule mod, bool onlineonly)
        {
            XmlElement node = null;

            // Returns null and adds nothing for a module with Id 0 or less, or when onlineonly is
            // set and the module was last seen 86400 seconds (one day) ago or more.
            if (mod.Id > 0)
            {
                if (!onlineonly || mod.LastSeenSeconds < 86400)
                {
                    node = XmlEditor.AddChildElement(parent, "Node");
                    XmlEditor.AddAttribute(node, "ID", mod.Id.ToString());
                    // ZigBee modules send their MAC address in the UUID attribute; all others send
                    // their UUId.
                    XmlEditor.AddAttribute(node, "UUID", (mod.IsZigBee) ? mod.MACAddress : mod.UUId);
                    XmlEditor.AddAttribute(node, "MACID", mod.MACAddress);
                    XmlEditor.AddAttribute(node, "Type", mod.Type.ToString());
                    XmlEditor.AddAttribute(node, "FWVersion", mod.FirmwareDate);
                    XmlEditor.AddAttribute(node, "HWVersion", mod.HardwareVersion);
                    XmlEditor.AddAttribute(node, "LastCommunication", PWFormat.ISODateTimeString(mod.LastSeenDate));
                    // Offline is the inverse of Online, written as lowercase text.
                    XmlEditor.AddAttribute(node, "Offline", mod.Online ? "false" : "true");
                }
            }

            return node;
        }

        /// <summary>
        /// Passed to License.Register as a delegate. Each call adds at most one section: on a
        /// parent without PersonalInfo it adds that section, on the next call it adds Nodes, and
        /// after that it adds nothing. The result is always true.
        /// </summary>
        public static bool AddXMLExtraInfo(XmlElement parent, PWLicense lic, object tag)
        {
            XmlNodeList nodes = parent.GetElementsByTagName("PersonalInfo");
            if (nodes.Count == 0)
            {
                List<PWPersonalInfo> infos = PWPersonalInfo.List;

                List<DictionaryEntry> items = new List<DictionaryEntry>();

                // Pre-fills 100 empty slots so each entry can be placed at its XmlOrder index;
                // XmlOrder must stay below 100, and when two entries share an index the last one
                // wins.
                for (int i = 0; i < 100; i++)
                    items.Add(new DictionaryEntry());

                // Optional fields are shared only when the SendInfo entry's value is exactly the
                // text "True".
                bool senddata = PWPersonalInfo.GetByName("SendInfo").Value == "True";

                foreach (PWPersonalInfo personalInfo in infos)
                {
                    // Entries with an XmlOrder of 0 or less are never sent.
                    if (personalInfo.XmlOrder > 0)
                    {
                        if (personalInfo.Name == "SendInfo")
                            items[personalInfo.XmlOrder] = new DictionaryEntry(personalInfo.Name, senddata ? "1" : "0");
                        else
                        {
                            // Booleans go out as "1" only when they are set and are either
                            // required or sharing is allowed. Other types send their value under
                            // the same condition and an empty string otherwise. Example: an
                            // optional text field with SendInfo off is sent empty, not left out.
                            if (personalInfo.Type == "B")
                                items[personalInfo.XmlOrder] = new DictionaryEntry(personalInfo.Name, personalInfo.Bool && (personalInfo.Required || senddata) ? "1" : "0");
                            else
                                items[personalInfo.XmlOrder] = new DictionaryEntry(personalInfo.Name, (personalInfo.Required || senddata) ? personalInfo.Value : "");
                        }
                    }
                }

                XmlElement element = XmlEditor.AddChildElement(parent, "PersonalInfo");

                // Emitting slots in index order makes the child elements follow XmlOrder; unused
                // slots have a null key and are skipped.
                for (int i = items.Count, j = 0; j < i; j++)
                    if (items[j].Key != null)
                        XmlEditor.AddChildElementText(element, items[j].Key.ToString(), items[j].Value.ToString());

                return true;
            }

            nodes = parent.GetElementsByTagName("Nodes");
            if (nodes.Count == 0)
            {
                // nodes 
                XmlElement element = XmlEditor.AddChildElement(parent, "Nodes");

                // Only modules that are online or flagged IsSED are listed, and AddXMLNodeInfo
                // still drops any with Id 0 or less.
                foreach (PWModule mod in PWModule.List)
                    if (mod.Online || mod.IsSED)
                        AddXMLNodeInfo(element, mod, false);

                return true;
            }

            return true;
        }

        public static XmlDocument BuildUpdateRequest(PWEnum.UpdateType updatetype, IList<PWModule> mods, bool onlineonly)
        {
            // updatetype only sets the Type attribute; any value other than Firmware or Software
            // is sent as Unknown.
            string updatetypestring = updatetype == PWEnum.UpdateType.Firmware ? "Firmware" : updatetype == PWEnum.UpdateType.Software ? "Software" : "Unknown";

            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<?xml version=\"1.0\" encoding=\"UTF-8\"?><UpdateRequest2></UpdateRequest2>");

            XmlEditor.AddAttribute(doc.DocumentElement, "Type", updatetypestring);

            // system info
            XmlElement systemInfo = XmlEditor.AddChildElement(doc.DocumentElement, "SystemInfo");
            XmlElement osInfo = XmlEditor.AddChildElement(systemInfo, "OSVersion");
            XmlEditor.AddAttribute(osInfo, "Text", Environment.OSVersion.ToString());
            XmlEditor.AddAttribute(osInfo, "Platform", "Text", Environment.OSVersion.Platform.ToString());
            // Version is major.minor, e.g. "10.0", and Subversion is the build number.
            XmlEditor.AddAttribute(osInfo, "Version", "Text", Environment.OSVersion.Version.Major.ToString() + "." + Environment.OSVersion.Version.Minor.ToString());
            XmlEditor.AddAttribute(osInfo, "Subversion", "Text", Environment.OSVersion.Version.Build.ToString());

            // software
            XmlElement software = XmlEditor.AddAttribute(doc.DocumentElement, "Software", "Product", PWSettings.ApplicationProductName);

            // ForceSoftwareUpdate reports a build date one day earlier than the real one;
            // otherwise the real build date is sent. Both are ISO UTC date strings.
            if (PWSettings.ForceSoftwareUpdate)
                XmlEditor.AddAttribute(software, "Version", PWFormat.ISOUTCDateString(PWSettings.ApplicationBuildVersion.AddDays(-1)));
            else
                XmlEditor.AddAttribute(software, "Version", PWFormat.ISOUTCDateString(PWSettings.ApplicationBuildVersion));
            
            // Alpha and beta builds both send Beta="1"; other builds send no Beta attribute.
            if (PWSettings.IsAlphaVersion || PWSettings.IsBetaVersion)
                XmlEditor.AddAttribute(software, "Beta", "1");

            // database
            PWSetting databaseVersion = PWSetting.GetByName("DatabaseVersion");
            XmlEditor.AddAttribute(doc.DocumentElement, "Database", "Version", databaseVersion.String);

            // nodes
            XmlElement nodes = XmlEditor.AddChildElement(doc.DocumentElement, "Nodes");
            
            // A null module list leaves the Nodes element empty.
            if (mods != null)
            {
                var modules = new List<PWModule>();
                
                foreach (PWModule mod in mods)
                {
                    // A module is listed only if it was first seen after VALNELIX_EPOCH, its
                    // last-seen day is not before its first-seen day, and, with onlineonly, it was
                    // seen within the last 86400 seconds. AddXMLNodeInfo gets onlineonly false
                    // because this test is already done here.
                    if (mod.FirstSeenDate > Valnelix.Util.Constant.VALNELIX_EPOCH)
                    {
                        DateTime lastseen = mod.LastSeenDate;
                        if (lastseen.Date >= mod.FirstSeenDate.Date)
                        {
                            if (!onlineonly || mod.LastSeenSeconds < 86400)
                            {
                                AddXMLNodeInfo(nodes, mod, false);
                                continue; // next node!
                            }
                        }
                    }

                    // skip node as online or offline based on filter...
                    modules.Add(mod);
                }
                             
            }

            // return 
            return doc;
        }

        public static List<XmlNode> UpdateFiles
        {
            get {
                // Returns the live list, not a copy, so callers see the next check's results and
                // any change they make affects the getters.
                return _updateFiles;
            }
        }

        public static int GetReadMeIndex()
        {
            // For each node, Name is tested before FileName, and the first index whose value ends
            // with readme.rtf in any letter case is returned. A missing attribute throws inside
            // the try and is skipped.
            for (int i = 0; i < _updateFiles.Count; i++)
            {
                string[] txts = new string[] { "Name", "FileName" };
                foreach (string f in txts)
                {
                    try
                    {
                        if (_updateFiles[i].Attributes[f].InnerText.ToLower().EndsWith("readme.rtf"))
                            return i;
                    }
                    catch (Exception) { }
                }
            }

            // no update readme file available...
            return -1;
        }

        public static string GetFileType(int i)
        {
            	// Like the other index getters, this tests only the upper bound, so i must not be
            	// negative; the type is lowercased, so callers must compare it with lowercase
            	// text.
            	if (i >= _updateFiles.Count)
                return "";

            return _updateFiles[i].Attributes["Type"].InnerText.ToLower();
        }

        public static int GetFirmwareType(int i)
        {
            // Returns -1 past the end of the list or when Type is not an integer, e.g. "12" gives
            // 12 and "abc" gives -1.
            if (i >= _updateFiles.Count)
			    return -1;

            int res;

            if (!int.TryParse(_updateFiles[i].Attributes["Type"].InnerText, out res))
                return -1;

            return res;
        }

        public static string GetHardwareType(int i)
        {
            if (i >= _updateFiles.Count)
                return "";

            // Joins Type and HWVersion with an underscore; DownloadFirmware uses the result as the
            // FirmwareFiles key.
            return String.Format("{0}_{1}", _updateFiles[i].Attributes["Type"].InnerText, _updateFiles[i].Attributes["HWVersion"].InnerText);
        }

        public static string GetFirmwareUrl(int i)
        {
            if (i >= _updateFiles.Count)
                return "";

            // Plain concatenation with no separator added, so UpdateUrl and FileName together must
            // form the full URL.
            return PWSettings.UpdateUrl + _updateFiles[i].Attributes["FileName"].InnerText;
        }

        public static string StripName(string url)
        {
            string[] segments;
            // Returns the text after the last '/', e.g. "fw/x/a.bin" gives "a.bin". A string
            // without '/' comes back whole, and an empty one comes back empty, which
            // GetFirmwareName uses to mark the end of the list.
            segments = url.Split('/');
            if (segments.Length <= 0)
                return "";

            return segments[segments.Length - 1];
        }

        public static string GetFirmwareName(int i)
        {
            return StripName(GetFirmwareUrl(i));
        }

        public static string GetFilePath(int i)
        {
            if (i >= _updateFiles.Count)
                return "";

            // Prefers Name and falls back to FileName: a missing attribute is null, reading its
            // InnerText throws, and the catch moves on. If both are missing the result is an empty
            // string.
            try
            {
                return _updateFiles[i].Attributes["Name"].InnerText;
            }
            catch (Exception) { }

            try
            {
                return _updateFiles[i].Attributes["FileName"].InnerText;
            }
            catch (Exception) { }

            return "";
        }

        public static string GetFileUrl(int i)
        {
            if (i >= _updateFiles.Count)
                return "";

            // Uses the same Name-then-FileName fallback as GetFilePath, prefixed with UpdateUrl.
            try
            {
                return PWSettings.UpdateUrl + _updateFiles[i].Attributes["Name"].InnerText;
            }
            catch
            {}

            try
            {
                return PWSettings.UpdateUrl + _updateFiles[i].Attributes["FileName"].InnerText;
            }
            catch (Exception) { }

            return "";
        }

        public static string GetFileName(int i)
        {
            // The file name part of GetFileUrl, so Name wins over FileName here too.
            return StripName(GetFileUrl(i));
        }

        public static PWEnum.UpdateType AvailableUpdateType
        {
            // Holds the result of the most recent CheckForSoftwareUpdate or
            // CheckForFirmwareUpdate; the underscore methods called directly do not set it.
            get;
            set;
        }

        public static PWEnum.UpdateType CheckForSoftwareUpdate(IList<PWModule> mods)
        {
            AvailableUpdateType = _checkForSoftwareUpdate(mods);
            return AvailableUpdateType;
        }

        public static PWEnum.UpdateType _checkForSoftwareUpdate(IList<PWModule> mods)
        {   // used in main menu checking
            // Returns None without contacting the server when updates are ignored, the core is
            // closed, SendData is off or no license hash exists.
            if (PWSettings.IgnoreUpdate)
                return PWEnum.UpdateType.None;

            if (!PWCore.IsOpen)
                return PWEnum.UpdateType.None;

            if (!PWPersonalInfo.GetByName("SendData").Bool)
                return PWEnum.UpdateType.None;

            // after clearing the license hash no check should be possible...
            if (!CheckLicenseHash())
                return PWEnum.UpdateType.None;

            if (mods == null)
            {
                // With no list given, the MC and NC modules of each open network are reported.
                mods = new List<PWModule>();

                foreach (PWNetwork network in PWCore.OpenNetworks)
                {
                    mods.Add(network.MC);
                    mods.Add(network.NC);
                }
            }

            string url = PWSettings.ValidationUrl;

            // A failed validation ends the check quietly with None; only a missing server response
            // throws.
            if (!License.Validate(url))
                return PWEnum.UpdateType.None;

            XmlDocument req = BuildUpdateRequest(PWEnum.UpdateType.Software, mods, false);
            XmlDocument doc = License.CheckForUpdates(req);

            // Code 1 marks a failed update request.
            if (doc == null)                
                throw new PWPortalException(1, "{Error during update check.}");

            XmlNode updatesnode = doc.DocumentElement.OwnerDocument.SelectSingleNode("/UpdateResponse/Updates");
            XmlNode software = updatesnode.SelectSingleNode("SoftwareUpdate");

            // The list is cleared before the emptiness test, so a check that finds nothing also
            // drops the previous files; the firmware map is left alone.
            _updateFiles.Clear();

            if (software == null || (software.ChildNodes.Count == 0 && software.SelectNodes("Script").Count == 0 && software.SelectNodes("File").Count == 0))
                return PWEnum.UpdateType.None;

            // Every child of SoftwareUpdate becomes an update file in document order, whatever its
            // element name.
            foreach (XmlNode software_file in software.ChildNodes)
                _updateFiles.Add(software_file);

            return PWEnum.UpdateType.Software;
        }

       
        public static PWEnum.UpdateType CheckForFirmwareUpdate(IList<PWModule> mods, bool onlineonly)
        {
            AvailableUpdateType = _checkForFirmwareUpdate(mods, onlineonly);
            return AvailableUpdateType;
        }

        public static PWEnum.UpdateType _checkForFirmwareUpdate(IList<PWModule> mods, bool onlineonly)
        {
            // Uses the same gating as the software check; onlineonly both filters the default
            // module list and is passed on to BuildUpdateRequest.
            if (PWSettings.IgnoreUpdate)
                return PWEnum.UpdateType.None;

            if (!PWCore.IsOpen)
                return PWEnum.UpdateType.None;

            if (!PWPersonalInfo.GetByName("SendData").Bool)
                return PWEnum.UpdateType.None;

            // after clearing the license hash no check should be possible...
            if (!CheckLicenseHash())
                return PWEnum.UpdateType.None;

            if (mods == null)
            {
                mods = new List<PWModule>();

                foreach (PWNetwork network in PWCore.OpenNetworks)
                {
                    foreach (PWModule mod in network.Modules)
                    {
                        // we want only the online ones...
                        if (onlineonly)
                        {
                            // The default list takes every module of the open networks and, with
                            // onlineonly, leaves out those last seen more than two days ago.
                            if (DateTime.Now.Subtract(mod.LastSeenDate).TotalDays > 2.0)
                                continue;
                        }
                        mods.Add(mod);
                    }
                }
            }

            // Loops over a copy so modules can be removed from mods inside the loop; a list passed
            // in by the caller is changed too.
            foreach (PWModule module in new List<PWModule>(mods))
            {
                if (module.Type == PWModule.TYPE_MC && PWSettings.NoMCUpdate)
                    mods.Remove(module);
                if (module.Type == PWModule.TYPE_NC && PWSettings.NoNCUpdate)
                    mods.Remove(module);
            }

            string url = PWSettings.ValidationUrl;

            if (!License.Validate(url))
                return PWEnum.UpdateType.None;

            XmlDocument req = BuildUpdateRequest(PWEnum.UpdateType.Firmware, mods, onlineonly);
            XmlDocument doc = License.CheckForUpdates(req);

            if (doc == null)
                throw new PWPortalException(1, "{Error during update check.}");

            XmlNode updatesnode = doc.DocumentElement.OwnerDocument.SelectSingleNode("/UpdateResponse/Updates");
            XmlNodeList updates = updatesnode.SelectNodes("NodeUpdate");

            // An answer without NodeUpdate entries returns None before anything is cleared, so the
            // previous file list and firmware map stay.
            if (updates.Count <= 0)
                return PWEnum.UpdateType.None;

            _updateFiles.Clear();
            _firmwareupdates.Clear();

            List<string> firmwareFiles = new List<string>();

            foreach (XmlNode update in updates)
            {
                string firmwareFile = update.Attributes["FileName"].InnerText;

                // Readme entries go straight into the file list and create no FirmwareUpdate; this
                // match is case-sensitive, while GetReadMeIndex ignores case.
                if (firmwareFile.EndsWith("readme.rtf"))
                    _updateFiles.Add(update);
                else
                {
                    // Bugfix 2011-05-31: We are better off with using the MAC ID for module retrieval instead of using the id.
                    // Need for sorting the update list by network by Valnelix (update.exe process), alas wrong order.
                    // Also possible error for using the Converted database (id starts from one, nother later, id 6 may contain the module instead of the module with id 1).
                    PWModule firmwarenode = PWModule.GetByAddress(update.Attributes["MACID"].InnerText);

                    // An update is accepted only if the MAC lookup found a stored module, its Type
                    // equals the response's Type, and the module has no update yet, so the first
                    // NodeUpdate for a module wins.
                    if (firmwarenode.Id != 0 && firmwarenode.Type == int.Parse(update.Attributes["Type"].InnerText) && !_firmwareupdates.ContainsKey(firmwarenode))
                    {
                        FirmwareUpdate firmwareupdate = new FirmwareUpdate(firmwarenode, update.Attributes["HWVersion"].InnerText, update.Attributes["NewFWVersion"].InnerText, StripName(firmwareFile), int.Parse(update.Attributes["FileSize"].InnerText));

                        _firmwareupdates.Add(firmwarenode, firmwareupdate);

                        // Several modules that share one image add its file node only once, so
                        // DownloadFirmware fetches each file a single time.
                        if (!firmwareFiles.Contains(firmwareFile))
                        {
                            firmwareFiles.Add(firmwareFile);
                            _updateFiles.Add(update);
                        }
                    }
                }
            }

            // Firmware is returned whenever the response listed at least one NodeUpdate, even if
            // every entry was rejected.
            return PWEnum.UpdateType.Firmware;
        }

        public static bool CheckLicenseHash()
        {
            // Creates a license on first use, so License is never null after this; the result is
            // true only when the license carries a non-empty hash.
            if (License == null)
                License = new PWLicense();

            return License.hash != "";
        }

        public static bool SendPersonalInfo(bool isUpdate)
        {
            PWClassObject.FlushStorageCache("SendPersonalInfo()");

            if (!CheckLicenseHash())
                return false;

            string url = PWSettings.ValidationUrl;

            // When offline, one validation attempt checks for a connection; if it is still offline
            // the call returns true without registering.
            if (!License.HasInternetConnection)
            {
                License.Validate(url);
                if (!License.HasInternetConnection)
                    return true;
            }

            // AddXMLExtraInfo supplies the PersonalInfo and Nodes sections; the action name is
            // Update or Registration.
            if (!License.Register(url, AddXMLExtraInfo, isUpdate ? "Update" : "Registration"))
            {
                // Code 99, or Validation code 4, returns false without an exception; any other
                // failure throws with the registererror_ key and the license's code.
                if (License.ErrorCode == 99 || (License.ErrorType == "Validation" && License.ErrorCode == 4))
                    return false;

                throw new PWPortalException(License.ErrorCode, "{" + "registererror_" + License.ErrorCode + "}");
            }

            return true;
        }

        public static void SetupProxy()
        {
            try
            {
                // Any failure while reading or casting the manual values, or in Http.SetupProxy
                // with them, turns manual mode off and falls back to the default proxy.
                if ((bool)PWSettings.ProxySettings["manual"])
                    Http.SetupProxy(PWSettings.ProxySettings["address"].ToString(),
                                    (int)PWSettings.ProxySettings["port"],
                                    PWSettings.ProxySettings["user"].ToString(),
                                    PWSettings.ProxySettings["password"].ToString());
                else
                    Http.SetupProxy();
            }
            catch (Exception)
            {
                PWSettings.ProxySettings["manual"] = false;
                Http.SetupProxy();
            }
        }

        public static void DownloadFile(string url, string outfile)
        {
            // Uses HttpDownload's parameterless constructor, unlike DownloadFirmware, which passes
            // a null indicator.
            HttpDownload http = new HttpDownload();
            http.Download(url, outfile);
        }

        internal static XmlElement CreateMetaStructure(XmlElement parent)
        {
            // Adds a MetaInfo element with one Count attribute for each stored object type and
            // each relation table. Relation counts come from GetAllRelationRowCount for each type
            // pair, and log counts from PWDataObject.Count with a null filter.
            IList<PWAppliance> appliances = PWAppliance.List;

            XmlElement metaInfo = XmlEditor.CreateChildElement(parent, "MetaInfo");
            XmlElement countElement = XmlEditor.AddChildElement(metaInfo, "Appliances");
            XmlEditor.AddAttribute(countElement, "Count", appliances.Count.ToString());

            countElement = XmlEditor.AddChildElement(metaInfo, "Modules");
            XmlEditor.AddAttribute(countElement, "Count", PWModule.Count.ToString());

            countElement = XmlEditor.AddChildElement(metaInfo, "Networks");
            XmlEditor.AddAttribute(countElement, "Count", PWNetwork.Count.ToString());

            countElement = XmlEditor.AddChildElement(metaInfo, "Groups");
            XmlEditor.AddAttribute(countElement, "Count", PWGroup.Count.ToString());

            countElement = XmlEditor.AddChildElement(metaInfo, "Rooms");
            XmlEditor.AddAttribute(countElement, "Count", PWRoom.Count.ToString());

            countElement = XmlEditor.AddChildElement(metaInfo, "Schedules");
            XmlEditor.AddAttribute(countElement, "Count", PWSchedule.Count.ToString());

            countElement = XmlEditor.AddChildElement(metaInfo, "ScheduleItem");
            XmlEditor.AddAttribute(countElement, "Count", PWScheduleItem.Count.ToString());

            countElement = XmlEditor.AddChildElement(metaInfo, "Tariffs");
            XmlEditor.AddAttribute(countElement, "Count", PWTariff.Count.ToString());

            countElement = XmlEditor.AddChildElement(metaInfo, "Triggers");
            XmlEditor.AddAttribute(countElement, "Count", PWTrigger.Count.ToString());

            countElement = XmlEditor.AddChildElement(metaInfo, "Appliance_ScheduleItem");
            XmlEditor.AddAttribute(countElement, "Count", PWClassObject.GetAllRelationRowCount(typeof(PWAppliance), typeof(PWScheduleItem)).ToString());

            countElement = XmlEditor.AddChildElement(metaInfo, "Group_Appliance");
            XmlEditor.AddAttribute(countElement, "Count", PWClassObject.GetAllRelationRowCount(typeof(PWGroup), typeof(PWAppliance)).ToString());

            countElement = XmlEditor.AddChildElement(metaInfo, "Group_ScheduleItem");
            XmlEditor.AddAttribute(countElement, "Count", PWClassObject.GetAllRelationRowCount(typeof(PWGroup), typeof(PWScheduleItem)).ToString());

            countElement = XmlEditor.AddChildElement(metaInfo, "Group_Trigger");
            XmlEditor.AddAttribute(countElement, "Count", PWClassObject.GetAllRelationRowCount(typeof(PWGroup), typeof(PWTrigger)).ToString());

            countElement = XmlEditor.AddChildElement(metaInfo, "Module_Appliance");
            XmlEditor.AddAttribute(countElement, "Count", PWClassObject.GetAllRelationRowCount(typeof(PWModule), typeof(PWAppliance)).ToString());

            countElement = XmlEditor.AddChildElement(metaInfo, "Module_Trigger");
            XmlEditor.AddAttribute(countElement, "Count", PWClassObject.GetAllRelationRowCount(typeof(PWModule), typeof(PWTrigger)).ToString());

            countElement = XmlEditor.AddChildElement(metaInfo, "Network_Module");
            XmlEditor.AddAttribute(countElement, "Count", PWClassObject.GetAllRelationRowCount(typeof(PWNetwork), typeof(PWModule)).ToString());

            countElement = XmlEditor.AddChildElement(metaInfo, "Room_Appliance");
            XmlEditor.AddAttribute(countElement, "Count", PWClassObject.GetAllRelationRowCount(typeof(PWRoom), typeof(PWAppliance)).ToString());

            countElement = XmlEditor.AddChildElement(metaInfo, "Room_Module");
            XmlEditor.AddAttribute(countElement, "Count", PWClassObject.GetAllRelationRowCount(typeof(PWRoom), typeof(PWModule)).ToString());

            countElement = XmlEditor.AddChildElement(metaInfo, "Schedule_ScheduleItem");
            XmlEditor.AddAttribute(countElement, "Count", PWClassObject.GetAllRelationRowCount(typeof(PWSchedule), typeof(PWScheduleItem)).ToString());

            // NB: Changed counting of PWApplianceLog to increase query speed.
            countElement = XmlEditor.AddChildElement(metaInfo, "Appliance_Log");
            XmlEditor.AddAttribute(countElement, "Count", PWDataObject.Count(typeof(PWApplianceLog), null).ToString());

            countElement = XmlEditor.AddChildElement(metaInfo, "Sense_Log");
            XmlEditor.AddAttribute(countElement, "Count", PWDataObject.Count(typeof(PWSenseLog), null).ToString());

            countElement = XmlEditor.AddChildElement(metaInfo, "Scan_Log");
            XmlEditor.AddAttribute(countElement, "Count", PWDataObject.Count(typeof(PWScanLog), null).ToString());

            return metaInfo;
        }


        /// <summary>
        /// Signature for a handler that gets an upload document and can change maxlines by
        /// reference.
        /// </summary>
        public delegate bool CheckUploadLimitHandler(XmlDocument doc, ref int maxlines);

        private static bool CheckUploadLimit(XmlDocument doc, ref int maxlines)
        {
            return true;
        }
        
        public static bool UploadData()
        {
            return true;
        }

        public static void SendCrashReport(Exception ex)
        {
            // Both crash report methods call License directly, so a license must exist, for
            // example after CheckLicenseHash.
            License.SendCrashReport(PWSettings.UpdateUrl, ex);
        }

        public static void WriteCrashReport(string reportpath, Exception ex)
        {
            License.WriteCrashReport(reportpath, ex);
        }
    }
}
