/*
 * Finds usable local IPv4 addresses and converts between text and uppercase hex.
 * GetLocalIPAddresses keeps non-loopback IPv4 unicast addresses of adapters that are up, not
 * receive-only and multicast-capable, and only if a UDP socket can bind to them. The hexify
 * overloads write each char or byte as hex, and dehexify reads hex back two digits at a time.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using Valnelix.Settings;
using Valnelix.Debug;

namespace Valnelix.IO.Remote
{
    public static class Util
    {
        public static List<IPAddress> GetLocalIPAddresses()
        {
            List<IPAddress> localips = new List<IPAddress>();
            NetworkInterface[] adapters = NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface adapter in adapters)
            {
                try
                {
                    // An adapter that fails any of these tests adds nothing to the list, whatever
                    // addresses it has.
                    if (adapter.IsReceiveOnly || !adapter.SupportsMulticast || adapter.OperationalStatus != OperationalStatus.Up)
                    {
                        continue;
                    }

                    IPInterfaceProperties properties = adapter.GetIPProperties();
                    foreach (UnicastIPAddressInformation ip in properties.UnicastAddresses)
                    {
                        // The first-byte test drops every 127.x.x.x loopback address;
                        // AddressFamily limits the result to IPv4.
                        if (!ip.Address.IsIPv6LinkLocal && ip.Address.AddressFamily == AddressFamily.InterNetwork && ip.Address.GetAddressBytes()[0] != 127)
                        {
                            try
                            {
                                // Binding to port 0 lets the system choose any free port, so the
                                // bind tests only whether the address itself can be used; if it
                                // throws, the address is skipped.
                                Socket testsocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                                testsocket.Bind(new IPEndPoint(ip.Address, 0));
                                testsocket.Close();
                            }
                            catch (Exception) { System.Diagnostics.Trace.WriteLine(string.Format("Found interface {0}, but not unusable", ip.Address.ToString())); continue; }
                            localips.Add(ip.Address);
                            System.Diagnostics.Trace.WriteLine(string.Format("Found interface {0}", ip.Address.ToString()));
                        }
                    }
                }
                catch (Exception e)
                {
                    // An exception here stops only the rest of this adapter's addresses; the outer
                    // loop goes on with the next adapter.
                    if (PWSettings.TraceToWindow)
                    {
                        Tracing.Trace("PWAnnounce", " --- ", e.Message);
                    }

                    System.Diagnostics.Trace.WriteLine(string.Format("Get IP-Address: {0}", e.Message));
                }
            }

            return localips;
        }

        // Converts Ascii to hex
        public static string hexify(string asciiString)
        {

            string hexed = "";
            foreach (char c in asciiString)
            {
                int tmp = c;
                // X2 sets a minimum of two digits, so 'A' (65) gives "41", but a char above 255,
                // such as 0x100, gives "100".
                hexed += String.Format("{0:X2}", Convert.ToUInt32(tmp.ToString()));
            }

            return hexed;

        }

        public static string hexify(char[] asciichars)
        {

            string hexed = "";
            foreach (char c in asciichars)
            {
                int tmp = c;
                hexed += String.Format("{0:X2}", Convert.ToUInt32(tmp.ToString()));
            }

            return hexed;

        }

        public static string hexify(byte[] binary)
        {

            string hexed = "";
            foreach (byte c in binary)
            {
                // Each byte gives exactly two digits, so {10, 255} gives "0AFF".
                hexed += String.Format("{0:X2}", c);
            }

            return hexed;
        }


        // Converts hex to Ascii
        public static string dehexify(string hexmsg)
        {
            string ascii = "";
            string ch = "";
            try
            {
                // Each pass takes two characters, so an odd last character is dropped: "41A" gives
                // "A".
                while (hexmsg.Length >= 2)
                {
                    ch = hexmsg.Substring(0, 2);
                    // A pair that is not hex, or a null input, throws; the catch then makes the
                    // whole result null rather than a partial string.
                    uint tmp = System.Convert.ToUInt32(ch, 16);
                    ascii += System.Convert.ToChar(tmp);
                    hexmsg = hexmsg.Substring(2, hexmsg.Length - 2);
                }
                return ascii;
            }
            catch (Exception) { }
            return null;
        }
    }
}
