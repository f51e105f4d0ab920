/*
 * VcpInfo finds and manages FTDI USB virtual COM ports through the Windows registry under HKLM.
 * EnumeratePorts walks the FTDIBUS devices below the Enum subtree chosen by EnumString. It keeps
 * each COM port that also appears in the SerialComm device map and whose friendly name contains
 * "USB Serial". Test, Use and Clear read or change that port's bit in the ComDB bitmap of the COM
 * Name Arbiter. CleanUp syncs that bitmap to the enumerated ports. Rename moves a port to a new
 * number across the device map, the Ports list, the device parameters and the arbiter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;

namespace Valnelix.Util
{
    public class VcpInfo
    {
        /// <summary>
        /// This text is appended after "Enum\". EnumeratePorts expects a FTDIBUS subkey directly
        /// below the resulting key, so set it before calling EnumeratePorts or Rename.
        /// </summary>
        static public string EnumString;

        /// <summary>
        /// Each access to these properties opens a fresh read-only key. The caller owns it and must
        /// close it.
        /// </summary>
        static private RegistryKey EnumKey
        {
            get
            {
                return Registry.LocalMachine.OpenSubKey(
                    @"System\CurrentControlSet\Enum\" + EnumString, false);
            }
        }
        static private RegistryKey PortsKey
        {
            get
            {
                return Registry.LocalMachine.OpenSubKey(
                    @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Ports", false);
            }
        }
        static private RegistryKey DeviceKey
        {
            get
            {
                return Registry.LocalMachine.OpenSubKey(
                        @"Hardware\DeviceMap\SerialComm", false);
            }
        }

        /// <summary>
        /// Never throws: any exception is turned into its message. The result is "OK" only when the
        /// port opened at 119200 baud, no parity, 8 data bits.
        /// </summary>
        public static string TestComPort(string portname)
        {
            try
            {
                System.IO.Ports.SerialPort spp = new System.IO.Ports.SerialPort(portname, 119200, System.IO.Ports.Parity.None, 8);
                spp.Open();
                if (!spp.IsOpen)
                    return "Could not open serial port.";
                spp.Close();
                return "OK";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        public static List<string> GetWorkingPortNames()
        {
            return GetWorkingPortNames(true);
        }

        /// <summary>
        /// Ports come from device-map values whose names contain "\VCP" past the first character.
        /// With dotest, only ports that open are kept, and a failing port is skipped silently. A
        /// registry failure returns whatever was gathered so far, possibly an empty list.
        /// </summary>
        public static List<string> GetWorkingPortNames(bool dotest)
        {
            List<string> res = new List<string>();
            try
            {
                RegistryKey DevKey = DeviceKey;
                string[] keys = DevKey.GetValueNames();
                List<string> vcpports = new List<string>();
                // get VCP keys from device map
                foreach (var s in keys)
                {
                    if (s.IndexOf(@"\VCP") > 0)
                        vcpports.Add(DevKey.GetValue(s).ToString());
                }
                DevKey.Close();
                foreach (var s in vcpports)
                {
                    if (!dotest)
                        res.Add(s);
                    else
                    {
                        try
                        {
                            System.IO.Ports.SerialPort spp = new System.IO.Ports.SerialPort(s, 119200);
                            spp.Open();
                            if (spp.IsOpen)
                            {
                                spp.Close();
                                res.Add(s);
                            }
                            spp.Dispose();
                        }
                        catch (Exception)
                        { }
                    }
                }
            }
            catch (Exception)
            { }
            return res;
        }

        /// <summary>
        /// Returns null when the Enum key or FTDIBUS is missing, or when anything throws. Otherwise
        /// it returns a list, possibly empty. The finally block closes the three keys it opened.
        /// </summary>
        public static List<VcpInfo> EnumeratePorts()
        {
            RegistryKey EnmKey = EnumKey;
            RegistryKey PortKey = PortsKey;
            RegistryKey FTDIKey = null;
            
            try
            {
                if (EnmKey == null)
                    return null;

                FTDIKey = EnmKey.OpenSubKey("FTDIBUS", false);
                if (FTDIKey == null) 
                    return null;

                List<VcpInfo> res = new List<VcpInfo>();
                List<string> addedports = new List<string>();

                string[] keys = FTDIKey.GetSubKeyNames();
                foreach (var k in keys)
                {
                    // Only device instance "0000" of each FTDI device is looked at.
                    RegistryKey rkey = FTDIKey.OpenSubKey(k + @"\0000", false);
                    if (rkey != null)
                    {
                        RegistryKey rpkey = rkey.OpenSubKey("Device Parameters", false);
                        if (rpkey != null)
                        {
                            object portnm = rpkey.GetValue("PortName");
                            rpkey.Close();
                            if (portnm == null)
                                continue;
                            // Names are upper-cased so that duplicates match regardless of case;
                            // the first device claiming a name wins. Names not starting with "COM"
                            // are ignored.
                            string portname = portnm.ToString().ToUpper();
                            if (!addedports.Contains(portname) && portname.StartsWith("COM"))
                            {
                                object frn = rkey.GetValue("FriendlyName");
                                if (PortKey != null && PortKey.GetValue(portname + ":") != null)
                                    PortKey.ToString();
                                // WindowsRegistryName is the port name plus a colon, e.g. "COM5:",
                                // which is the value name Rename looks up in the Ports key.
                                VcpInfo vpi = new VcpInfo(portname.ToString(), frn.ToString(),
                                    @"FTDIBUS\" + k, portname.ToString() + ":");
                                // IsOperational reopens the device map for every candidate,
                                // checking that Windows currently maps a VCP to this name.
                                if (vpi.IsOperational && vpi.FriendlyName.Contains("USB Serial"))
                                {
                                    addedports.Add(portname);
                                    res.Add(vpi);
                                }
                            }
                        }
                        rkey.Close();
                    }
                }
                return res;
            }
            catch
            { }
            finally
            {
                if (FTDIKey != null)
                    FTDIKey.Close();
                if (PortKey != null)
                    PortKey.Close();
                if (EnmKey != null)
                    EnmKey.Close();
            }
            return null;
        }		
		
	    public string Name;
	    public int Number;
	    public string FriendlyName;
	    public string DeviceRegistryPath;
	    public string WindowsRegistryName;

        /// <summary>
        /// Number is the text after the first three characters, so "COM12" gives 12. If that text
        /// does not parse, TryParse leaves Number at 0. A name shorter than three characters makes
        /// Substring throw.
        /// </summary>
        public VcpInfo(string name, string friendlyname, string devpath, string winname)
        {
            this.Name = name;
            int.TryParse(name.Substring(3), out Number);
            this.FriendlyName = friendlyname;
            this.DeviceRegistryPath = devpath;
            this.WindowsRegistryName = winname;
        }

        /// <summary>
        /// Returns false only when the arbiter key cannot be opened for writing. A number past the
        /// end of ComDB leaves the bytes unchanged, but they are still written back and true is
        /// returned.
        /// </summary>
        public static bool Clear(int number)
        {
            RegistryKey regkey = Registry.LocalMachine.OpenSubKey(
                @"System\CurrentControlSet\Control\COM Name Arbiter", true);
            if (regkey == null)
                return false;
            byte[] arb = (byte[])regkey.GetValue("ComDB");
            // Bit (number - 1) % 8 of byte (number - 1) / 8; for port 10 this clears bit 1 of byte 1.
            byte amask = (byte)~(1 << ((byte)((number - 1) % 8)));
            int index = (number - 1) / 8;
            if (index < arb.Length) 
                arb[index] &= amask;
            regkey.SetValue("ComDB", arb, RegistryValueKind.Binary);
            regkey.Close();
            return true;
        }

        public static bool Test(int number)
        {
            RegistryKey regkey = Registry.LocalMachine.OpenSubKey(
                @"System\CurrentControlSet\Control\COM Name Arbiter", false);
            if (regkey == null)
                return false;
            byte[] arb = (byte[])regkey.GetValue("ComDB");
            regkey.Close();
            // Port 1 maps to bit 0 of byte 0 and port 9 to bit 0 of byte 1; a set bit means the
            // number is reserved.
            byte amask = (byte)(1 << ((byte)((number - 1) % 8)));
            int index = (number - 1) / 8;
            // if arb size is < index than this port has not been used before
            return index < arb.Length && (arb[index] & amask) != 0;
        }

        /// <summary>
        /// This sets the port's ComDB bit, the reverse of Clear. The array is never grown, so a
        /// number past its end is not reserved even though true is returned.
        /// </summary>
        public static bool Use(int number)
        {
            RegistryKey regkey = Registry.LocalMachine.OpenSubKey(
                @"System\CurrentControlSet\Control\COM Name Arbiter", true);
            if (regkey == null)
                return false;
            byte[] arb = (byte[])regkey.GetValue("ComDB");
            byte amask = (byte)(1 << ((byte)((number - 1) % 8)));
            int index = (number - 1) / 8;
            if (index < arb.Length)
                arb[index] |= amask;
            regkey.SetValue("ComDB", arb, RegistryValueKind.Binary);
            regkey.Close();
            return true;
        }

        public static void CleanUp()
        {
            // Ports that EnumeratePorts finds keep their ComDB bits reserved.
            List<VcpInfo> pl = EnumeratePorts();
            List<int> check = new List<int>();
            foreach (var v in pl)
                check.Add(v.Number);
            // Ports 1 to 256 cover 32 bytes of ComDB. Every number in this range not held by an
            // enumerated FTDI port is released, including numbers reserved by other devices.
            for (int i = 1; i <= 256; i++)
            {
                if (check.Contains(i))
                    Use(i);
                else
                    Clear(i);
            }
        }

        /// <summary>
        /// True when some device-map value under a "\VCP" name equals Name exactly, using
        /// case-sensitive string equality.
        /// </summary>
        public bool IsOperational
        {
            get
            {
                RegistryKey vcpkey = DeviceKey;
                try
                {
                    string[] keys = vcpkey.GetValueNames();
                    foreach (var s in keys)
                    {
                        if (s.IndexOf(@"\VCP") > 0)
                            if (vcpkey.GetValue(s).ToString() == Name)
                                return true;
                    }
                    vcpkey.Close();
                }
                finally
                {
                    vcpkey.Close();
                }
                return false;
            }
        }

        /// <summary>
        /// The steps run in this order: the device-map value is pointed at the new name, the old
        /// ComDB bit is cleared, and the Ports entry is moved to "COMn:". Then PortName is set
        /// under Device Parameters, ConfigData is rewritten with its current bytes, and the new
        /// ComDB bit is reserved. It needs write access to HKLM, returns true on completion and
        /// lets any failure escape as an exception. Name, Number and the other fields still
        /// describe the old port afterwards.
        /// </summary>
        public bool Rename(int number)
        {
            string newname = @"COM" + number.ToString();
            RegistryKey vcpkey = Registry.LocalMachine.OpenSubKey(
                        @"Hardware\DeviceMap\SerialComm", true);
            string[] keys = vcpkey.GetValueNames();
            foreach (var s in keys)
            {
                if (s.IndexOf(@"\VCP") > 0)
                {
                    if (vcpkey.GetValue(s).ToString() == Name)
                        vcpkey.SetValue(s, newname);
                }
            }
            vcpkey.Close();
            // This uses the old Number, since the instance fields are never updated.
            Clear(this.Number);

            RegistryKey PortKey = Registry.LocalMachine.OpenSubKey(
                    @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Ports", true);
            object pitem = PortKey.GetValue(WindowsRegistryName);
            if (pitem != null)
            {
                // The value is copied to the new name before the old one is deleted, so the entry
                // exists under one of the two names at every step.
                PortKey.SetValue(newname+":", pitem);
                PortKey.DeleteValue(WindowsRegistryName);
            }
            RegistryKey EnmKey = EnumKey;
            vcpkey = EnmKey.OpenSubKey(DeviceRegistryPath+@"\0000\Device Parameters", true);
            vcpkey.SetValue("PortName", newname);
            byte[] data = (byte[])vcpkey.GetValue("ConfigData");
            vcpkey.SetValue("ConfigData", data);
            vcpkey.Close();
            EnmKey.Close();
            PortKey.Close();
            VcpInfo.Use(number);
            return true;
        }

    }
}
