/*
 * Edits one Ethernet device on a wizard page: on show, the model list is rebuilt from the module
 * settings document and the fields are filled from CurrentDevice. Save validates the fields,
 * writes them back into CurrentDevice and stores it in the meters document. Only a successful save
 * returns to the previous page. Choosing a model, or leaving the host or port box, can regenerate
 * the device name as Model@Host:Port. Test pings the host and then opens and closes a Modbus TCP
 * connection.
 */
using System;
using System.Windows.Forms;
using Valnelix.UI.Wizard.Controls;
using System.ComponentModel;
using Valnelix.UI;
using Valnelix.ExternalDevices.Helpers;
using Valnelix.ExternalDevices.Systems;
using Valnelix.ExternalDevices.Systems.Modbus;
using Valnelix.ExternalDevices.Generic.Ethernet;
using Valnelix.UI.Controls;
using Valnelix.UI.Wizard.Forms;
using System.Text.RegularExpressions;

namespace LanmeNex.Pages
{
    public partial class EthernetModulePage : MeterWizardPage
    {
        /// <summary>
        /// Connection from the most recent Test. It is kept so the next Test can disconnect it if
        /// it is still connected.
        /// </summary>
        private EthernetModule _device = null;

        public EthernetModulePage()
        {
            InitializeComponent();
        }

        private void EthernetModulePage_OnShow(object sender, PageHandledEventArgs e)
        {
            if (Visible)
            {
                Wizard.EnabledNavigationButtons = WizardForm.NavigationButtons.Forward |
                    WizardForm.NavigationButtons.Back;

	            // The list must be filled first, because UpdateFields selects the matching item
	            // from cbModel.Items.
	            BuildList();
			    UpdateFields(CurrentDevice);
			}
        }

        private void btSave_Click(object sender, EventArgs e)
        {
            // Stays on the page when SaveFields returns false; the reason has already been shown
            // in a message box.
            if (SaveFields(CurrentDevice)) Wizard.GoBack();
        }

        internal void UpdateFields(EthernetDevice setting)
        {
            if (setting == null)
            {
                // With no device, the page edits a fresh one, which also becomes CurrentDevice.
                setting = new EthernetDevice("");
            }
            CurrentDevice = setting;

	        if (string.IsNullOrEmpty(setting.Name) && !string.IsNullOrEmpty(setting.Model) && !string.IsNullOrEmpty(setting.Host))
		        setting.Name = string.Format("{0}@{1}:{2}", setting.Model, setting.Host, setting.Port);

            tbName.Text = setting.Name;

	        // A model found by its Guid in the settings document overrides the stored model name.
	        var settings = setting.ModelGuid == null ? null : WizardUtils.GetEthernetSettingByGUId(ModuleSettingsXmlDoc, setting.ModelGuid);
	        if(settings != null) setting.Model = settings.Name;

	        // Spaces and hyphens are ignored when matching, so a stored "TCP-Module 2" matches a
	        // list entry "TCP Module2".
	        var model = setting.Model.Replace(" ", "").Replace("-", "");

	        foreach (var item in cbModel.Items)
	        {
				settings = item as EthernetSettings;
				if (settings == null)
				{
					continue;
				}
				var cbItem = settings.Name.Replace(" ", "").Replace("-", "");

				// The first item that matches either by Guid or by normalized name is selected. If
				// none matches, the previous selection is left as it is.
				if (settings.Guid == setting.ModelGuid || (cbItem == model))
				{
					cbModel.SelectedItem = item;
					break;
				}
	        }

	        tbHost.Text = setting.Host;
            tbPort.Value = setting.Port;
            tbTimeOut.Value = setting.SocketTimeout;
            tbRemarks.Text = setting.Remarks;

	        cbModel.Focus();
        }

        internal bool SaveFields(EthernetDevice setting)
        {
            if (setting == null)
            {
                return false;
            }
            try
            {
	            // Checks run in the order model, host, port, time-out. The device is changed field
	            // by field, so a later failure leaves the earlier fields already written.
	            var deviceSettings = cbModel.SelectedItem as EthernetSettings;
	            if (deviceSettings == null)
	            {
		            PWMessageBox.Show(this, _F("{'{0}' is invalid or empty.}", _T("{Model / Type}")), MessageBoxButtons.OK, MessageBoxIcon.Hand);
	                return false;
	            }
				setting.Model = deviceSettings.Model;
				setting.ModelGuid = deviceSettings.Guid;

                if (tbHost.Text == "")
                {
                    PWMessageBox.Show(this, _F("{'{0}' is invalid or empty.}", _T("{Host}")), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return false;
                }
                setting.Host = tbHost.Text;

                try
                {
                    // Any exception while reading the number box is reported as an invalid port.
                    setting.Port = (int)tbPort.Value;
                }
                catch
                {
                    PWMessageBox.Show(this, _F("{'{0}' is invalid or empty.}", _T("{Port}")), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return false;
                }

                try
                {
                    setting.SocketTimeout = (int)tbTimeOut.Value;
                }
                catch
                {
                    PWMessageBox.Show(this, _F("{'{0}' is invalid or empty.}", _T("{Time-out}")), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return false;
                }

                // Only an empty name box is generated. Otherwise the typed name keeps just
                // letters, digits and _ , . - @ :, so "Meter #1" becomes "Meter1".
                if (string.IsNullOrEmpty(tbName.Text)) 
	                setting.Name = string.Format("{0}@{1}:{2}", setting.Model, setting.Host, setting.Port);
                else
					setting.Name = Regex.Replace(tbName.Text, @"[^a-zA-Z0-9_\,\.\-\@\:]", "");
	            // Any exception not caught by a field check, including one from this store, is
	            // swallowed, and the method returns false without a message.
	            WizardUtils.SetEthernetDeviceElement(setting, MetersXmlDoc);
                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }

        private void BuildList()
        {
            cbModel.Items.Clear();
            // With Name displayed and Guid as the value, UpdateFields can match items either way.
            cbModel.DisplayMember = "Name";
            cbModel.ValueMember = "Guid";
            foreach (var setting in WizardUtils.GetEthernetSettings(ModuleSettingsXmlDoc))
	        {
				if (setting == null)
				{
					continue;
				}
	            cbModel.Items.Add(setting);
	        }
        }

        private void btEditTypes_Click(object sender, EventArgs e)
        {
	        // The selection may be null; it is handed to the type page through
	        // CurrentEthernetSetting.
	        CurrentEthernetSetting = cbModel.SelectedItem as EthernetSettings;
            Wizard.GotoPage("EthernetModuleTypePage");
        }

        private void EthernetModulePage_BeforePreviousPage(object sender, CancelEventArgs e)
        {
        }

		private void cbModel_SelectedIndexChanged(object sender, EventArgs e)
		{
			var settings = cbModel.SelectedItem as EthernetSettings;
			if (settings == null)
			{
				// With no valid selection, the model is cleared on the device itself, without
				// waiting for a save.
				CurrentDevice.Model = "";
				return;
			}
			
			// Fills the name only when it is empty and a host has been typed. For example, "TCP
			// Module", host "plc1" and port 502 give "TCPModule@plc1:502", because the regex drops
			// the space.
			if (tbName.Text.Length == 0 && tbHost.Text.Length > 0)
				tbName.Text = Regex.Replace(string.Format("{0}@{1}:{2}", settings.Name, tbHost.Text, tbPort.Value), @"[^a-zA-Z0-9_\,\.\-\@\:]", "");

			CurrentDevice.Model = settings.Name;
		}

		private void tbHost_Leave(object sender, EventArgs e)
		{
			var settings = cbModel.SelectedItem as EthernetSettings;
			// Also runs when leaving the port box. A name containing both "@" and ":" is treated
			// as generated and rebuilt, so it follows changes to the host or port.
			if (settings != null && ((tbName.Text.Length == 0 && tbHost.Text.Length > 0) || (tbName.Text.Contains("@") && tbName.Text.Contains(":"))))
				tbName.Text = Regex.Replace(string.Format("{0}@{1}:{2}", settings.Name, tbHost.Text, tbPort.Value), @"[^a-zA-Z0-9_\,\.\-\@\:]", "");
		}

		private void btTest_Click(object sender, EventArgs e)
		{
			Test();
		}

		private void Test()
		{
			var ethernetSettings = cbModel.SelectedItem as EthernetSettings;
			if(ethernetSettings == null) return;

			try
			{
				if (_device != null && _device.IsConnected)
				{
					_device.Disconnect();
				}

				var device = CurrentDevice;
				if(device == null) return;

				var model = ethernetSettings.Name.ToLower();

                // The ping runs first, so an unreachable host gives a short message instead of a
                // connection error.
                if (!Valnelix.Util.Tcp.Ping(tbHost.Text))
                {
                    PWMessageBox.Show(Wizard, _F("{Host '{0}' did not respond.}", tbHost.Text), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return;
                }

                _device = new ModbusDevice("%TMP%", tbHost.Text, (int) tbPort.Value);
				// The connection is only opened and closed again; reaching the message below means
				// the TCP connect succeeded.
				_device.ConnectTcp();
				_device.Disconnect();

				PWMessageBox.Show(Wizard, _F("{Connection successful with host '{0}' on port {1}}", tbHost.Text, tbPort.Text), MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
			catch (Exception ex)
			{
				PWMessageBox.Show(Wizard, _F("{Error:\n{0}}", ex.Message), MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
		}

		private void tmTestTimer_Tick(object sender, EventArgs e)
		{
		}
    }

}
