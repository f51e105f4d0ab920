using System;
using System.Drawing;
using System.Windows.Forms;
using Valnelix.Core;
using Valnelix.Settings;
using Valnelix.UI.Forms;

namespace ZaldaTra
{
	/// <summary>
	/// The web server program's window: whether the server runs, its port and its last status, as
	/// PWApplication reports them. Closing it stops the server; Main then unregisters.
	/// </summary>
	public class MainForm : Form
	{
		private Label lbState;
		private Timer tmState;
		private Timer tmHeartBeat;

		public MainForm()
		{
			Text = PWTranslate.T("{ZaldaTra}");
			ClientSize = new Size(320, 64);
			FormBorderStyle = FormBorderStyle.FixedSingle;
			MaximizeBox = false;
			lbState = new Label();
			lbState.Dock = DockStyle.Fill;
			lbState.Padding = new Padding(8);
			Controls.Add(lbState);
			tmState = new Timer();
			tmState.Interval = 1000;
			tmState.Tick += tmState_Tick;
			tmState.Start();
			tmHeartBeat = new Timer();
			tmHeartBeat.Interval = 2000;
			tmHeartBeat.Tick += tmHeartBeat_Tick;
			tmHeartBeat.Start();
			ShowState();
		}

		protected override void OnLoad(EventArgs e)
		{
			SplashForm.Kill();
			base.OnLoad(e);
		}

		private void tmState_Tick(object sender, EventArgs e)
		{
			ShowState();
		}

		/// <summary>
		/// The watchdog's heartbeat; a stop request (PWApplication.StopApplication with the web
		/// server's id, as ZenmeVio and the wizards start) closes the window, which stops the server.
		/// </summary>
		private void tmHeartBeat_Tick(object sender, EventArgs e)
		{
			PWApplication.SetHeartBeat();
			if (PWApplication.StopRequested)
			{
				tmHeartBeat.Stop();
				Close();
			}
		}

		private void ShowState()
		{
			lbState.Text = string.Format("{0}\n{1}: {2}\n{3}",
				PWTranslate.T(PWApplication.WebServerIsRunning ? "{Running}" : "{Stopped}"),
				PWTranslate.T("{Port}"), PWSettings.WebServerSettings["server.port"],
				PWApplication.WebServerStatus);
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			tmState.Stop();
			tmHeartBeat.Stop();
			PWApplication.StopWebServer();
			base.OnFormClosed(e);
		}
	}
}
