/*
 * Edits one Modbus meter record inside a wizard. When the page is shown, it rebuilds its model,
 * meter-type and gateway lists from the settings and meters XML documents, then loads CurrentMeter
 * into the controls. Save validates the name, model and bus address, files the meter under the
 * chosen gateway or ModulelessMeters, rewrites the affected XML elements and steps back. Test
 * pings the chosen gateway and opens a temporary connection that requests the energy and power
 * registers. The response handler stores formatted readings in two string fields, and one timer
 * tick copies them into the result panel and disconnects. BuildList must run before UpdateFields,
 * because UpdateFields selects entries from the lists BuildList fills.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Xml.XPath;

using Valnelix.ExternalDevices;
using Valnelix.ExternalDevices.Systems.Modbus;
using Valnelix.ExternalDevices.Generic.Ethernet;
using Valnelix.ExternalDevices.Protocols.ModBus;
using Valnelix.ExternalDevices.Helpers;
using Valnelix.UI;
using Valnelix.UI.Controls;
using Valnelix.Util;

namespace LanmeNex.Pages
{
	/// <summary>
	/// Wizard page that edits one Modbus meter, can test it live through its gateway, and saves it
	/// under that gateway in the meters document.
	/// </summary>
	public class ModbusMeterPage : MeterWizardPage
	{
		#region fields

		/// <summary>
		/// Connection for the latest test, created anew on each run. It is kept so that the next
		/// test and the timer tick can detach and disconnect it.
		/// </summary>
		ModbusDevice _device = null;
		/// <summary>
		/// Latest formatted readings, written by device_ResponseParsed and copied to the controls
		/// by the timer tick. "?" means no reading of that kind has arrived yet.
		/// </summary>
		string _testPower = "?";
		string _testEnergy = "?";

        private PWRtfBox pwRtfBox1;
        private PWImageControl btSave;
        private System.Windows.Forms.TextBox tbRemarks;
        private System.Windows.Forms.Label externalDeviceRemarksLabel;
        private System.Windows.Forms.Label externalDeviceBrandLabel;
        private System.Windows.Forms.Label externalDeviceLabel;
        private System.Windows.Forms.ComboBox cbModel;
        private PWImageControl btTest;
        private PWImageControl btEditTypes;
        private System.Windows.Forms.TextBox tbName;
        private System.Windows.Forms.Label label1;
        private PWTextBox tbAddress;
        private System.Windows.Forms.Label deviceBusAddressLabel;
        private System.Windows.Forms.ComboBox cbEthernetModule;
        private System.Windows.Forms.Label tcpModuleLabel;
        private System.Windows.Forms.TextBox tbEnergyValue;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox tbPowerValue;
        private System.Windows.Forms.Timer tmTestTimer;
        private PWPanel pnResult;
        private PWComboBox cbMeterType;

		#endregion

		#region constructor / destructor

        public ModbusMeterPage()
        {
            InitializeComponent();
        }

		#endregion

        #region events

        private void ModbusMeterPage_OnShow(object sender, Valnelix.UI.Wizard.Controls.PageHandledEventArgs e)
        {
            // OnShow also fires when the page is hidden, and that is when a running test timer is
            // stopped.
            if (Visible)
            {
                // While this page is shown, only Next and Cancel are enabled; leaving it goes
                // through the Save button's GoBack.
                this.Wizard.EnabledNavigationButtons = Valnelix.UI.Wizard.Forms.WizardForm.NavigationButtons.Next | Valnelix.UI.Wizard.Forms.WizardForm.NavigationButtons.Cancel;
                // Lists are refilled before the fields are loaded, because UpdateFields selects
                // items that BuildList adds.
                BuildList();
                this.UpdateFields(CurrentMeter as ModBusDevice);
            }
            else
                tmTestTimer.Stop();
        }

        private void btSave_Click(object sender, EventArgs e)
        {
            // The page goes back only when SaveFields returns true. On a validation error its
            // message has already been shown and the page stays open.
            if (SaveFields(CurrentMeter as ModBusDevice))
                this.Wizard.GoBack();
        }

        #endregion events

        #region public functions

        /// <summary>
        /// Loads a meter into the controls and makes it CurrentMeter. The model, meter-type and
        /// gateway lists must already be filled by BuildList, since every selection here picks from
        /// them.
        /// </summary>
        internal void UpdateFields(ModBusDevice setting)
        {
            ModBusSettings mbSettings;

            if (setting == null)
            {
                // A null meter means a new one: start from an empty ModBusDevice and preselect no
                // gateway.
                setting = new ModBusDevice("");
                // Index 0 is the "- none -" placeholder that BuildList puts first.
                if (cbEthernetModule.Enabled)
                    cbEthernetModule.SelectedIndex = 0;
            }

            // CurrentMeter is set before any model is selected below, because cbModel's
            // SelectedIndexChanged handler writes to CurrentMeter.Model.
            this.CurrentMeter = setting;

            this.tbName.Text = setting.Name;
            // When a model GUID is stored, the name from the settings document replaces the stored
            // model name.
            mbSettings = String.IsNullOrEmpty(setting.ModelGuid) ? null : WizardUtils.GetModBusSettingByGUId(MeterSettingsXmlDoc, setting.ModelGuid);
            if (mbSettings != null) setting.Model = mbSettings.Name;

            // Spaces and hyphens are dropped and case is ignored, so a stored model "ABC-12 X"
            // matches the list entry "abc12x".
            string curSetting = setting.Model.Replace(" ", "").Replace("-", "").ToLower();
            // If no item matches, this loop leaves the model selection as it was.
            foreach (object value in cbModel.Items)
            {
                mbSettings = value as ModBusSettings;
                if (mbSettings == null) continue;
                string comp = mbSettings.Name.Replace(" ", "").Replace("-", "").ToLower();
                // A GUID match or a normalized name match selects the item, and the first item
                // that matches wins.
                if (mbSettings.Guid == setting.ModelGuid || comp == curSetting)
                {
                    cbModel.SelectedItem = value;
                    break;
                } 
            }

            this.cbMeterType.SelectedValue = setting.MeterType;

            // Shown as "0x" plus two lowercase hex digits (address 17 becomes "0x11"), a form
            // GetBusAddress parses back to the same byte.
            this.tbAddress.Text = String.Format("0x{0}", setting.ModBusAddress.ToString("x2"));
            this.tbRemarks.Text = setting.Remarks;

            // This works only if an entry in the list matches the meter's parent. A meter with no
            // parent, or one whose parent is not listed, falls back to index 0.
            cbEthernetModule.SelectedItem = setting.Parent;
            if (cbEthernetModule.SelectedItem == null) cbEthernetModule.SelectedIndex = 0;

            cbModel.Focus();
        }

        /// <summary>
        /// Copies the controls into the meter and writes it into the meters document, returning
        /// true only when every step succeeds. Values are written into the meter as they are
        /// checked, so a later failed check returns false with earlier values, such as the name,
        /// already changed.
        /// </summary>
        internal bool SaveFields(ModBusDevice setting)
        {
            if (setting == null)
                return false;

            try
            {
                // Only letters, digits, underscore, comma, period and hyphen are kept, so "Meter
                // #1" becomes "Meter1". A name that ends up empty is rejected.
                setting.Name = System.Text.RegularExpressions.Regex.Replace(tbName.Text, @"[^a-zA-Z0-9_\,\.\-]", "");
                if (setting.Name == "")
                {
                    PWMessageBox.Show(this, _F("{'{0}' is invalid or empty.}", _T("{Name}")), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                if (cbModel.SelectedItem as ModBusSettings == null)
                {
                    PWMessageBox.Show(this, _F("{'{0}' is invalid or empty.}", _T("{Model / Type}")), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }

                setting.Model = (cbModel.SelectedItem as ModBusSettings).Name;
                setting.ModelGuid = (cbModel.SelectedItem as ModBusSettings).Guid;

                try
                {
                    // GetBusAddress throws for non-numeric text or values above 255, and that case
                    // is reported here as an invalid address.
                    setting.ModBusAddress = GetBusAddress();
                }
                catch
                {
                    PWMessageBox.Show(this, _F("{'{0}' is invalid or empty.}", _T("{Adres}")), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }

                setting.MeterType = cbMeterType.SelectedValue.ToString();

                setting.Remarks = tbRemarks.Text;

                // Index 0 is always the "- none -" placeholder added in BuildList, so choosing it
                // files the meter under ModulelessMeters instead of a gateway.
                var parent = (cbEthernetModule.SelectedIndex > 0) ? (EthernetDevice)cbEthernetModule.SelectedItem : ModulelessMeters;
                // Detach the meter from its current parent and rewrite that parent's XML element
                // first, so a meter moved to another gateway is not left listed under the old one.
                if (setting.Parent != null)
                {
                    setting.Parent.ModBusDevices.Remove(setting);
                    WizardUtils.SetEthernetDeviceElement(setting.Parent, MetersXmlDoc);
                }

                // The new parent is assigned before the meter is added and its element written, so
                // the XML reflects the new ownership.
                setting.Parent = parent;
                // Removing before adding keeps the meter in the list only once when the parent has
                // not changed.
                parent.ModBusDevices.Remove(setting);
                parent.ModBusDevices.Add(setting);
                WizardUtils.SetEthernetDeviceElement((EthernetDevice)parent, MetersXmlDoc);

                return true;
            }
            catch (Exception ex)
            {
                // An exception from any of the writes above is shown here, and false is returned.
                // Changes already made to the meter object are not undone.
                PWMessageBox.Show(this, _F("{Error:\n{0}}", ex.Message), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return false;
        }

        #endregion public functions

        #region private functions

        /// <summary>
        /// Refills the three combo boxes. Models come from the settings document and gateways from
        /// the meters document, and null entries are skipped. This replaces the items the designer
        /// put in cbEthernetModule.
        /// </summary>
        private void BuildList()
        {
            cbModel.Items.Clear();
            cbModel.DisplayMember = "Name";
            cbModel.ValueMember = "Guid";
            foreach (ModBusSettings setting in WizardUtils.GetModBusSettings(MeterSettingsXmlDoc))
            {
                if (setting == null) continue; 

                cbModel.Items.Add(setting);
            }
            cbMeterType.Items.Clear();
            // The first argument is the key that SaveFields stores as MeterType; the second is the
            // translated display text.
            cbMeterType.Items.Add(new PWItem("submeter"    , _T("{submeter}")));
            cbMeterType.Items.Add(new PWItem("emeter", _T("{emeter}")));
            cbMeterType.Items.Add(new PWItem("gmeter", _T("{gmeter}")));
            cbMeterType.Items.Add(new PWItem("wmeter", _T("{wmeter}")));

            cbEthernetModule.Items.Clear();
            cbEthernetModule.DisplayMember = "Name";
            // A new EthernetDevice holding only a translated name serves as the placeholder at
            // index 0. SaveFields and the Test button both treat index 0 as "no gateway".
            cbEthernetModule.Items.Add(new EthernetDevice(_T("{- none -}")));
            foreach (EthernetDevice setting in WizardUtils.GetWizardEthernetDevices(MetersXmlDoc))
            {
                // ModulelessMeters is left out of the list so that it is only reachable through
                // index 0.
                if (setting == null || setting == ModulelessMeters) continue; 
          
                cbEthernetModule.Items.Add(setting);
            }
            // Items.Clear has reset the selection, so setting index 0 fires
            // cbEthernetModule_SelectedIndexChanged. That disables Test and hides the result
            // panel.
            cbEthernetModule.SelectedIndex = 0;
        }

        /// <summary>
        /// CurrentMeterSetting becomes null when no model, or an item that is not a ModBusSettings,
        /// is selected.
        /// </summary>
        private void btEditTypes_Click(object sender, EventArgs e)
        {
            // Hands the selected model to the type page so that page can edit it.
            CurrentMeterSetting = cbModel.SelectedItem as ModBusSettings;
            // The page is found by this name string, so it must match the type page's registered
            // name.
            Wizard.GotoPage("ModbusMeterTypePage");
        }

        private void cbEthernetModule_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Testing needs a real gateway, so it stays disabled while the "- none -" entry is
            // selected.
            btTest.Enabled = cbEthernetModule.SelectedIndex > 0;
            pnResult.Visible = false;
        }

        private void cbModel_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Keeps CurrentMeter.Model in step with the selection as lowercased display text, or
            // as empty when nothing is selected.
            CurrentMeter.Model = (cbModel.SelectedItem != null) ? cbModel.SelectedItem.ToString().ToLower() : "";
        }

        private void tbAddress_Leave(object sender, EventArgs e)
        {
            // Fills in a default name from the model and the hex address when the name is still
            // empty, so model "X" at address 31 gives "X_1f".
            if (tbName.Text.Length == 0 && cbModel.SelectedItem != null)
            {
                ModBusSettings settings = cbModel.SelectedItem as ModBusSettings;
                if (settings != null)
                {
                    try
                    {
                        // If the address does not parse, the exception is swallowed and the name
                        // stays empty.
                        tbName.Text = String.Format("{0}_{1:x2}", settings.Name, GetBusAddress());
                    }
                    catch { }
                }
            }
        }

        private void btTest_Click(object sender, EventArgs e)
        {
            Test(CurrentMeter as ModBusDevice);
        }

        private byte GetBusAddress()
        {
            // A "0x" prefix means hex, otherwise decimal: "0x1F" and "31" both give 31. Text that
            // is not a number, or a value above 255, throws from byte.Parse.
            return tbAddress.Text.StartsWith("0x") ? byte.Parse(tbAddress.Text.Substring(2), System.Globalization.NumberStyles.AllowHexSpecifier) : byte.Parse(tbAddress.Text);
        }

        private void Test(ModBusDevice setting)
        {
            // With no model selected, the test does nothing and shows nothing.
            if (cbModel.SelectedItem == null)
                return;

            var settings = (cbModel.SelectedItem as ModBusSettings);
            byte address;
            try
            {
                address = GetBusAddress();
            }
            catch
            {
                PWMessageBox.Show(this.Wizard, _F("{'{0}' is invalid or empty.}", _T("{Adres}")), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            try
            {
                // Unhook the handler before disconnecting so late responses from the previous test
                // device cannot overwrite the new results.
                if (_device != null && _device.IsConnected)
                {
                    // A new delegate for the same method and target compares equal, so this
                    // removes the earlier subscription.
                    _device.ResponseParsed -= new ExternalDeviceResponseParsedEventHandler(device_ResponseParsed);
                    _device.Disconnect();
                }

                var eth = cbEthernetModule.SelectedItem as EthernetDevice;
                if (eth == null) return;

                // Clear values from an earlier run so the timer cannot show stale readings.
                _testPower = "?";
                _testEnergy = "?";

                // set up for test
                if (!Tcp.Ping(eth.Host))
                {
                    // An unreachable host marks both readings as ERROR and stops before any device
                    // is created or the panel is shown.
                    this.tbPowerValue.Text = "ERROR";
                    this.tbEnergyValue.Text = "ERROR";

                    PWMessageBox.Show(this.Wizard, _F("{Host '{0}' did not respond.}", eth.Host), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                // Each test uses a new device that connects straight to the gateway's host and
                // port.
                _device = new ModbusDevice("%TMP%", eth.Host, eth.Port);
                // The handler is attached before connecting and before any request is sent, so no
                // parsed response is missed.
                _device.ResponseParsed += new ExternalDeviceResponseParsedEventHandler(device_ResponseParsed);
            }
            catch (Exception ex)
            {
                PWMessageBox.Show(this.Wizard, _F("{Error:\n{0}}", ex.Message), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // The panel is made visible before connecting, so the ERROR values written on a failed
            // connect can be seen.
            pnResult.Visible = true;
            try
            {
                _device.ConnectTcp();
            }
            catch (Exception ex)
            {
                tbPowerValue.Text = "ERROR";
                tbEnergyValue.Text = "ERROR";

                PWMessageBox.Show(this.Wizard, _F("Error:\n{0}", ex), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // The timer starts before the requests are sent. The designer sets no Interval, so the
            // Windows Forms default of 100 ms applies, and only readings parsed before that first
            // tick are shown.
            tmTestTimer.Start();
            // Energy is requested before power, both at the same bus address. Register numbers and
            // lengths come from the selected model.
            _device.RequestReadHoldingRegisters(settings, address, (uint) settings.EnergyUsageRegister, (uint)settings.EnergyUsageLength);
            _device.RequestReadHoldingRegisters(settings, address, (uint) settings.PowerUsageRegister, (uint)settings.PowerUsageLength);
        }

        /// <summary>
        /// Stores only kW and kWh readings and ignores every other data type. It writes only the
        /// two string fields and leaves the controls to the timer tick. With the "#" pattern, a
        /// reading of 0 gives an empty number, so power shows " W" and energy shows only the unit.
        /// </summary>
        void device_ResponseParsed(object sender, ExternalDeviceResponseParsedEventArgs e)
        {
            switch (e.Response.DataType)
            {
                case DataType.kW:
                    // The response value is scaled by 1000 and shown as whole watts, so 1.234 is
                    // shown as "1234 W".
                    _testPower = String.Format("{0:#} W", (double)e.Response.Value * 1000);
                    break;
                case DataType.kWh:
                    // Shows three decimals at most, followed by the DataType name as the unit.
                    _testEnergy = String.Format("{0:#.###} {1}", e.Response.Value, e.Response.DataType);
                    break;
            }
        }

        /// <summary>
        /// One tick shows whatever values have arrived since the test started, and "?" stays for
        /// any that have not. Then the test connection is closed.
        /// </summary>
        private void tmTestTimer_Tick(object sender, EventArgs e)
        {
            // Stopped first, so each test produces exactly one tick.
            tmTestTimer.Stop();
            // pnResult is hidden when the gateway selection changes, so a pending tick leaves the
            // fields alone.
            if (!pnResult.Visible) return;

            tbPowerValue.Text = _testPower;
            tbEnergyValue.Text = _testEnergy;
            try
            {
                // Errors while disconnecting are ignored. The readings have already been copied to
                // the controls.
                _device.Disconnect();
            }
            catch { }
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Disposing components also releases tmTestTimer, which InitializeComponent creates inside
        /// that container.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Component Designer generated code

        /// <summary>
        /// Builds and lays out the page's controls and wires their events, including tbAddress
        /// Leave and the page's OnShow. The two fixed cbEthernetModule items set here are cleared
        /// by BuildList before use, and the timer is created in components so Dispose releases it.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ModbusMeterPage));
            this.pwRtfBox1 = new PWRtfBox();
            this.pnResult = new PWPanel();
            this.tbEnergyValue = new System.Windows.Forms.TextBox();
            this.tbPowerValue = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.cbEthernetModule = new System.Windows.Forms.ComboBox();
            this.tcpModuleLabel = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.tbAddress = new PWTextBox();
            this.deviceBusAddressLabel = new System.Windows.Forms.Label();
            this.btEditTypes = new PWImageControl();
            this.btTest = new PWImageControl();
            this.cbModel = new System.Windows.Forms.ComboBox();
            this.btSave = new PWImageControl();
            this.tbRemarks = new System.Windows.Forms.TextBox();
            this.externalDeviceRemarksLabel = new System.Windows.Forms.Label();
            this.externalDeviceBrandLabel = new System.Windows.Forms.Label();
            this.externalDeviceLabel = new System.Windows.Forms.Label();
            this.tbName = new System.Windows.Forms.TextBox();
            this.tmTestTimer = new System.Windows.Forms.Timer(this.components);
            this.cbMeterType = new PWComboBox();
            this.pnResult.SuspendLayout();
            this.SuspendLayout();
            // 
            // pwRtfBox1
            // 
            this.pwRtfBox1.Dock = System.Windows.Forms.DockStyle.Top;
            this.pwRtfBox1.Location = new System.Drawing.Point(4, 0);
            this.pwRtfBox1.Name = "pwRtfBox1";
            this.pwRtfBox1.Rtf = "{\\rtf1\\ansi\\ansicpg1252\\deff0\\deflang1043{\\fonttbl{\\f0\\fnil\\fcharset0 Microsoft Sans Serif;}}\r\n\\viewkind4\\uc1\\pard\\f0\\fs17\\{rtf:Modbus meter settings.\\}\\par\r\n}\r\n";
            this.pwRtfBox1.Size = new System.Drawing.Size(484, 58);
            this.pwRtfBox1.TabIndex = 2;
            this.pwRtfBox1.ToolTipText = null;
            // 
            // pnResult
            // 
            this.pnResult.BackColor = System.Drawing.Color.Transparent;
            this.pnResult.Controls.Add(this.tbEnergyValue);
            this.pnResult.Controls.Add(this.tbPowerValue);
            this.pnResult.Controls.Add(this.label2);
            this.pnResult.Location = new System.Drawing.Point(0, 213);
            this.pnResult.Margin = new System.Windows.Forms.Padding(0);
            this.pnResult.Name = "pnResult";
            this.pnResult.Size = new System.Drawing.Size(472, 21);
            this.pnResult.TabIndex = 144;
            this.pnResult.Visible = false;
            // 
            // tbEnergyValue
            // 
            this.tbEnergyValue.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tbEnergyValue.Location = new System.Drawing.Point(276, 0);
            this.tbEnergyValue.Name = "tbEnergyValue";
            this.tbEnergyValue.ReadOnly = true;
            this.tbEnergyValue.Size = new System.Drawing.Size(90, 21);
            this.tbEnergyValue.TabIndex = 143;
            this.tbEnergyValue.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // tbPowerValue
            // 
            this.tbPowerValue.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tbPowerValue.Location = new System.Drawing.Point(164, 0);
            this.tbPowerValue.Name = "tbPowerValue";
            this.tbPowerValue.ReadOnly = true;
            this.tbPowerValue.Size = new System.Drawing.Size(90, 21);
            this.tbPowerValue.TabIndex = 141;
            this.tbPowerValue.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(7, 2);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(110, 13);
            this.label2.TabIndex = 140;
            this.label2.Text = "{Usage, Total usage}";
            // 
            // cbEthernetModule
            // 
            this.cbEthernetModule.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbEthernetModule.FormattingEnabled = true;
            this.cbEthernetModule.Items.AddRange(new object[] {
            "(none)",
            "Legrand 046 88 (GATEWAY)"});
            this.cbEthernetModule.Location = new System.Drawing.Point(164, 186);
            this.cbEthernetModule.Name = "cbEthernetModule";
            this.cbEthernetModule.Size = new System.Drawing.Size(206, 21);
            this.cbEthernetModule.TabIndex = 5;
            this.cbEthernetModule.Tag = "Device TCP Module";
            this.cbEthernetModule.SelectedIndexChanged += new System.EventHandler(this.cbEthernetModule_SelectedIndexChanged);
            // 
            // tcpModuleLabel
            // 
            this.tcpModuleLabel.AutoSize = true;
            this.tcpModuleLabel.Location = new System.Drawing.Point(1, 189);
            this.tcpModuleLabel.Name = "tcpModuleLabel";
            this.tcpModuleLabel.Size = new System.Drawing.Size(96, 13);
            this.tcpModuleLabel.TabIndex = 139;
            this.tcpModuleLabel.Text = "{Ethernet module}";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(199, 122);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(232, 13);
            this.label1.TabIndex = 137;
            this.label1.Text = "{Prepend with '0x' to enter hexadecimal value}";
            // 
            // tbAddress
            // 
            this.tbAddress.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tbAddress.Location = new System.Drawing.Point(164, 119);
            this.tbAddress.Name = "tbAddress";
            this.tbAddress.Size = new System.Drawing.Size(33, 21);
            this.tbAddress.TabIndex = 3;
            this.tbAddress.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.tbAddress.Leave += new System.EventHandler(this.tbAddress_Leave);
            // 
            // deviceBusAddressLabel
            // 
            this.deviceBusAddressLabel.AutoSize = true;
            this.deviceBusAddressLabel.Location = new System.Drawing.Point(1, 121);
            this.deviceBusAddressLabel.Name = "deviceBusAddressLabel";
            this.deviceBusAddressLabel.Size = new System.Drawing.Size(56, 13);
            this.deviceBusAddressLabel.TabIndex = 135;
            this.deviceBusAddressLabel.Text = "{Address}";
            // 
            // btEditTypes
            // 
            this.btEditTypes.BackColor = System.Drawing.Color.Transparent;
            this.btEditTypes.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.btEditTypes.ForeColor = System.Drawing.Color.Black;
            this.btEditTypes.Image = global::LanmeNex.Properties.Resources.button_37;
            this.btEditTypes.ImageInflation = 0;
            this.btEditTypes.ImageOnControl = System.Windows.Forms.ImageLayout.None;
            this.btEditTypes.Location = new System.Drawing.Point(317, 91);
            this.btEditTypes.Name = "btEditTypes";
            this.btEditTypes.Size = new System.Drawing.Size(37, 21);
            this.btEditTypes.StatusLocation = new System.Drawing.Point(0, 0);
            this.btEditTypes.StatusSize = 0;
            this.btEditTypes.TabIndex = 2;
            this.btEditTypes.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            this.btEditTypes.TextTop = 0;
            this.btEditTypes.Title = "{...}";
            this.btEditTypes.ToolTipText = null;
            this.btEditTypes.Click += new System.EventHandler(this.btEditTypes_Click);
            // 
            // btTest
            // 
            this.btTest.BackColor = System.Drawing.Color.Transparent;
            this.btTest.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.btTest.ForeColor = System.Drawing.Color.Black;
            this.btTest.Image = ((System.Drawing.Image)(resources.GetObject("btTest.Image")));
            this.btTest.ImageInflation = 0;
            this.btTest.ImageOnControl = System.Windows.Forms.ImageLayout.None;
            this.btTest.Location = new System.Drawing.Point(381, 186);
            this.btTest.Name = "btTest";
            this.btTest.Size = new System.Drawing.Size(90, 21);
            this.btTest.StatusLocation = new System.Drawing.Point(0, 0);
            this.btTest.StatusSize = 0;
            this.btTest.TabIndex = 6;
            this.btTest.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            this.btTest.TextTop = 0;
            this.btTest.Title = "{Test}";
            this.btTest.ToolTipText = null;
            this.btTest.Click += new System.EventHandler(this.btTest_Click);
            // 
            // cbModel
            // 
            this.cbModel.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbModel.FormattingEnabled = true;
            this.cbModel.Location = new System.Drawing.Point(164, 91);
            this.cbModel.Name = "cbModel";
            this.cbModel.Size = new System.Drawing.Size(148, 21);
            this.cbModel.TabIndex = 1;
            this.cbModel.SelectedIndexChanged += new System.EventHandler(this.cbModel_SelectedIndexChanged);
            // 
            // btSave
            // 
            this.btSave.BackColor = System.Drawing.Color.Transparent;
            this.btSave.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.btSave.ForeColor = System.Drawing.Color.Black;
            this.btSave.Image = ((System.Drawing.Image)(resources.GetObject("btSave.Image")));
            this.btSave.ImageInflation = 0;
            this.btSave.ImageOnControl = System.Windows.Forms.ImageLayout.None;
            this.btSave.Location = new System.Drawing.Point(381, 243);
            this.btSave.Name = "btSave";
            this.btSave.Size = new System.Drawing.Size(90, 21);
            this.btSave.StatusLocation = new System.Drawing.Point(0, 0);
            this.btSave.StatusSize = 0;
            this.btSave.TabIndex = 7;
            this.btSave.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            this.btSave.TextTop = 0;
            this.btSave.Title = "{Save}";
            this.btSave.ToolTipText = null;
            this.btSave.Click += new System.EventHandler(this.btSave_Click);
            // 
            // tbRemarks
            // 
            this.tbRemarks.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tbRemarks.Location = new System.Drawing.Point(164, 145);
            this.tbRemarks.Multiline = true;
            this.tbRemarks.Name = "tbRemarks";
            this.tbRemarks.Size = new System.Drawing.Size(307, 35);
            this.tbRemarks.TabIndex = 4;
            // 
            // externalDeviceRemarksLabel
            // 
            this.externalDeviceRemarksLabel.AutoSize = true;
            this.externalDeviceRemarksLabel.Location = new System.Drawing.Point(1, 147);
            this.externalDeviceRemarksLabel.Name = "externalDeviceRemarksLabel";
            this.externalDeviceRemarksLabel.Size = new System.Drawing.Size(58, 13);
            this.externalDeviceRemarksLabel.TabIndex = 65;
            this.externalDeviceRemarksLabel.Text = "{Remarks}";
            // 
            // externalDeviceBrandLabel
            // 
            this.externalDeviceBrandLabel.AutoSize = true;
            this.externalDeviceBrandLabel.Location = new System.Drawing.Point(1, 94);
            this.externalDeviceBrandLabel.Name = "externalDeviceBrandLabel";
            this.externalDeviceBrandLabel.Size = new System.Drawing.Size(79, 13);
            this.externalDeviceBrandLabel.TabIndex = 61;
            this.externalDeviceBrandLabel.Text = "{Model / Type}";
            // 
            // externalDeviceLabel
            // 
            this.externalDeviceLabel.AutoSize = true;
            this.externalDeviceLabel.Location = new System.Drawing.Point(1, 65);
            this.externalDeviceLabel.Name = "externalDeviceLabel";
            this.externalDeviceLabel.Size = new System.Drawing.Size(44, 13);
            this.externalDeviceLabel.TabIndex = 79;
            this.externalDeviceLabel.Text = "{Name}";
            // 
            // tbName
            // 
            this.tbName.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tbName.Location = new System.Drawing.Point(164, 63);
            this.tbName.Name = "tbName";
            this.tbName.Size = new System.Drawing.Size(307, 21);
            this.tbName.TabIndex = 0;
            // 
            // tmTestTimer
            // 
            this.tmTestTimer.Tick += new System.EventHandler(this.tmTestTimer_Tick);
            // 
            // cbMeterType
            // 
            this.cbMeterType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbMeterType.FormattingEnabled = true;
            this.cbMeterType.Location = new System.Drawing.Point(371, 91);
            this.cbMeterType.Name = "cbMeterType";
            this.cbMeterType.Size = new System.Drawing.Size(100, 21);
            this.cbMeterType.TabIndex = 145;
            // 
            // ModbusMeterPage
            // 
            this.Controls.Add(this.cbMeterType);
            this.Controls.Add(this.pnResult);
            this.Controls.Add(this.tbName);
            this.Controls.Add(this.cbEthernetModule);
            this.Controls.Add(this.externalDeviceLabel);
            this.Controls.Add(this.tcpModuleLabel);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.pwRtfBox1);
            this.Controls.Add(this.tbAddress);
            this.Controls.Add(this.btSave);
            this.Controls.Add(this.deviceBusAddressLabel);
            this.Controls.Add(this.externalDeviceBrandLabel);
            this.Controls.Add(this.btEditTypes);
            this.Controls.Add(this.externalDeviceRemarksLabel);
            this.Controls.Add(this.btTest);
            this.Controls.Add(this.tbRemarks);
            this.Controls.Add(this.cbModel);
            this.Name = "ModbusMeterPage";
            this.OnShow += new Valnelix.UI.Wizard.Controls.PWWizardPage.PageHandledEventHandler(this.ModbusMeterPage_OnShow);
            this.pnResult.ResumeLayout(false);
            this.pnResult.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        /// <summary>
        /// Container for designer-created components such as tmTestTimer; Dispose disposes it.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
    }
}
