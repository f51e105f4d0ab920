/*
 * Edits the scan settings of a module in a popup built on the shared module settings form.
 * FillForm loads the first module's values into two combo boxes and a checkbox, and sets a status
 * image for each to show whether the stored value is the default or custom. Change handlers mark a
 * setting as custom when its control changes. Save writes back each custom value, or a marker
 * meaning "default" otherwise, stores the module, then finds or creates the trigger linked to it.
 * SetToDefaults fills in the default values and then marks every setting as default again.
 */
namespace Valnelix.UI.Popups
{
	using System;
	using System.Collections.Generic;
	using System.Windows.Forms;
	using System.ComponentModel;
	using Dal;
	using Controls;
	using Core;

	public class ScanSettingsPopup : Valnelix.UI.Popups.ModuleSettingsPopup
	{
		private System.ComponentModel.IContainer components;

		#region Windows.Forms Controls
		private Valnelix.UI.Controls.PWStatusImage imScanDaylightOverride;
		private Valnelix.UI.Controls.PWStatusImage imScanSwitchOffDelay;
		protected Valnelix.UI.Controls.PWComboBox cbScanSwitchOffDelay;
		protected Valnelix.UI.Controls.PWCheckBox ckScanDaylightOverride;
		protected Valnelix.UI.Controls.PWComboBox cbScanSensitivity;
		protected Valnelix.UI.Controls.PWCheckBox ckScanSetCalibrate;
		protected Valnelix.UI.Controls.PWStatusImage imScanSensitivity;
		private Valnelix.UI.Controls.PWHelpIcon pwHelpIcon3;
		private Valnelix.UI.Controls.PWHelpIcon pwHelpIcon1;
		#endregion

		public ScanSettingsPopup(List<PWModule> mods) : base(mods) 
		{
			// The controls are only created here, so this must run before the list items and tab
			// order below are set.
			InitializeComponent();

			GetTabOrder().AddToTabOrder(new Control[]{cbScanSwitchOffDelay, cbScanSensitivity, ckScanDaylightOverride, ckScanSetCalibrate});

			// Save parses these values with int.Parse, so every entry must stay a whole number.
			cbScanSwitchOffDelay.SetItems(PWTranslate.TranslateList("{1|2|5|10|15|20|30|45|60|90|120|180|240}"));
			cbScanSensitivity.SetItems(PWTranslate.TranslateList("{off|medium|high}"));
			
			GetTabOrder().AddToTabOrder(new Control[]{tbType, tbName, tbFirmware, btEraseLog, tbNetwork, cbRoom, btRoom, cbScanSwitchOffDelay, cbScanSensitivity, ckScanDaylightOverride, ckScanSetCalibrate, cbSedMaintenanceInterval, cbSedMaintenanceDuration, btDefaults, btSave, btCancel});
		}

		protected override void FillForm()
		{
			// General Settings

			base.FillForm();

			// Only the first module's values are shown and saved.
			PWModule mod = _modules[0];

			cbScanSensitivity.SelectedValue = mod.GetScanSensitivity();
			// An empty stored sensitivity, or a negative delay or override below, marks the field
			// as following the default.
			imScanSensitivity.SetToDefault(mod.ScanSensitivity.Length == 0);

			// The delay is matched as text, so a stored delay of 30 selects the entry "30".
			cbScanSwitchOffDelay.SelectedValue = mod.GetScanSwitchOffDelay().ToString();
			// Setting the values above can fire the change handlers, which mark the field custom,
			// so the default flag is set after each value.
			imScanSwitchOffDelay.SetToDefault(mod.ScanSwitchOffDelay < 0);

			ckScanDaylightOverride.Checked = mod.GetScanDaylightOverride();
			imScanDaylightOverride.SetToDefault(mod.ScanDaylightOverride < 0);

			// Calibration can only be requested while daylight override is on.
			ckScanSetCalibrate.Enabled = ckScanDaylightOverride.Checked;
		}

		protected override bool Save()
		{
			// If the base settings fail to save, this module is left untouched.
			if(!base.Save()) return false;

			PWModule mod = _modules[0];

			// general

			mod.ScanSwitchOffDelay   = imScanSwitchOffDelay.IsCustom ? int.Parse(cbScanSwitchOffDelay.SelectedValue.ToString()) : -1;
			// An empty string means the default sensitivity is used.
			mod.ScanSensitivity = (imScanSensitivity.IsCustom) ? cbScanSensitivity.SelectedValue.ToString() : "";
			
			// -1 stores "follow the default"; otherwise 1 or 0 for the checkbox.
			mod.ScanDaylightOverride = imScanDaylightOverride.IsCustom ? ckScanDaylightOverride.Checked ? 1 : 0 : -1;

			mod.Store();
			mod.Refresh();

			// module button

			PWTrigger trigger = PWTrigger.GetByModule(mod, 1);
			// An Id of 0 means no trigger is linked to the module yet. A trigger already named
			// after the module is attached to it instead of building a new one.
			if(trigger.Id == 0)
			{
				// Formatting the translated name with a module named "Hall" puts "Hall" in place
				// of {0}.
				string trigName = "{Scan_{0}}";
				trigger = PWTrigger.GetByName(String.Format(PWTranslate.T(trigName), mod.Name));
				// This call is given the unformatted translated template, not the name just looked
				// up.
				if(trigger.Id > 0) trigger.AddToParent(mod);
            
				else trigger = PWTrigger.CreateFromModule(mod, 1, PWTranslate.T(trigName));
			}

			// The trigger is stored whether it was found by module, found by name or newly
			// created.
			if (trigger != null) trigger.Store();

			// d: Do calibration

			mod.ScanDoCalibration = ckScanSetCalibrate.Checked;

			return true;
		}

		protected override void SetToDefaults()
		{
			base.SetToDefaults ();

			cbScanSensitivity.SelectedValue = PWModule.ScanDefaultSensitivity;

			cbScanSwitchOffDelay.SelectedValue = PWModule.ScanDefaultSwitchOffDelay.ToString();
			// Any default above 0 checks the box; 0 or a negative value leaves it unchecked.
			ckScanDaylightOverride.Checked = PWModule.ScanDefaultDaylightOverride > 0;

			// Calibration has no status image, so it is simply cleared.
			ckScanSetCalibrate.Checked = false;

			// These run after the values are set, because setting the boxes fires the change
			// handlers, which mark each setting as custom.
			imScanSwitchOffDelay.SetToDefault(true);
			imScanSensitivity.SetToDefault(true);
			imScanDaylightOverride.SetToDefault(true);
		}

		private void cbScanSwitchOffDelay_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// This also runs when FillForm or SetToDefaults sets the value, and those methods then
			// set the flag themselves.
			imScanSwitchOffDelay.SetToDefault(false);
		}

		private void cbScanSensitivity_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			imScanSensitivity.SetToDefault(false);
		}

		private void ckScanDaylightOverride_CheckedChanged(object sender, System.EventArgs e)
		{
			imScanDaylightOverride.SetToDefault(false);

			// The same rule as in FillForm, kept in step each time the box is toggled.
			ckScanSetCalibrate.Enabled = ckScanDaylightOverride.Checked;
		}


        #region Dispose

        protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#endregion

		#region Component Designer

		/// <summary>
		/// Creates the scan controls and places them in the inherited settings panel, which starts
		/// at y 164. It then moves the inherited panels to make room: the wake-up panel moves to y
		/// 265. Layout is suspended until all changes are made.
		/// </summary>
		private void InitializeComponent()
		{
			System.Windows.Forms.Label label10;
			System.Windows.Forms.Label label2;
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ScanSettingsPopup));
			cbScanSwitchOffDelay = new Valnelix.UI.Controls.PWComboBox();
			ckScanDaylightOverride = new Valnelix.UI.Controls.PWCheckBox();
			cbScanSensitivity = new Valnelix.UI.Controls.PWComboBox();
			ckScanSetCalibrate = new Valnelix.UI.Controls.PWCheckBox();
			imScanSwitchOffDelay = new Valnelix.UI.Controls.PWStatusImage();
			imScanSensitivity = new Valnelix.UI.Controls.PWStatusImage();
			imScanDaylightOverride = new Valnelix.UI.Controls.PWStatusImage();
			this.pwHelpIcon3 = new Valnelix.UI.Controls.PWHelpIcon();
			this.pwHelpIcon1 = new Valnelix.UI.Controls.PWHelpIcon();
			label10 = new System.Windows.Forms.Label();
			label2 = new System.Windows.Forms.Label();
			this.pnModuleSettingsMain.SuspendLayout();
			this.pnModule.SuspendLayout();
			this.pnWakeUp.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.imSedMaintenanceDuration)).BeginInit();
			this.pnSettingsMain.SuspendLayout();
			this.pnMain.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.imScanSwitchOffDelay)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.imScanSensitivity)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.imScanDaylightOverride)).BeginInit();
			this.SuspendLayout();
			// 
			// pnModuleSettingsMain
			// 
			this.pnModuleSettingsMain.Controls.Add(this.pwHelpIcon1);
			this.pnModuleSettingsMain.Controls.Add(this.pwHelpIcon3);
			this.pnModuleSettingsMain.Controls.Add(this.imScanDaylightOverride);
			this.pnModuleSettingsMain.Controls.Add(this.imScanSensitivity);
			this.pnModuleSettingsMain.Controls.Add(this.imScanSwitchOffDelay);
			this.pnModuleSettingsMain.Controls.Add(this.ckScanSetCalibrate);
			this.pnModuleSettingsMain.Controls.Add(this.cbScanSwitchOffDelay);
			this.pnModuleSettingsMain.Controls.Add(this.ckScanDaylightOverride);
			this.pnModuleSettingsMain.Controls.Add(label2);
			this.pnModuleSettingsMain.Controls.Add(this.cbScanSensitivity);
			this.pnModuleSettingsMain.Controls.Add(label10);
			this.pnModuleSettingsMain.Location = new System.Drawing.Point(0, 164);
			this.pnModuleSettingsMain.Size = new System.Drawing.Size(381, 101);
			// 
			// pnModule
			// 
			this.pnModule.Size = new System.Drawing.Size(381, 154);
			// 
			// pnModules
			// 
			this.pnModules.Location = new System.Drawing.Point(0, 154);
			// 
			// pnWakeUp
			// 
			this.pnWakeUp.Location = new System.Drawing.Point(0, 265);
			this.pnWakeUp.Controls.SetChildIndex(this.cbSedMaintenanceInterval, 0);
			this.pnWakeUp.Controls.SetChildIndex(this.cbSedMaintenanceDuration, 0);
			this.pnWakeUp.Controls.SetChildIndex(this.imSedMaintenanceDuration, 0);
			this.pnWakeUp.Controls.SetChildIndex(this.label6, 0);
			this.pnWakeUp.Controls.SetChildIndex(this.label7, 0);
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(161, 72);
			// 
			// lbMeasuredValue
			// 
			this.lbMeasuredValue.Font = new System.Drawing.Font("Tahoma", 8.25F);
			// 
			// pnSettingsMain
			// 
			this.pnSettingsMain.Size = new System.Drawing.Size(381, 313);
			// 
			// btCancel
			// 
			this.btCancel.Location = new System.Drawing.Point(283, 10);
			// 
			// btSave
			// 
			this.btSave.Location = new System.Drawing.Point(181, 10);
			// 
			// pnMain
			// 
			this.pnMain.Size = new System.Drawing.Size(381, 464);
			// 
			// _lbTitle
			// 
			this._lbTitle.Size = new System.Drawing.Size(137, 19);
			this._lbTitle.Text = "{Scan settings}";
			// 
			// bbBottom
			// 
			this.bbBottom.Location = new System.Drawing.Point(2, 491);
			// 
			// label17
			// 
			label2.AutoSize = true;
			label2.BackColor = System.Drawing.Color.Transparent;
			label2.Location = new System.Drawing.Point(177, 10);
			label2.Name = "label17";
			label2.Size = new System.Drawing.Size(66, 13);
			label2.TabIndex = 39;
			label2.Text = "{Sensitivity}";
			// 
			// label21
			// 
			label10.AutoSize = true;
			label10.BackColor = System.Drawing.Color.Transparent;
			label10.Location = new System.Drawing.Point(6, 10);
			label10.Name = "label21";
			label10.Size = new System.Drawing.Size(119, 13);
			label10.TabIndex = 36;
			label10.Text = "{Scan switch off delay}";
			// 
			// cbScanSwitchOffDelay
			// 
			this.cbScanSwitchOffDelay.Data = null;
			this.cbScanSwitchOffDelay.DisplayMember = "Title";
			this.cbScanSwitchOffDelay.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbScanSwitchOffDelay.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.cbScanSwitchOffDelay.Location = new System.Drawing.Point(23, 26);
			this.cbScanSwitchOffDelay.Name = "cbScanSwitchOffDelay";
			this.cbScanSwitchOffDelay.SelectedItem = null;
			this.cbScanSwitchOffDelay.Size = new System.Drawing.Size(70, 21);
			this.cbScanSwitchOffDelay.TabIndex = 0;
			this.cbScanSwitchOffDelay.ValueMember = "DataValue";
			this.cbScanSwitchOffDelay.SelectedIndexChanged += new System.EventHandler(this.cbScanSwitchOffDelay_SelectedIndexChanged);
			// 
			// ckScanDaylightOverride
			// 
			this.ckScanDaylightOverride.AutoSize = true;
			this.ckScanDaylightOverride.Location = new System.Drawing.Point(23, 55);
			this.ckScanDaylightOverride.Name = "ckScanDaylightOverride";
			this.ckScanDaylightOverride.Size = new System.Drawing.Size(118, 17);
			this.ckScanDaylightOverride.TabIndex = 2;
			this.ckScanDaylightOverride.Text = "{Daylight override}";
			this.ckScanDaylightOverride.UseVisualStyleBackColor = true;
			this.ckScanDaylightOverride.CheckedChanged += new System.EventHandler(this.ckScanDaylightOverride_CheckedChanged);
			// 
			// cbScanSensitivity
			// 
			this.cbScanSensitivity.Data = null;
			this.cbScanSensitivity.DisplayMember = "Title";
			this.cbScanSensitivity.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbScanSensitivity.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.cbScanSensitivity.Location = new System.Drawing.Point(194, 26);
			this.cbScanSensitivity.Name = "cbScanSensitivity";
			this.cbScanSensitivity.SelectedItem = null;
			this.cbScanSensitivity.Size = new System.Drawing.Size(89, 21);
			this.cbScanSensitivity.TabIndex = 1;
			this.cbScanSensitivity.ValueMember = "DataValue";
			this.cbScanSensitivity.SelectedIndexChanged += new System.EventHandler(this.cbScanSensitivity_SelectedIndexChanged);
			// 
			// ckScanSetCalibrate
			// 
			this.ckScanSetCalibrate.AutoSize = true;
			this.ckScanSetCalibrate.Location = new System.Drawing.Point(42, 78);
			this.ckScanSetCalibrate.Name = "ckScanSetCalibrate";
			this.ckScanSetCalibrate.Size = new System.Drawing.Size(161, 17);
			this.ckScanSetCalibrate.TabIndex = 3;
			this.ckScanSetCalibrate.Text = "{Calibrate at next wake-up}";
			this.ckScanSetCalibrate.UseVisualStyleBackColor = true;
			// 
			// imScanSwitchOffDelay
			// 
			this.imScanSwitchOffDelay.BackColor = System.Drawing.Color.Transparent;
			this.imScanSwitchOffDelay.Location = new System.Drawing.Point(9, 29);
			this.imScanSwitchOffDelay.Name = "imScanSwitchOffDelay";
			this.imScanSwitchOffDelay.Size = new System.Drawing.Size(14, 14);
			this.imScanSwitchOffDelay.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this.imScanSwitchOffDelay.Status = Valnelix.UI.Controls.PWStatusImage.StatusValues.Default;
			this.imScanSwitchOffDelay.TabIndex = 66;
			this.imScanSwitchOffDelay.TabStop = false;
			// 
			// imScanSensitivity
			// 
			this.imScanSensitivity.BackColor = System.Drawing.Color.Transparent;
			this.imScanSensitivity.Location = new System.Drawing.Point(180, 29);
			this.imScanSensitivity.Name = "imScanSensitivity";
			this.imScanSensitivity.Size = new System.Drawing.Size(14, 14);
			this.imScanSensitivity.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this.imScanSensitivity.Status = Valnelix.UI.Controls.PWStatusImage.StatusValues.Default;
			this.imScanSensitivity.TabIndex = 66;
			this.imScanSensitivity.TabStop = false;
			// 
			// imScanDaylightOverride
			// 
			this.imScanDaylightOverride.BackColor = System.Drawing.Color.Transparent;
			this.imScanDaylightOverride.Location = new System.Drawing.Point(9, 55);
			this.imScanDaylightOverride.Name = "imScanDaylightOverride";
			this.imScanDaylightOverride.Size = new System.Drawing.Size(14, 14);
			this.imScanDaylightOverride.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this.imScanDaylightOverride.Status = Valnelix.UI.Controls.PWStatusImage.StatusValues.Default;
			this.imScanDaylightOverride.TabIndex = 68;
			this.imScanDaylightOverride.TabStop = false;
			// 
			// pwHelpIcon3
			// 
			this.pwHelpIcon3.BackColor = System.Drawing.Color.Transparent;
			this.pwHelpIcon3.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.pwHelpIcon3.ForeColor = System.Drawing.Color.White;
			this.pwHelpIcon3.HelpText = "{rtf:SED, Scan Switch off delay}";
			this.pwHelpIcon3.HelpTitle = "{Scan switch off delay}";
			this.pwHelpIcon3.Image = ((System.Drawing.Image)(resources.GetObject("pwHelpIcon3.Image")));
			this.pwHelpIcon3.ImageInflation = 1;
			this.pwHelpIcon3.ImageOnControl = System.Windows.Forms.ImageLayout.Center;
			this.pwHelpIcon3.Location = new System.Drawing.Point(98, 28);
			this.pwHelpIcon3.Name = "pwHelpIcon3";
			this.pwHelpIcon3.Size = new System.Drawing.Size(18, 18);
			this.pwHelpIcon3.StatusLocation = new System.Drawing.Point(0, 0);
			this.pwHelpIcon3.StatusSize = 0;
			this.pwHelpIcon3.TabIndex = 87;
			this.pwHelpIcon3.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
			this.pwHelpIcon3.TextTop = 0;
			this.pwHelpIcon3.Title = "";
			this.pwHelpIcon3.ToolTipText = null;
			// 
			// pwHelpIcon1
			// 
			this.pwHelpIcon1.BackColor = System.Drawing.Color.Transparent;
			this.pwHelpIcon1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.pwHelpIcon1.ForeColor = System.Drawing.Color.White;
			this.pwHelpIcon1.HelpText = "{rtf:Scan, Daylight override}";
			this.pwHelpIcon1.HelpTitle = "{Daylight override}";
			this.pwHelpIcon1.Image = ((System.Drawing.Image)(resources.GetObject("pwHelpIcon1.Image")));
			this.pwHelpIcon1.ImageInflation = 1;
			this.pwHelpIcon1.ImageOnControl = System.Windows.Forms.ImageLayout.Center;
			this.pwHelpIcon1.Location = new System.Drawing.Point(263, 55);
			this.pwHelpIcon1.Name = "pwHelpIcon1";
			this.pwHelpIcon1.Size = new System.Drawing.Size(18, 18);
			this.pwHelpIcon1.StatusLocation = new System.Drawing.Point(0, 0);
			this.pwHelpIcon1.StatusSize = 0;
			this.pwHelpIcon1.TabIndex = 88;
			this.pwHelpIcon1.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
			this.pwHelpIcon1.TextTop = 0;
			this.pwHelpIcon1.Title = "";
			this.pwHelpIcon1.ToolTipText = null;
			// 
			// ScanSettingsPopup
			// 
			this.ClientSize = new System.Drawing.Size(385, 503);
			this.DefaultButtonVisible = true;
			this.Name = "ScanSettingsPopup";
			this.Text = "{Scan settings}";
			this.pnModuleSettingsMain.ResumeLayout(false);
			this.pnModuleSettingsMain.PerformLayout();
			this.pnModule.ResumeLayout(false);
			this.pnModule.PerformLayout();
			this.pnWakeUp.ResumeLayout(false);
			this.pnWakeUp.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.imSedMaintenanceDuration)).EndInit();
			this.pnSettingsMain.ResumeLayout(false);
			this.pnMain.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.imScanSwitchOffDelay)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.imScanSensitivity)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.imScanDaylightOverride)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

	}
}
