/*
 * Provides the script's System object, a static module whose Member method answers property and
 * method names. Settings live in one shared static array. InitOnce fills it from configuration
 * entries prefixed "settings.", and AddSetting extends it. Other members read the calling
 * expression's parser, the process environment, the network stack or the clock. Names not handled
 * here go to the base class.
 */
#region Using directives

using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;

using Valnelix.Net.PTE.Parser;
using Valnelix.Util;

#endregion

namespace Valnelix.Net.PTE.Objects {
	public class PWSystem : PWStatic {
		// Module interface

		public static void Init() { }

		public static void InitOnce(Hashtable inisettings) {
			_inisettings = inisettings;
			_settings = new PWArray(10);

			if (_inisettings != null)
				foreach (DictionaryEntry de in _inisettings) {
					// The prefix match ignores case, and the nine-character prefix is cut off, so
					// "Settings.Theme" is stored as "Theme".
					if (de.Key.ToString().ToLower().StartsWith("settings.")) {
						_settings.Set(de.Key.ToString().Substring(9), de.Value.ToString());
					}
				}
			_settings.Info.IsAssignable = false;
		}

		public static void AddSetting(string name, string value) {
			// Lazy initialization lets settings be added without InitOnce. A later InitOnce call
			// builds a new array and drops them.
			if (_settings == null) InitOnce(null);
			_settings.Set(name, value);
		}

		public override object Member(PteExpression expr, string name) {

			string nme = _type.Name + '.' + name;

			switch (name) {
				// property
				case "blocks":
					return expr.Parser.Blocks;
				// property accesible
				case "compatibility": {
					var val = expr.Expect1Arg(_type.Name + '.' + name, typeof(PWString)) as IPWValue;
					// Only "emptyelement" is known. Any other mode breaks out, and the method ends
					// by returning false.
					switch (val.ToString().ToLower()) {
						case "emptyelement":
							return expr.Parser.EmptyArrayElement;

					}
				}
				break;

				case "setcompatibility": {
					string mode;
					// A mode string and a bool are both required, and the result tells whether the
					// mode was recognized.
					var pars = expr.ExpectArgs(_type.Name + '.' + name, new[] { typeof(PWString), typeof(PWBool) }, 2);
					switch (mode = pars[0].Value.ToString().ToLower()) {
						case "emptyelement":
							expr.Parser.EmptyArrayElement = (bool)pars[1].Value;
							return true;

						default: 
							return false;
					}
				}
				// property
				case "date":
					// Keeps the leading ten characters of today's formatted midnight. The time
					// member keeps the text from index 11 onward of the current moment.
					return PWFormat.ISODateTimeString(DateTime.Today).Substring(0,10);
				// property
				case "datafolder":
					return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
				// property
				case "envvars": {
						var dict = Environment.GetEnvironmentVariables();
						PWArray arr = new PWArray(dict.Count);
						foreach (DictionaryEntry de in dict) {
							arr[de.Key.ToString()] = PWObject.Box(de.Value); 
						}
						return arr;
					}

				case "evaluate": {
					var val = expr.Expect1Arg(_type.Name + '.' + name, typeof(PWString)) as IPWValue;
					// The string argument is passed to the calling expression's parser for
					// evaluation.
					return expr.Parser.Evaluate(0, val.ToString());
				}

				// method
				case "execute": {
					// Needs a program name and optionally accepts arguments and a third string.
					// The value returned by StartInThread goes back to the script unchanged.
					PWArray pars = expr.ExpectArgs(nme, new[] { typeof(PWString), typeof(PWString), typeof(PWString) }, 1);
					string proc = pars[0].ToString();
					string args = pars.Count > 1 ? pars[1].ToString() : null;
					PWProcess pr = new PWProcess(proc, args, pars.Count > 2 ? pars[2].ToString() : null);
					return pr.StartInThread();
				}

				// Property
				case "lanadapters": {
					var adapters = NetworkInterface.GetAllNetworkInterfaces();

					var alist = new PWArray(adapters.Length);

					foreach (var adapter in adapters) {
						// Receive-only adapters are skipped, as are adapters without a six-byte
						// physical address.
						if (adapter.IsReceiveOnly)
							continue;

						// A failure while reading an adapter drops only that adapter. The inner
						// catch below instead keeps the adapter with whatever fields were set
						// before the failure.
						try {
							var adprops = adapter.GetIPProperties();
							var ip4 = adprops.GetIPv4Properties();
							var m = adapter.GetPhysicalAddress().GetAddressBytes();
							if (m.Length != 6)
								continue;

							var ad = new PWArray();
							ad["MACAddress"] = PWObject.Box(string.Format("{0:x2}:{1:x2}:{2:x2}:{3:x2}:{4:x2}:{5:x2}", m[0],m[1],m[2],m[3],m[4],m[5]));
							ad["Status"] = PWObject.Box(adapter.OperationalStatus.ToString());
							ad["Name"] = PWObject.Box(adapter.Name);
							ad["Description"] = PWObject.Box(adapter.Description);
							ad["Type"] = PWObject.Box(adapter.NetworkInterfaceType.ToString());

							try {
								// When an adapter has several IPv4 addresses, each one overwrites
								// the previous fields, so the last one wins.
								foreach (var addr in adprops.UnicastAddresses) {
									m = addr.Address.GetAddressBytes();
									switch (addr.Address.AddressFamily) {
										case System.Net.Sockets.AddressFamily.InterNetwork:
											ad["IPAddress"] = PWObject.Box(string.Format("{0}.{1}.{2}.{3}", m[0], m[1], m[2], m[3]));
											m = addr.IPv4Mask.GetAddressBytes();
											ad["IPMask"] = PWObject.Box(string.Format("{0}.{1}.{2}.{3}", m[0], m[1], m[2], m[3]));
											// Reads the first IPv4 gateway; an adapter with none
											// gets no Gateway field.
											foreach (var gw in adprops.GatewayAddresses) {
												if (gw.Address.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork)
													continue;
												m = gw.Address.GetAddressBytes();
												ad["Gateway"] = PWObject.Box(string.Format("{0}.{1}.{2}.{3}", m[0], m[1], m[2], m[3]));
												break;
											}
											break;
										case System.Net.Sockets.AddressFamily.InterNetworkV6:
											// Written as sixteen colon-separated two-digit hex
											// bytes.
											ad["IP6Address"] = PWObject.Box(string.Format("{0:x2}:{1:x2}:{2:x2}:{3:x2}:{4:x2}:{5:x2}:{6:x2}:{7:x2}:{8:x2}:{9:x2}:{10:x2}:{11:x2}:{12:x2}:{13:x2}:{14:x2}:{15:x2}", m[0], m[1], m[2], m[3], m[4], m[5], m[6], m[7], m[8], m[9], m[10], m[11], m[12], m[13], m[14], m[15]));
											break;
									}
								}
							}
							catch { }

							alist.Add(ad);
						}
						catch (Exception) {
						}
					}
					return alist;
				}

				case "ipaddresses": {
					string hostname = Dns.GetHostName();
					var ips = Dns.GetHostEntry(hostname).AddressList;

					var arr = new PWArray(ips.Length);
					foreach (var ip in ips) {
						// Only four-byte IPv4 addresses are listed, as dotted text; the host's
						// IPv6 entries are skipped.
						byte[] b = ip.GetAddressBytes();
						if (b.Length == 4)
							arr.Add(string.Format("{0}.{1}.{2}.{3}", b[0],b[1],b[2],b[3]));
					}
					return arr;
				}

				// property
				case "path":
					return expr.Parser.Path;

				case "resettimer": {
					// Accepts no arguments.
					expr.ExpectArgs(_type.Name + '.' + name, new Type[0]);
					expr.Parser.ResetTimer();
					return true;
				}

				// property
				case "settings":
					return _settings;

				// property
				case "time":
					return PWFormat.ISODateTimeString(DateTime.Now).Substring(11);

				// property
				case "tempfolder":
					// Trailing backslashes are removed from the temp path.
					return Path.GetTempPath().TrimEnd(new []{'\\'});

				// property
				case "version":
					return _version;

				default:
					return base.Member(expr, name);

			}
			// Reached only when compatibility gets an unknown mode.
			return false;
		}

		// class

		static Hashtable _inisettings;
		static string _version = "2.22";
		static PWArray _settings;

		/// <summary>
		/// Registers the class under the script name System. Its Name prefixes the member names
		/// passed to ExpectArgs.
		/// </summary>
		static PWObjectType _type = PWObjectType.RegisterType(typeof(PWSystem), "System");
	}
}
