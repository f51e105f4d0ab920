using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Valnelix.Util;

namespace NorlaVan
{
	/// <summary>
	/// The flash log of one module. The blocks from Start on (Count of them) are handed to Core's
	/// log thread; each batch it receives lands in Module.ReceivedLogEntries and is listed here,
	/// one row per record.
	/// </summary>
	internal partial class LogDump : Form
	{
		internal Module Module { get; private set; }

		internal LogDump(Module mod)
		{
			InitializeComponent();
			Module = mod;
			Text = string.Format("Log data {0}", mod.Name);
			// The last ten blocks up to the one being written now.
			udStart.Value = Math.Max(0, mod.LogIndex - 9);
			udCount.Value = Math.Max(1, mod.LogIndex - (int)udStart.Value + 1);
		}

		private void LogDump_Load(object sender, EventArgs e)
		{
			btRead_Click(sender, e);
		}

		private void btRead_Click(object sender, EventArgs e)
		{
			Core.AddLogModule(Module, (int)udStart.Value, (int)udCount.Value);
			Core.StartNodeLogThread();
		}

		private void tmLog_Tick(object sender, EventArgs e)
		{
			List<LogEntry> batch;
			while (true)
			{
				lock (Module.ReceivedLogEntries)
				{
					if (Module.ReceivedLogEntries.Count == 0) break;
					batch = Module.ReceivedLogEntries.Dequeue();
				}
				foreach (LogEntry entry in batch)
				{
					ListViewItem item = lvLog.Items.Add(entry.blocknr.ToString());
					item.SubItems.Add(entry.address.ToString());
					item.SubItems.Add(entry.timestamp == DateTime.MinValue ? "" : PWFormat.ISODateTimeString(entry.timestamp));
					item.SubItems.Add(entry.Text);
					item.SubItems.Add(entry.suspicious ? "!" : "");
				}
			}
		}

		/// <summary>
		/// Blocks not read yet are dropped from the log thread's queue.
		/// </summary>
		private void LogDump_FormClosed(object sender, FormClosedEventArgs e)
		{
			Core.AddLogModule(Module, -1, 0);
		}
	}
}
