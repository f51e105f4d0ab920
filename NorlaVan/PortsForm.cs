/*
 * Lists the available ports in a details view, refreshes it on load and on every tick of a
 * five-second timer, and hands the double-clicked port back through a static field. Each Port is
 * cached in a static dictionary under its lowercased connection string. Reload finds ports by that
 * key and builds only missing ones. AddToListView finds rows by the port's Name, so repeated
 * reloads update existing rows in place instead of adding duplicates.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Valnelix.Dal;
using Valnelix.IO.Remote;
using Valnelix.Images;
using Valnelix.Settings;
using Valnelix.UI.Controls;
using Valnelix.Util;

namespace NorlaVan
{
	internal partial class PortsForm : Form
	{
        /// <summary>
        /// Null until a row is double-clicked; it keeps its value after the form closes, so callers
        /// can read it then.
        /// </summary>
        internal static Port _selectedPort = null;

		internal PortsForm()
		{
			InitializeComponent();
			lvPorts.LargeImageList = Valnelix.Images.Util.GetImageList(32);
			lvPorts.SmallImageList = Valnelix.Images.Util.GetImageList(20);
			
			// The column Name keys must match the cases in Port.SetColumn, which fills each column
			// by name; column 0 holds the item text.
			lvPorts.Clear();
			lvPorts.View = View.Details;
			lvPorts.Columns.Add("name", "Name", 140, HorizontalAlignment.Left, null);
			lvPorts.Columns.Add("type", "Type", 70, HorizontalAlignment.Left, null);
			lvPorts.Columns.Add("host", "Host", 70, HorizontalAlignment.Left, null);
			lvPorts.Columns.Add("address", "Address", 70, HorizontalAlignment.Left, null);
			lvPorts.Columns.Add("device", "Device", 70, HorizontalAlignment.Left, null);
			lvPorts.Columns.Add("mc", "MC", 100, HorizontalAlignment.Left, null);
			lvPorts.Columns.Add("nc", "NC", 100, HorizontalAlignment.Left, null);
			lvPorts.Columns.Add("status", "Status", 70, HorizontalAlignment.Left, null);
		}

		/// <summary>
		/// Gateways are added first, then COM ports; an already cached Port is reused, so its
		/// Status survives across refreshes.
		/// </summary>
		void Reload()
		{
			Dictionary<string, StretchInfo> stretches = new Dictionary<string, StretchInfo>();

            string test;
            Port p;
            // Find the remote Gateways
            foreach (string net in Core.ReadGatewaysFromdatabase())
            {
                test = net;

                p = Port.Get(test);
                if (p == null) p = new Port(test);
                p.AddToListView(lvPorts);
            }

			// The ports given with /comport, else the working virtual COM ports, as Core.scanPorts
			// scans them.
			foreach (string port in PWSettings.ComPortNames.Count > 0 ? PWSettings.ComPortNames : Valnelix.Util.VcpInfo.GetWorkingPortNames())
			{
				test = port;

				p = Port.Get(test);
				if (p == null) p = new Port(test);
				p.AddToListView(lvPorts);
			}


		}

		private void tmRefresh_Tick(object sender, EventArgs e)
		{
			Reload();
		}

		private void PortsForm_Load(object sender, EventArgs e)
		{
			Reload();
		}

		private void lvPorts_DoubleClick(object sender, EventArgs e)
		{
			if (lvPorts.SelectedItems.Count < 1) return;
            // Tag is set to the owning Port when AddToListView creates the row.
            _selectedPort = (Port) lvPorts.SelectedItems[0].Tag;
			Close();
		}
	}

	internal class Port
	{
		/// <summary>
		/// Keyed by lowercased name; the constructors lock it while replacing an entry, and a later
		/// port with the same key replaces the earlier one.
		/// </summary>
		public static Dictionary<string, Port> List = new Dictionary<string, Port>();
		/// <summary>
		/// Holds ports waiting for an update; Update adds each port at most once.
		/// </summary>
		public static Queue<Port> UpdateList = new Queue<Port>();

		public StretchInfo Info;
		public string Type;
		public string Status = "?";

		public static Port Get(string name)
		{
			Port port;
			return List.TryGetValue(name.ToLower(), out port) ? port : null;
		}

		public static Port Get(StretchInfo sinfo)
		{
			Port port;
			if (!List.TryGetValue(sinfo.Name, out port)) return null;
			port.Info = sinfo;
			return port;
		}

		// Add a port, from the discovery info
		public Port(StretchInfo sinfo)
		{
			Info = sinfo;
			Type = "slp";
			lock (List)
			{
				List.Remove(Info.Name.ToLower());
				List.Add(Info.Name.ToLower(), this);
			}
		}

		// Add a port, from the command line switch "-p"
		// local: com3
		// remote tcp: tcp://user@203.0.113.15:9876|ttyU0
		// remote ssh: ssh://user@gateway.example:22|ttyU0
		public Port(string connectionstring)
		{
			Info = new StretchInfo();

			Type = "slp";
			// Example: "gw=addr|ttyU0" gives Host "gw", IPAddress "addr", Device "/dev/ttyU0", so
			// Name is "gw:/dev/ttyU0".
			Regex regex = new Regex(@"([^=]+)=([^|]+)\|(\w+)");
			Match match = regex.Match(connectionstring);
			if (match.Success)
			{
				Info.Host = match.Groups[1].Value;
				Info.IPAddress = match.Groups[2].Value;
				Info.Device = "/dev/" + match.Groups[3].Value;

			}
			else
			{
				regex = new Regex(@"ssh:\/\/([^@]*)@([^:]*):(\d*)\|*(\w*)");
				match = regex.Match(connectionstring);
				if (match.Success)
				{
					Info.Host = match.Groups[2].Value;
					Info.IPAddress = "";
					if (match.Groups[4].Value.Length > 0) Info.Device = match.Groups[4].Value;
					else Info.Device = "/dev/ttyU0";
				}
				else
				{
					// Anything else counts as a local port, so "com3" gives Device "COM3" and Name
					// "local:COM3".
					Type = "COM";
					Info.Host = "local";
					Info.IPAddress = "";
					Info.Device = connectionstring.ToUpper();
				}
			}
			Info.Name = string.Format("{0}:{1}", Info.Host, Info.Device);

			lock (List)
			{
				List.Remove(connectionstring.ToLower());
				List.Add(connectionstring.ToLower(), this);
			}
		}

		public void Update()
		{
			if (!UpdateList.Contains(this))
				UpdateList.Enqueue(this);
		}

		/// <summary>
		/// Returns "" for an unknown column name, and also when reading Info throws.
		/// </summary>
		private string SetColumn(string col)
		{
			string result = "";
			try
			{
				switch (col)
				{
					case "name": result = Info.Name; break;
					case "address": result = Info.IPAddress; break;
					case "type": result = Type; break;
					case "host": result = Info.Host; break;
					case "device": result = Info.ConnectionString; break;
					case "status": result = Status; break;
					case "mc": result = Info.MCMac; break;
					case "nc": result = Info.NCMac; break;
				}
			}
			catch (Exception)
			{
			}
			return result;
		}

		public ListViewItem AddToListView(PWListView lv)
		{
			lock (this)
			{
				string ikey = Valnelix.Images.Util.MakeStatusIcon(lv.SmallImageList, "type_0", PWEnum.SwitchState.Off, Info.IsInUse);

				ListViewItem item;
				// Rows are looked up by Info.Name, so ports with equal names share one row.
				if (lv.Items.ContainsKey(Info.Name))
				{
					item = lv.Items[Info.Name];
					if (item.ImageKey != ikey)
						item.ImageKey = ikey;
				}
				else
				{
					item = lv.AddItem(null, null, Info.Name, ikey);
					item.Name = Info.Name;
					item.Tag = this;
				}

				// On a new row the subitems are added in column order, so each one lines up with
				// its column; later passes find them by name and only change their text.
				foreach (ColumnHeader col in item.ListView.Columns)
				{
					if (col.Index == 0) continue;
					string cname = SetColumn(col.Name) ?? "";
					if (item.SubItems.ContainsKey(col.Name)) item.SubItems[col.Name].Text = cname;
					else
					{
						ListViewItem.ListViewSubItem subitem = item.SubItems.Add(cname);
						subitem.Name = col.Name;
					}
				}
				return item;
			}
		}
	}
}
