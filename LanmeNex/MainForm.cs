/*
 * Runs the wizard that edits the Modbus meter and Ethernet gateway setup. On load it reads the
 * user's Ethernet and meter type files, merges in the bundled read-only types and writes them
 * back. It then snapshots the stored gateways and meters into an XML document and builds the page
 * set. The pages edit the shared MeterWizardData, and Save applies that XML back to the stored
 * meters and gateways, deleting any that are no longer listed. ShowModal opens a child-mode
 * instance, which skips the license, tariff and contact pages.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Valnelix.Core;
using Valnelix.Core.Gateways;
using Valnelix.Core.Meters;
using Valnelix.Dal;
using Valnelix.ExternalDevices;
using Valnelix.ExternalDevices.Helpers;
using Valnelix.ExternalDevices.Protocols.ModBus;
using Valnelix.Settings;
using Valnelix.UI;
using Valnelix.UI.Forms;
using Valnelix.UI.Wizard.Forms;
using ValdeTor.Pages;
using LanmeNex.Pages;
using System.Xml;

namespace LanmeNex
{
	/// <summary>
	/// Wizard form whose state lives in the MeterWizardData held in _data, which is also exposed to
	/// the pages as WizardData.
	/// </summary>
	public class MainForm : WizardForm
	{
		/// <summary>
		/// Shared wizard state: both settings documents with their file names, the meters XML the
		/// pages edit, and the Saved flag.
		/// </summary>
		private MeterWizardData _data;
		internal ValdeTor.Pages.EnterLicensePage pgEnterLicense;
		internal ValdeTor.Pages.ManuallyActivate pgManuallyActivate;
		internal ValdeTor.Pages.ProxySettingsPage pgProxySettingsPage;
		internal LanmeNex.Pages.EthernetModuleTypePage pgEthernetModuleTypePage;
		internal LanmeNex.Pages.ModbusMeterTypePage pgModbusMeterTypePage;
		internal ValdeTor.Pages.ConfigureModulePage pgConfigureModulePage;
		internal LanmeNex.Pages.EthernetModulePage pgEthernetModulePage;
		internal LanmeNex.Pages.ModbusMeterPage pgModbusMeterPage;
		internal LanmeNex.Pages.ModulesTreePage pgModulesTreePage;
		internal ValdeTor.Pages.TariffSetupPage pgTariffSetupPage;
		internal ValdeTor.Pages.EmailUpdatePage pgEmailUpdatePage;
		internal ValdeTor.Pages.UsageDataPage pgUsageDataPage;
		internal ValdeTor.Pages.PersonalInfoPage pgPersonalInfoPage;
		internal ValdeTor.Pages.FinishPage pgFinishPage;

		/// <summary>
		/// Opens a child-mode wizard as a modal dialog, flushing the storage cache before and after
		/// so the dialog and its caller each start from stored state.
		/// </summary>
		public static void ShowModal(Control parent)
		{
			// Climbs to the topmost control so that control becomes the dialog's owner.
			for (; parent.Parent != null; parent = parent.Parent)
			{
			}

			PWClassObject.FlushStorageCache("AddModWiz.ShowModal()");
			var form = new MainForm(true);
			form.ShowDialog(parent);
			PWClassObject.FlushStorageCache("AddModWiz.ShowModal()");

		}

		private bool _childForm = false;
		private IContainer components = null;

		/// <summary>
		/// Pass true to start at the modules tree and leave out the license, tariff and contact
		/// pages.
		/// </summary>
		public MainForm(bool childform)
		{
			// Wires the Load, CancelPressed and FinishPressed handlers before anything else runs.
			InitializeComponent();
			_data = new MeterWizardData();
			WizardData=_data;
			// In the designer, the flag and the UI init are skipped, so _childForm stays false.
			if (DesignMode) return;
			_childForm = childform;
			Valnelix.UI.Util.Init(null);

		}

		/// <summary>
		/// Snapshots every stored Modbus gateway with its meters, plus all meters without a
		/// gateway, into the XML that the pages edit and SaveMeters reads back.
		/// </summary>
		public XmlDocument BuildMetersXml()
		{
			XmlDocument result = new XmlDocument();
			// Starting skeleton: a modbusmeters root holding empty ethernetdevices and
			// modbusdevices containers.
			result.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\"?><modbusmeters><ethernetdevices></ethernetdevices><modbusdevices></modbusdevices></modbusmeters>");
			EthernetDevice ethernetDevice;
			foreach (PWGateway gatewayPlaceholder in PWGateway.ListByType("modbus"))
			{
				ModbusGateway gateway = ModbusGateway.Get(gatewayPlaceholder);
				// Reloads the gateway record so the name, id and remarks copied below are current.
				gatewayPlaceholder.Refresh();
				EthernetSettings ethernetSettings = gateway.Settings as EthernetSettings;
				ethernetDevice = new EthernetDevice(gatewayPlaceholder.Name);
				ethernetDevice.Guid = gatewayPlaceholder.UUId;
				ethernetDevice.Host = ethernetSettings.Host;
				ethernetDevice.Mode = ethernetSettings.Mode;
				ethernetDevice.Model = ethernetSettings.Model;
				ethernetDevice.ModelGuid = ethernetSettings.Guid;
				ethernetDevice.Port = ethernetSettings.Port;
				ethernetDevice.Remarks = gatewayPlaceholder.CustomInfo;
				ethernetDevice.SocketTimeout = ethernetSettings.SocketTimeout;
				ethernetDevice.ModBusDevices = new List<ModBusDevice>();
				foreach (PWModule placeholder in gatewayPlaceholder.Modules)
				{
					ModbusMeter meter = ModbusMeter.Get(placeholder);
					ModBusDevice modbusDevice = new ModBusDevice(placeholder.Name);
					ModBusSettings settings = meter.Settings as ModBusSettings;
					modbusDevice.ModBusAddress = meter.BusAddress;
					modbusDevice.Guid = placeholder.UUId;
					modbusDevice.Model = settings.Model;
					modbusDevice.ModelGuid = settings.Guid;
					// The "mttp" parameter holds the meter type; a module without it is written as
					// "submeter".
					modbusDevice.MeterType = placeholder.GetParameter("mttp", "submeter");
					modbusDevice.Parent = ethernetDevice;
					modbusDevice.Remarks = placeholder.CustomInfo;
					ethernetDevice.ModBusDevices.Add(modbusDevice);
				}
				// Writes the finished gateway, with all its meters, into the document.
				WizardUtils.SetEthernetDeviceElement(ethernetDevice, result);
			}
			// Meters that belong to no gateway are grouped under a pseudo-device with this
			// reserved name, which SaveMeters recognises and handles apart from real gateways.
			ethernetDevice = new EthernetDevice("_unassigned_meters");
			foreach (PWModule placeholder in PWModule.ListByType(PWModule.TYPE_MODBUSMETER))
			{
				// Meters attached to a gateway were already written in the loop above.
				if (placeholder.Gateway != null) continue;
				ModbusMeter meter = ModbusMeter.Get(placeholder);
				ModBusDevice modbusDevice = new ModBusDevice(placeholder.Name);
				ModBusSettings settings = meter.Settings as ModBusSettings;
				modbusDevice.ModBusAddress = meter.BusAddress;
				modbusDevice.Guid = placeholder.UUId;
				modbusDevice.Model = settings.Model;
				modbusDevice.ModelGuid = settings.Guid;
				modbusDevice.MeterType = placeholder.GetParameter("mttp", "submeter");
				modbusDevice.Parent = ethernetDevice;
				modbusDevice.Remarks = placeholder.CustomInfo;
				ethernetDevice.ModBusDevices.Add(modbusDevice);
			}
			WizardUtils.SetEthernetDeviceElement(ethernetDevice, result);
			return result;

		}

		/// <summary>
		/// Runs setup only on the first call. A visible child form opens on the modules tree, and a
		/// standalone one opens on the license page.
		/// </summary>
		public override void Init(bool firsttime)
		{
			base.Init(firsttime);
			if (!firsttime) return;
			lbVersion.Text = PWSettings.ApplicationVersion;
			if (Visible)
			{
				if (_childForm)
					GotoPage(pgModulesTreePage);
				else
					GotoPage(pgEnterLicense);
			}
		}

		/// <summary>
		/// Modbus threads are stopped before meters and gateways are rewritten or deleted.
		/// </summary>
		public override bool Save()
		{
			PWCore.StopModBusThreads();
			return SaveMeters();
		}

		/// <summary>
		/// Writes both type documents to their files. Any exception is swallowed and reported only
		/// as false.
		/// </summary>
		public bool SaveSettings()
		{
			try
			{
				_data.ModuleSettingsXmlDoc.Save(_data.ModuleSettingsFileName);
				_data.MeterSettingsXmlDoc.Save(_data.MeterSettingsFileName);
				return true;
			}
			catch
			{
			}
			return false;
		}

		/// <summary>
		/// Makes stored state match the wizard XML by mark and sweep. Each listed meter or gateway
		/// is added or updated and struck from the "old" list, and whatever remains is deleted.
		/// Meters are swept before gateways are handled.
		/// </summary>
		public bool SaveMeters()
		{
			SaveSettings();
			// Takes the list of existing meters before any are added, so it can be used to tell
			// which meters have disappeared.
			List<PWModule> oldmeters = PWModule.ListByType(PWModule.TYPE_MODBUSMETER);
			foreach(PWModule m in oldmeters)
				PWCustomMeter.CheckFixedApplianceTypes(m, m.Appliance);

			foreach (ModBusDevice modBusDevice in WizardUtils.GetModBusDevices(_data.MetersXmlDoc))
			{
				// The returned meter's module is removed from the old list, so it survives the
				// delete loop below.
				PWCustomMeter meter = PWCore.AddMeter("MeterWizard", modBusDevice);
				oldmeters.Remove(meter.Module);
			}

			// Any meter still in the list no longer appears in the XML and is deleted.
			foreach (PWModule m in oldmeters)
				ModbusMeter.Get(m).Delete();

			List<PWGateway> oldGateways = PWGateway.ListByType("modbus");
			foreach (EthernetDevice gateway in WizardUtils.GetWizardEthernetDevices(_data.MetersXmlDoc))
			{
				// The reserved pseudo-device is not a gateway: its meters are stored and detached
				// from any gateway they were in.
				if (gateway.Name == "_unassigned_meters")
				{
					foreach (ModBusDevice modBusDevice in gateway.ModBusDevices)
					{
						PWCustomMeter meter = PWCore.AddMeter("MeterWizard", modBusDevice);
						if (meter.Module.Gateway != null)
							meter.Module.Gateway.RemoveModule(meter.Module);
					}
				}
				else
				{
					// Adds or updates the gateway and removes it from the old list, so it is kept.
					ModbusGateway customGateway = PWCore.AddGateway("MeterWizard", gateway);
					oldGateways.Remove(customGateway.Gateway);
					foreach (ModBusDevice modBusDevice in gateway.ModBusDevices)
					{
						// Gets each meter again so it can be attached to this gateway. The gateway
						// is stored after every addition.
						PWCustomMeter meter = PWCore.AddMeter("MeterWizard", modBusDevice);
						customGateway.Gateway.AddModule(meter.Module);
						customGateway.Gateway.Store();
					}
				}
			}

			// Gateways that are no longer listed in the XML are deleted.
			foreach (PWGateway gateway in oldGateways)
				ModbusGateway.Get(gateway).Delete();
			

			// Cancel checks this flag to choose its warning text.
			_data.Saved = true;
			return true;
		}


		/// <summary>
		/// Builds the pages in display order. The counter i is bumped only after the last page of a
		/// group, so hidden alternates share an index with their visible page. Standalone indexes:
		/// license/proxy/activate 0, modules tree 1, Ethernet pair 2, Modbus pair 3, assign 4,
		/// tariff 5, usage/personal/email 6, finish 7. Child mode runs 0 to 4 without those groups.
		/// </summary>
		private void CreatePages()
		{
			int i = 0;
			if (!_childForm)
			{

				pgEnterLicense = new EnterLicensePage();
				pgEnterLicense.BackColor = Color.FromArgb(212, 212, 212);
				pgEnterLicense.IndicatorText = "{License}";
				pgEnterLicense.Location = new Point(237, 128);
				pgEnterLicense.Margin = new System.Windows.Forms.Padding(0);
				pgEnterLicense.Name = "EnterLicence";
				pgEnterLicense.Padding = new System.Windows.Forms.Padding(10, 0, 10, 0);
				pgEnterLicense.Size = new Size(500, 270);
				pgEnterLicense.PageIndex = i;
				AddPage(pgEnterLicense);

				// 
				// pgProxySettingsPage
				// 
				pgProxySettingsPage = new ProxySettingsPage();
				pgProxySettingsPage.BackColor = Color.FromArgb(212, 212, 212);
				pgProxySettingsPage.IndicatorText = "{Proxy settings}";
				pgProxySettingsPage.Location = new Point(237, 128);
				pgProxySettingsPage.Margin = new System.Windows.Forms.Padding(0);
				pgProxySettingsPage.Name = "ProxySettingsPage";
				pgProxySettingsPage.Padding = new System.Windows.Forms.Padding(10, 0, 10, 0);
				pgProxySettingsPage.Size = new Size(500, 270);
				// Gets the same index as the license page, because i is not incremented; the page
				// starts hidden.
				pgProxySettingsPage.PageIndex = i;
				pgProxySettingsPage.Hidden = true;
				AddPage(pgProxySettingsPage);

				//
				// pgManuallyActivate
				//
				pgManuallyActivate = new ManuallyActivate();
				pgManuallyActivate.BackColor = Color.FromArgb(212, 212, 212);
				pgManuallyActivate.IndicatorText = "{Activate}";
				pgManuallyActivate.Location = new Point(237, 128);
				pgManuallyActivate.Margin = new System.Windows.Forms.Padding(0);
				pgManuallyActivate.Name = "ManuallyActivate";
				pgManuallyActivate.Padding = new System.Windows.Forms.Padding(10, 0, 10, 0);
				pgManuallyActivate.Size = new Size(500, 270);
				// The last page of the license group advances i, so the next page starts a new
				// index.
				pgManuallyActivate.PageIndex = i++;
				pgManuallyActivate.Hidden = true;
				AddPage(pgManuallyActivate);

			}
			pgModulesTreePage = new ModulesTreePage();
			pgModulesTreePage.BackColor = Color.FromArgb(212, 212, 212);
			pgModulesTreePage.IndicatorText = "{Modbus settings}";
			pgModulesTreePage.Location = new Point(237, 128);
			pgModulesTreePage.Margin = new System.Windows.Forms.Padding(0);
			pgModulesTreePage.Name = "ModulesTreePage";
			pgModulesTreePage.Padding = new System.Windows.Forms.Padding(10, 0, 10, 0);
			pgModulesTreePage.Size = new Size(500, 270);
			pgModulesTreePage.PageIndex = i++;
			// Must equal the Name given to pgConfigureModulePage below.
			pgModulesTreePage.NextPageName = "ConfigureModulePage";
			AddPage(pgModulesTreePage);


			// 
			// pgEthernetModulePage
			// 
			pgEthernetModulePage = new EthernetModulePage();
			pgEthernetModulePage.BackColor = Color.FromArgb(212, 212, 212);
			pgEthernetModulePage.IndicatorText = "{Ethernet module}";
			pgEthernetModulePage.Location = new Point(237, 128);
			pgEthernetModulePage.Margin = new System.Windows.Forms.Padding(0);
			pgEthernetModulePage.Name = "EthernetModulePage";
			pgEthernetModulePage.Padding = new System.Windows.Forms.Padding(10, 0, 10, 0);
			pgEthernetModulePage.Size = new Size(500, 270);
			pgEthernetModulePage.PageIndex = i;
			AddPage(pgEthernetModulePage);
			// 
			// pgEthernetModuleTypePage
			// 
			pgEthernetModuleTypePage = new EthernetModuleTypePage();
			pgEthernetModuleTypePage.BackColor = Color.FromArgb(212, 212, 212);
			pgEthernetModuleTypePage.IndicatorText = "{Ethernet module types}";
			pgEthernetModuleTypePage.Location = new Point(237, 128);
			pgEthernetModuleTypePage.Margin = new System.Windows.Forms.Padding(0);
			pgEthernetModuleTypePage.Name = "EthernetModuleTypePage";
			pgEthernetModuleTypePage.Padding = new System.Windows.Forms.Padding(10, 0, 10, 0);
			pgEthernetModuleTypePage.Size = new Size(500, 270);
			pgEthernetModuleTypePage.PageIndex = i++;
			pgEthernetModuleTypePage.Hidden = true;
			AddPage(pgEthernetModuleTypePage);
			// 
			// pgModbusMeterPage
			// 
			pgModbusMeterPage = new ModbusMeterPage();
			pgModbusMeterPage.BackColor = Color.FromArgb(212, 212, 212);
			pgModbusMeterPage.IndicatorText = "{Modbus meter}";
			pgModbusMeterPage.Location = new Point(237, 128);
			pgModbusMeterPage.Margin = new System.Windows.Forms.Padding(0);
			pgModbusMeterPage.Name = "ModbusMeterPage";
			pgModbusMeterPage.Padding = new System.Windows.Forms.Padding(10, 0, 10, 0);
			pgModbusMeterPage.Size = new Size(500, 270);
			pgModbusMeterPage.PageIndex = i;
			AddPage(pgModbusMeterPage);
			// 
			// pgModbusMeterTypePage
			// 
			pgModbusMeterTypePage = new ModbusMeterTypePage();
			pgModbusMeterTypePage.BackColor = Color.FromArgb(212, 212, 212);
			pgModbusMeterTypePage.IndicatorText = "{Modbus module types}";
			pgModbusMeterTypePage.Location = new Point(237, 128);
			pgModbusMeterTypePage.Margin = new System.Windows.Forms.Padding(0);
			pgModbusMeterTypePage.Name = "ModbusMeterTypePage";
			pgModbusMeterTypePage.Padding = new System.Windows.Forms.Padding(10, 0, 10, 0);
			pgModbusMeterTypePage.Size = new Size(500, 270);
			pgModbusMeterTypePage.PageIndex = i++;
			pgModbusMeterTypePage.Hidden = true;
			AddPage(pgModbusMeterTypePage);
			// 
			// pgConfigureModulePage
			// 
			pgConfigureModulePage = new ConfigureModulePage();
			pgConfigureModulePage.BackColor = Color.FromArgb(212, 212, 212);
			pgConfigureModulePage.IndicatorText = "{Assign meters}";
			pgConfigureModulePage.Location = new Point(237, 128);
			pgConfigureModulePage.Margin = new System.Windows.Forms.Padding(0);
			pgConfigureModulePage.Name = "ConfigureModulePage";
			pgConfigureModulePage.Padding = new System.Windows.Forms.Padding(10, 0, 10, 0);
			// The assign-meters page is sized 400×210, unlike the 500×270 of the other pages.
			pgConfigureModulePage.Size = new Size(400, 210);
			pgConfigureModulePage.PageIndex = i++;
			AddPage(pgConfigureModulePage);
			if (!_childForm)
			{
				// 
				// pgTariffSetupPage
				// 
				pgTariffSetupPage = new TariffSetupPage();
				pgTariffSetupPage.BackColor = Color.FromArgb(212, 212, 212);
				pgTariffSetupPage.IndicatorText = "{Power tariff}";
				pgTariffSetupPage.Location = new Point(237, 128);
				pgTariffSetupPage.Margin = new System.Windows.Forms.Padding(0);
				pgTariffSetupPage.Name = "TariffSetupPage";
				pgTariffSetupPage.Padding = new System.Windows.Forms.Padding(10, 0, 10, 0);
				pgTariffSetupPage.Size = new Size(500, 270);
				pgTariffSetupPage.PageIndex = i++;
				AddPage(pgTariffSetupPage);
				// 
				// pgUsageDataPage
				// 
				pgUsageDataPage = new UsageDataPage();
				pgUsageDataPage.BackColor = Color.FromArgb(212, 212, 212);
				pgUsageDataPage.IndicatorText = "{Usage data}";
				pgUsageDataPage.Location = new Point(237, 128);
				pgUsageDataPage.Margin = new System.Windows.Forms.Padding(0);
				pgUsageDataPage.Name = "UsageDataPage";
				pgUsageDataPage.Padding = new System.Windows.Forms.Padding(10, 0, 10, 0);
				pgUsageDataPage.Size = new Size(500, 270);
				pgUsageDataPage.PageIndex = i;
				AddPage(pgUsageDataPage);
				// 
				// pgPersonalInfoPage
				// 
				pgPersonalInfoPage = new PersonalInfoPage();
				pgPersonalInfoPage.BackColor = Color.FromArgb(212, 212, 212);
				pgPersonalInfoPage.IndicatorText = "{Personal info}";
				pgPersonalInfoPage.Location = new Point(237, 128);
				pgPersonalInfoPage.Margin = new System.Windows.Forms.Padding(0);
				pgPersonalInfoPage.Name = "PersonalInfoPage";
				pgPersonalInfoPage.Padding = new System.Windows.Forms.Padding(10, 0, 10, 0);
				pgPersonalInfoPage.Size = new Size(500, 270);
				// Hidden, and shares index 6 with the usage page; the email page after it advances
				// i.
				pgPersonalInfoPage.PageIndex = i;
				pgPersonalInfoPage.Hidden = true;
				AddPage(pgPersonalInfoPage);
				// 
				// pgEmailUpdatePage
				// 
				pgEmailUpdatePage = new EmailUpdatePage();
				pgEmailUpdatePage.BackColor = Color.FromArgb(212, 212, 212);
				pgEmailUpdatePage.IndicatorText = "{Update email}";
				pgEmailUpdatePage.Location = new Point(237, 128);
				pgEmailUpdatePage.Margin = new System.Windows.Forms.Padding(0);
				pgEmailUpdatePage.Name = "EmailUpdatePage";
				pgEmailUpdatePage.Padding = new System.Windows.Forms.Padding(10, 0, 10, 0);
				pgEmailUpdatePage.Size = new Size(500, 270);
				pgEmailUpdatePage.PageIndex = i++;
				pgEmailUpdatePage.Hidden = true;
				AddPage(pgEmailUpdatePage);
			}

			// 
			// pgFinishPage
			// 
			pgFinishPage = new FinishPage();
			pgFinishPage.BackColor = Color.FromArgb(212, 212, 212);
			pgFinishPage.IndicatorText = "{Finish}";
			pgFinishPage.Location = new Point(237, 128);
			pgFinishPage.Margin = new System.Windows.Forms.Padding(0);
			pgFinishPage.Name = "FinishPage";
			pgFinishPage.Padding = new System.Windows.Forms.Padding(10, 0, 10, 0);
			pgFinishPage.Size = new Size(500, 270);
			pgFinishPage.PageIndex = i++;
			AddPage(pgFinishPage);
		}



		/// <summary>
		/// Loads the user's settings files, merges in the bundled types, persists the result,
		/// snapshots the meters and builds the pages. Any exception skips the remaining steps and
		/// is shown to the user, so on failure the pages may not exist.
		/// </summary>
		private void MainForm_Load(object sender, EventArgs e)
		{
			SplashForm.Kill();
			try
			{
				PWCore.Init(false,true);
				// Lazy writes are switched off while the wizard runs.
				PWClassObject.DisableLazyWrite = true;

				_data.ModuleSettingsFileName = PWSettings.ModBusConfigFolder + "EthernetConfig.xml";
				_data.MeterSettingsFileName = PWSettings.ModBusConfigFolder + "ModbusConfig.xml";
				// If the user file is missing, it is created with an empty ethernetconfig root so
				// Load below has a document to parse.
				if (!File.Exists(_data.ModuleSettingsFileName))
					File.WriteAllText(_data.ModuleSettingsFileName, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<ethernetconfig>\n</ethernetconfig>");
				_data.ModuleSettingsXmlDoc = new XmlDocument();
				// A null resolver keeps XmlDocument from fetching external DTDs or entities.
				_data.ModuleSettingsXmlDoc.XmlResolver = null;
				_data.ModuleSettingsXmlDoc.Load(_data.ModuleSettingsFileName);
				// The bundled types are merged only after the user file has loaded, because the
				// merge edits that document.
				AddEthernetTypeSettings(PWSettings.ApplicationPath + "modbus\\EthernetConfig.xml");

				if (!File.Exists(_data.MeterSettingsFileName))
					File.WriteAllText(_data.MeterSettingsFileName, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<modbusconfig>\n</modbusconfig>");
				_data.MeterSettingsXmlDoc = new XmlDocument();
				_data.MeterSettingsXmlDoc.XmlResolver = null;
				_data.MeterSettingsXmlDoc.Load(_data.MeterSettingsFileName);
				AddMeterTypeSettings(PWSettings.ApplicationPath + "modbus\\ModbusConfig.xml");
				
				// Writes the merged types back to the user files; a failure here is not reported.
				SaveSettings();

				// The meters snapshot is built after the type files are ready and before the pages
				// that edit it exist.
				_data.MetersXmlDoc = BuildMetersXml();
				_data.TypeFilter = PWModule.TYPE_MODBUSMETER;
				CreatePages();
			}
			catch (Exception ex)
			{
				PWMessageBox.Show(null, _F("{Error:\n{0}}", ex.Message), MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			if (!PWSettings.MinimizeWindow)
			{
				BringToFront();
				Activate();
			}
		}

		/// <summary>
		/// Merges the bundled meter types into the user's meter document as read-only entries
		/// matched by name. Suppose the bundle has "X" with guid A and the user file has "X" with
		/// guid B: B's element is removed and A is written. Any failure is swallowed, which can
		/// leave the merge partly applied.
		/// </summary>
		private void AddMeterTypeSettings(string path)
		{
			try
			{
				XmlDocument meterXmlDoc = new XmlDocument();
				meterXmlDoc.XmlResolver = null;
				meterXmlDoc.Load(path);

				foreach (ModBusSettings settings in WizardUtils.GetModBusSettings(meterXmlDoc))
				{
					// Null entries from the bundled file are skipped.
					if (settings == null) continue;
					ModBusSettings oldsettings = WizardUtils.GetModBusSettingByName(_data.MeterSettingsXmlDoc, settings.Name);
					// An entry with the same name and the same Guid is not removed here; it is
					// passed straight to SetModBusSettingElement below.
					if (oldsettings != null && oldsettings.Guid != settings.Guid)
						WizardUtils.RemoveModBusSettingElement(oldsettings, _data.MeterSettingsXmlDoc);
					settings.ReadOnly = true;
					WizardUtils.SetModBusSettingElement(settings, _data.MeterSettingsXmlDoc);
				}
			}
			catch
			{ }
		}

		/// <summary>
		/// Does for Ethernet module types what AddMeterTypeSettings does for meter types, with the
		/// same name and Guid matching and the same silent failure.
		/// </summary>
		private void AddEthernetTypeSettings(string path)
		{
			try
			{
				XmlDocument moduleXmlDoc = new XmlDocument();
				moduleXmlDoc.XmlResolver = null;
				moduleXmlDoc.Load(path);

				foreach (EthernetSettings settings in WizardUtils.GetEthernetSettings(moduleXmlDoc))
				{
					if (settings == null) continue;
					EthernetSettings oldsettings = WizardUtils.GetEthernetSettingByName(_data.ModuleSettingsXmlDoc, settings.Name);
					if (oldsettings != null && oldsettings.Guid != settings.Guid)
						WizardUtils.RemoveEthernetSettingElement(oldsettings, _data.ModuleSettingsXmlDoc);
					settings.ReadOnly = true;
					WizardUtils.SetEthernetSettingElement(settings, _data.ModuleSettingsXmlDoc);
				}
			}
			catch
			{ }
		}
		
		/// <summary>
		/// Closes only on Yes. When _data.Saved is true the prompt says setup is unfinished;
		/// otherwise it warns that changes will be lost.
		/// </summary>
		private void MainForm_CancelPressed(object sender, EventArgs e)
		{
			if (PWMessageBox.Show(this, _data.Saved ? "{Configuration is not finished.}" : "{All changes will be lost. Quit?}", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
				Close();
		}

		/// <summary>
		/// Finish only closes the form; it does not call Save itself.
		/// </summary>
		private void MainForm_FinishPressed(object sender, EventArgs e)
		{
			Close();
		}

		/// <summary>
		/// Disposes the designer container, if one exists, then defers to the base form.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		/// <summary>
		/// Sets the form size, icon and title, and hooks Load, CancelPressed and FinishPressed; the
		/// pages are added later, in MainForm_Load.
		/// </summary>
		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(MainForm));
			SuspendLayout();
			// 
			// MainForm
			// 
			ClientSize = new Size(742, 548);
			Icon = (Icon)resources.GetObject("$this.Icon");
			Name = "MainForm";
			Text = "{Configuration Wizard}";
			CancelPressed += new EventHandler(MainForm_CancelPressed);
			FinishPressed += new EventHandler(MainForm_FinishPressed);
			Load += new EventHandler(MainForm_Load);
			ResumeLayout(false);
		}
	}
}
