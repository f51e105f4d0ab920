/*
 * Lets the user edit the electricity usage tariff in a wizard: a date range, a base price, a CO2
 * factor and an optional peak price with an hour range. When the page is shown, it loads the usage
 * tariff that covers now, or gets one from PWCore.AddNewTariff, fills the controls through
 * RefreshTariff and starts tmStatus. While the page is visible, tmStatus enables Next only when
 * the inputs are valid. Going forward runs SaveTariff, which stores the usage tariff, adds a
 * production copy when no production tariff covers now, recalculates logged usage and only then
 * lets the wizard move on.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Valnelix.Util;
using Valnelix.UI.Wizard.Controls;
using Valnelix.UI.Wizard.Forms;
using Valnelix.Dal;
using Valnelix.UI;
using Valnelix.UI.Controls;
using Valnelix.Core;

namespace ValdeTor.Pages
{
	public class TariffSetupPage : ConfigWizardPage
	{
		// Required designer variable.
		private IContainer components;
		private Label label12;
		private PWNumberBox tbCo2emission;
		private Label label13;
		private Label label4;
		private Label label5;
		private Label label7;
		private PWDateTimePicker dtStartDate;
		private PWNumberBox tbTariff;
		private PWDateTimePicker dtEndDate;
		private Label lbTariff;
		private Panel pnPeakTariff;
		private PWComboBox cbPeakEnd;
		private PWComboBox cbPeakStart;
		private Label label11;
		private Label label10;
		private PWNumberBox tbPeakTariff;
		private Label label9;
		private Label label8;
		private PWCheckBox ckPeak;
		private PWRtfBox rtfControler;
		private Timer tmStatus;
		private PWHelpIcon pwHelpIcon1;

		/// <summary>
		/// The tariff being edited, set on each show and read by SaveTariff without a null check,
		/// so SaveTariff relies on OnShow having run first.
		/// </summary>
		private PWTariff _currentTariff;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new Container();
			ComponentResourceManager resources = new ComponentResourceManager(typeof(TariffSetupPage));
			this.label12 = new Label();
			this.tbCo2emission = new PWNumberBox();
			this.label13 = new Label();
			this.label4 = new Label();
			this.label5 = new Label();
			this.label7 = new Label();
			this.dtStartDate = new PWDateTimePicker();
			this.tbTariff = new PWNumberBox();
			this.dtEndDate = new PWDateTimePicker();
			this.lbTariff = new Label();
			this.pnPeakTariff = new Panel();
			this.cbPeakEnd = new PWComboBox();
			this.cbPeakStart = new PWComboBox();
			this.label11 = new Label();
			this.label10 = new Label();
			this.tbPeakTariff = new PWNumberBox();
			this.label9 = new Label();
			this.label8 = new Label();
			this.ckPeak = new PWCheckBox();
			this.rtfControler = new PWRtfBox();
			this.tmStatus = new Timer(this.components);
			this.pwHelpIcon1 = new PWHelpIcon();
			this.pnPeakTariff.SuspendLayout();
			this.SuspendLayout();
			// 
			// label12
			// 
			this.label12.AutoSize = true;
			this.label12.Location = new System.Drawing.Point(246, 130);
			this.label12.Name = "label12";
			this.label12.Size = new System.Drawing.Size(55, 13);
			this.label12.TabIndex = 89;
			this.label12.Text = "{kg/kWh}";
			// 
			// tbCo2emission
			// 
			this.tbCo2emission.AcceptNegative = false;
			this.tbCo2emission.FormatString = "0.000";
			this.tbCo2emission.Location = new System.Drawing.Point(181, 127);
			this.tbCo2emission.MaxLength = 12;
			this.tbCo2emission.Name = "tbCo2emission";
			this.tbCo2emission.Size = new System.Drawing.Size(54, 20);
			this.tbCo2emission.TabIndex = 88;
			this.tbCo2emission.Text = "0,000";
			this.tbCo2emission.TextAlign = HorizontalAlignment.Right;
			this.tbCo2emission.Value = 0;
			// 
			// label13
			// 
			this.label13.AutoSize = true;
			this.label13.Location = new System.Drawing.Point(178, 111);
			this.label13.Name = "label13";
			this.label13.Size = new System.Drawing.Size(79, 13);
			this.label13.TabIndex = 87;
			this.label13.Text = "{CO2 emission}";
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(10, 68);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(61, 13);
			this.label4.TabIndex = 80;
			this.label4.Text = "{Start date}";
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(178, 68);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(58, 13);
			this.label5.TabIndex = 81;
			this.label5.Text = "{End date}";
			// 
			// label7
			// 
			this.label7.AutoSize = true;
			this.label7.Location = new System.Drawing.Point(73, 130);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(49, 13);
			this.label7.TabIndex = 86;
			this.label7.Text = "{€/kWh}";
			// 
			// dtStartDate
			// 
			this.dtStartDate.Format = DateTimePickerFormat.Short;
			this.dtStartDate.Location = new System.Drawing.Point(13, 85);
			this.dtStartDate.MinDate = new DateTime(2007, 6, 1, 0, 0, 0, 0);
			this.dtStartDate.Name = "dtStartDate";
			this.dtStartDate.Size = new System.Drawing.Size(86, 20);
			this.dtStartDate.TabIndex = 82;
			this.dtStartDate.ValueChanged += new EventHandler(this.dtStartDate_ValueChanged);
			// 
			// tbTariff
			// 
			this.tbTariff.AcceptNegative = false;
			this.tbTariff.FormatString = "0.0000";
			this.tbTariff.Location = new System.Drawing.Point(13, 127);
			this.tbTariff.MaxLength = 12;
			this.tbTariff.Name = "tbTariff";
			this.tbTariff.Size = new System.Drawing.Size(54, 20);
			this.tbTariff.TabIndex = 85;
			this.tbTariff.Text = "0,0000";
			this.tbTariff.TextAlign = HorizontalAlignment.Right;
			this.tbTariff.Value = 0;
			// 
			// dtEndDate
			// 
			this.dtEndDate.Format = DateTimePickerFormat.Short;
			this.dtEndDate.Location = new System.Drawing.Point(181, 85);
			this.dtEndDate.MinDate = new DateTime(2007, 6, 1, 0, 0, 0, 0);
			this.dtEndDate.Name = "dtEndDate";
			this.dtEndDate.Size = new System.Drawing.Size(86, 20);
			this.dtEndDate.TabIndex = 83;
			this.dtEndDate.ValueChanged += new EventHandler(this.dtEndDate_ValueChanged);
			// 
			// lbTariff
			// 
			this.lbTariff.AutoSize = true;
			this.lbTariff.Location = new System.Drawing.Point(10, 111);
			this.lbTariff.Name = "lbTariff";
			this.lbTariff.Size = new System.Drawing.Size(68, 13);
			this.lbTariff.TabIndex = 84;
			this.lbTariff.Text = "{Power tariff}";
			// 
			// pnPeakTariff
			// 
			this.pnPeakTariff.Controls.Add(this.cbPeakEnd);
			this.pnPeakTariff.Controls.Add(this.cbPeakStart);
			this.pnPeakTariff.Controls.Add(this.label11);
			this.pnPeakTariff.Controls.Add(this.label10);
			this.pnPeakTariff.Controls.Add(this.tbPeakTariff);
			this.pnPeakTariff.Controls.Add(this.label9);
			this.pnPeakTariff.Controls.Add(this.label8);
			this.pnPeakTariff.Location = new System.Drawing.Point(36, 150);
			this.pnPeakTariff.Name = "pnPeakTariff";
			this.pnPeakTariff.Size = new System.Drawing.Size(323, 42);
			this.pnPeakTariff.TabIndex = 91;
			// 
			// cbPeakEnd
			// 
			this.cbPeakEnd.Data = null;
			this.cbPeakEnd.DisplayMember = "Title";
			this.cbPeakEnd.FormattingEnabled = true;
			this.cbPeakEnd.Location = new System.Drawing.Point(237, 19);
			this.cbPeakEnd.Name = "cbPeakEnd";
			this.cbPeakEnd.SelectedItem = null;
			this.cbPeakEnd.Size = new System.Drawing.Size(59, 21);
			this.cbPeakEnd.TabIndex = 71;
			this.cbPeakEnd.ValueMember = "DataValue";
			this.cbPeakEnd.SelectedIndexChanged += new EventHandler(this.cbPeakEnd_SelectedIndexChanged);
			// 
			// cbPeakStart
			// 
			this.cbPeakStart.Data = null;
			this.cbPeakStart.DisplayMember = "Title";
			this.cbPeakStart.FormattingEnabled = true;
			this.cbPeakStart.Location = new System.Drawing.Point(144, 20);
			this.cbPeakStart.Name = "cbPeakStart";
			this.cbPeakStart.SelectedItem = null;
			this.cbPeakStart.Size = new System.Drawing.Size(59, 21);
			this.cbPeakStart.TabIndex = 70;
			this.cbPeakStart.ValueMember = "DataValue";
			this.cbPeakStart.SelectedIndexChanged += new EventHandler(this.cbPeakStart_SelectedIndexChanged);
			// 
			// label11
			// 
			this.label11.AutoSize = true;
			this.label11.Location = new System.Drawing.Point(234, 4);
			this.label11.Name = "label11";
			this.label11.Size = new System.Drawing.Size(28, 13);
			this.label11.TabIndex = 69;
			this.label11.Text = "{To}";
			// 
			// label10
			// 
			this.label10.AutoSize = true;
			this.label10.Location = new System.Drawing.Point(141, 4);
			this.label10.Name = "label10";
			this.label10.Size = new System.Drawing.Size(38, 13);
			this.label10.TabIndex = 67;
			this.label10.Text = "{From}";
			// 
			// tbPeakTariff
			// 
			this.tbPeakTariff.AcceptNegative = false;
			this.tbPeakTariff.FormatString = "0.0000";
			this.tbPeakTariff.Location = new System.Drawing.Point(6, 20);
			this.tbPeakTariff.MaxLength = 12;
			this.tbPeakTariff.Name = "tbPeakTariff";
			this.tbPeakTariff.Size = new System.Drawing.Size(54, 20);
			this.tbPeakTariff.TabIndex = 64;
			this.tbPeakTariff.Text = "0,0000";
			this.tbPeakTariff.TextAlign = HorizontalAlignment.Right;
			this.tbPeakTariff.Value = 0;
			// 
			// label9
			// 
			this.label9.AutoSize = true;
			this.label9.Location = new System.Drawing.Point(3, 4);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(63, 13);
			this.label9.TabIndex = 63;
			this.label9.Text = "{Peak tariff}";
			// 
			// label8
			// 
			this.label8.AutoSize = true;
			this.label8.Location = new System.Drawing.Point(63, 23);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(49, 13);
			this.label8.TabIndex = 65;
			this.label8.Text = "{€/kWh}";
			// 
			// ckPeak
			// 
			this.ckPeak.AutoSize = true;
			this.ckPeak.Location = new System.Drawing.Point(13, 155);
			this.ckPeak.Name = "ckPeak";
			this.ckPeak.Size = new System.Drawing.Size(15, 14);
			this.ckPeak.TabIndex = 90;
			this.ckPeak.UseVisualStyleBackColor = true;
			this.ckPeak.CheckedChanged += new EventHandler(this.ckPeak_CheckedChanged);
			// 
			// rtfControler
			// 
			this.rtfControler.Location = new System.Drawing.Point(12, 3);
			this.rtfControler.Name = "rtfControler";
			this.rtfControler.Rtf = "{\\rtf1\\ansi\\ansicpg1252\\deff0\\deflang1043{\\fonttbl{\\f0\\fnil\\fcharset0 Tahom" +
				"a;}}\r\n\\viewkind4\\uc1\\pard\\f0\\fs17\\{rtf:Enter tariff details.\\}\\b\\par\r\n}\r\n";
			this.rtfControler.Size = new System.Drawing.Size(481, 57);
			this.rtfControler.TabIndex = 94;
			// 
			// tmStatus
			// 
			this.tmStatus.Interval = 200;
			this.tmStatus.Tick += new EventHandler(this.tmStatus_Tick);
			// 
			// pwHelpIcon1
			// 
			this.pwHelpIcon1.BackColor = System.Drawing.Color.Transparent;
			this.pwHelpIcon1.Font = new Font(Valnelix.UI.Util.FontName, 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.pwHelpIcon1.ForeColor = System.Drawing.Color.White;
			this.pwHelpIcon1.HelpText = "{rtf:Tariffs, Tariff settings}";
			this.pwHelpIcon1.HelpTitle = "{Tariffs}";
			this.pwHelpIcon1.Image = ((System.Drawing.Image)(resources.GetObject("pwHelpIcon1.Image")));
			this.pwHelpIcon1.ImageInflation = 1;
			this.pwHelpIcon1.ImageOnControl = ImageLayout.Center;
			this.pwHelpIcon1.Location = new System.Drawing.Point(339, 68);
			this.pwHelpIcon1.Name = "pwHelpIcon1";
			this.pwHelpIcon1.Size = new System.Drawing.Size(20, 19);
			this.pwHelpIcon1.StatusLocation = new System.Drawing.Point(0, 0);
			this.pwHelpIcon1.StatusSize = 0;
			this.pwHelpIcon1.TabIndex = 95;
			this.pwHelpIcon1.TextOnImage = TextImageRelation.Overlay;
			this.pwHelpIcon1.TextTop = 0;
			this.pwHelpIcon1.Title = "";
			// 
			// TariffSetupPage
			// 
			this.Controls.Add(this.pwHelpIcon1);
			this.Controls.Add(this.rtfControler);
			this.Controls.Add(this.pnPeakTariff);
			this.Controls.Add(this.ckPeak);
			this.Controls.Add(this.label12);
			this.Controls.Add(this.tbCo2emission);
			this.Controls.Add(this.label13);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.label7);
			this.Controls.Add(this.dtStartDate);
			this.Controls.Add(this.tbTariff);
			this.Controls.Add(this.dtEndDate);
			this.Controls.Add(this.lbTariff);
			this.Name = "TariffSetupPage";
			this.BeforeNextPage += new PWWizardPage.PageCancelEventHandler(this.TariffSetupPage_BeforeNextPage);
			this.OnShow += new PWWizardPage.PageHandledEventHandler(this.TariffSetupPage_OnShow);
			this.pnPeakTariff.ResumeLayout(false);
			this.pnPeakTariff.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		
		public TariffSetupPage()
		{
			//
			// The InitializeComponent() call is required for Windows Forms designer support.
			//
			InitializeComponent();

			for (int i = 0; i <= 24; i++)
			{
				// Every item carries value 0, so the selected index is the only thing that
				// matters. Start items are 00:00..23:00 and end items are 01:00..24:00, so start
				// index 7 shows 07:00 and end index 7 shows 08:00.
				PWItem item = new PWItem(0, string.Format("{0:00}:00", i));
				if (i < 24) cbPeakStart.Items.Add(item);
				if (i > 0) cbPeakEnd.Items.Add(item);
			}
		}

		private void TariffSetupPage_OnShow(object sender, Valnelix.UI.Wizard.Controls.PageHandledEventArgs e)
		{
			if (Visible)
			{
				Wizard.Status = IndicatorText;
				// GetByDate returns a tariff with Id 0 when none covers the date, and a new tariff
				// is then created to edit.
				_currentTariff = PWTariff.GetByDate(DateTime.Now, PWEnum.LogDataType.ElectricityUsage);
				if (_currentTariff.Id == 0) _currentTariff = PWCore.AddNewTariff();
				RefreshTariff(_currentTariff);
				// The validation timer runs only while the page is visible and is stopped when it
				// is hidden, so it never changes the buttons of another page.
				tmStatus.Start();
			}
			else
			{
				tmStatus.Stop();
			}
		}

		/// <summary>
		/// Cancel is set first so the wizard never advances by itself; the page moves on only after
		/// SaveTariff succeeds.
		/// </summary>
		private void TariffSetupPage_BeforeNextPage(object sender, System.ComponentModel.CancelEventArgs e)
		{
			e.Cancel = true;
			if (!SaveTariff()) return;

			// Go to the next page.
			Wizard.GotoPage(PageIndex + 1);
		}

		private void RefreshTariff(PWTariff tar)
		{
			if (tar == null || tar.Id == 0)
			{
				ckPeak.Checked = false;
				// With no stored tariff, the start defaults to the first day of the current month
				// and the end to ten years later.
				dtStartDate.Value = DateTime.Today.AddDays(1 - DateTime.Today.Day);
				// For example, on the 17th, AddDays(-16) gives the 1st of the month, and the end
				// becomes the 1st of the same month ten years later.
				dtEndDate.Value = dtStartDate.Value.AddYears(10);
				tbTariff.Value = tbPeakTariff.Value = 0;
				tbCo2emission.Value = PWSetting.GetByName("kgCO2PerkWh").Float;
				// Index -1 clears both combos, so checking ckPeak later still fails validation
				// until a start hour is picked.
				cbPeakStart.SelectedIndex = cbPeakEnd.SelectedIndex = -1;
				pnPeakTariff.Enabled = ckPeak.Checked;
			}
			else
			{
				dtStartDate.Value = tar.StartDate;
				dtEndDate.Value = tar.EndDate;
				tbTariff.Value = tar.Tariff;
				tbCo2emission.Value = tar.CO2PerkWh;

				if (tar.HasPeakTariff)
				{
					ckPeak.Checked = true;
					tbPeakTariff.Value = tar.PeakTariff;
					// The stored peak hours are used directly as combo indexes, matching how
					// SaveTariff writes them.
					cbPeakStart.SelectedIndex = tar.FirstPeakHour;
					cbPeakEnd.SelectedIndex = tar.LastPeakHour;
					pnPeakTariff.Enabled = true;
				}
				else
				{
					ckPeak.Checked = false;
					tbPeakTariff.Value = 0;
					cbPeakStart.SelectedIndex = cbPeakEnd.SelectedIndex = -1;
					pnPeakTariff.Enabled = false;
				}
			}

            // The same label rule is applied in ckPeak_CheckedChanged, so the label matches the
            // checkbox however its state was set.
            lbTariff.Text = _T(ckPeak.Checked ? "{Offpeak tariff}" : "{Tariff}");
		}

		private void ckPeak_CheckedChanged(object sender, EventArgs e)
		{
            pnPeakTariff.Enabled = ckPeak.Checked;
            lbTariff.Text = _T(ckPeak.Checked ? "{Offpeak tariff}" : "{Tariff}");
		}

		private void dtStartDate_ValueChanged(object sender, EventArgs e)
		{
			// Only user edits are acted on, so values set in code, such as those in RefreshTariff,
			// do not trigger this adjustment.
			if (!((PWDateTimePicker)sender).Focused) return;
			// This makes the end equal to the start, which validation still rejects because it
			// needs end > start, so Next stays off until a later end date is chosen.
			if (dtEndDate.Value < dtStartDate.Value) dtEndDate.Value = dtStartDate.Value;
		}

		private void dtEndDate_ValueChanged(object sender, EventArgs e)
		{
			if (!((PWDateTimePicker)sender).Focused) return;
			// Only the end date is moved when it is earlier than the start; the start date is
			// never changed from here.
			if (dtEndDate.Value < dtStartDate.Value) dtEndDate.Value = dtStartDate.Value;
		}

		private void cbPeakStart_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Only user selections are acted on, so the indexes RefreshTariff assigns are left as
			// they are.
			if (!((ComboBox)sender).Focused) return;
			// For example, with start index 10 (10:00) and end index 7 (08:00), the end is raised
			// to index 10, which shows 11:00.
			if (cbPeakEnd.SelectedIndex < cbPeakStart.SelectedIndex) cbPeakEnd.SelectedIndex = cbPeakStart.SelectedIndex;
		}

		private void cbPeakEnd_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (!((ComboBox)sender).Focused) return;
			if (cbPeakEnd.SelectedIndex < cbPeakStart.SelectedIndex) cbPeakEnd.SelectedIndex = cbPeakStart.SelectedIndex;
		}

		private bool SaveTariff()
		{
			PWTariff tar = _currentTariff;
			// These fields are set before validation, so they are written to _currentTariff even
			// when the method returns false.
			tar.Status = 1;
			tar.CompanyName = _T("{Default}");
			tar.ProductName = _T("{Default}");
			tar.Name = _T("{Tariff 1}");

			// This is the same check tmStatus_Tick uses, so the two must change together. A peak
			// tariff needs a positive price, a start hour and an end index not below the start index.
			if (dtEndDate.Value <= dtStartDate.Value ||
				tbTariff.Value <= 0 ||
				(ckPeak.Checked && (
					tbPeakTariff.Value <= 0 ||
					cbPeakStart.SelectedIndex < 0 ||
					cbPeakEnd.SelectedIndex < cbPeakStart.SelectedIndex)))
			{
				return false;
			}

			// Fix the end date if required.
			DateTime tmpDate = dtEndDate.Value;
			if (tmpDate.CompareTo(dtStartDate.Value) < 0) dtEndDate.Value = dtStartDate.Value;
			
			tar.StartDate = dtStartDate.Value;
			tar.EndDate = dtEndDate.Value;
			tar.Tariff = tbTariff.Value;
			tar.CO2PerkWh = tbCo2emission.Value;
			if (!ckPeak.Checked)
			{
				tar.PeakTariff = 0;
				// With peak off, both hours are stored as -1, the same value RefreshTariff uses to
				// clear the combos.
				tar.FirstPeakHour = tar.LastPeakHour = -1;
			}
			else
			{
				tar.PeakTariff = tbPeakTariff.Value;
				// The combo indexes are stored as they are: start index 7 shows 07:00, and end
				// index 7 shows 08:00 but is stored as 7.
				tar.FirstPeakHour = cbPeakStart.SelectedIndex;
				tar.LastPeakHour = cbPeakEnd.SelectedIndex;
			}
			// The usage tariff is stored before it is cloned, so the production copy gets the
			// saved values.
			tar.Store();
			_currentTariff = tar;
			
			// Also save the tariff for Production if does not exists.
			PWTariff tarP = PWTariff.GetByDate(DateTime.Now, PWEnum.LogDataType.ElectricityProduction);
			// A production tariff is added only when none covers now. An existing one is left
			// unchanged.
			if (tarP.Id == 0)
			{
				tarP = tar.Clone() as PWTariff;
				tarP.Type = (int)PWEnum.LogDataType.ElectricityProduction;
				// The name is the usage tariff's name followed by the translated production text
				// in parentheses.
				tarP.Name = string.Format("{0} ({1})", tar.Name, _T("{Production}"));
				// The production copy stores no CO2 figure.
				tarP.CO2PerkWh = 0;
				tarP.Store();
			}

			Wizard.Status = "{Recalculating...}";
			// Navigation and the form are disabled while stored usage is recalculated, so the user
			// cannot leave the page mid-run.
			Wizard.EnabledNavigationButtons = WizardForm.NavigationButtons.None;
			Wizard.Enabled = false;
			// The recalculation runs synchronously between disabling and re-enabling the wizard.
			PWApplianceLog.ResetTariff(tar);
			Wizard.Enabled = true;
			// Next is not enabled here; the next tmStatus tick turns it back on if the inputs are
			// still valid.
			Wizard.EnabledNavigationButtons = WizardForm.NavigationButtons.Cancel | WizardForm.NavigationButtons.Back;

			// Check whether there is a tariff for today
			if (PWTariff.GetByDate(DateTime.Now.Date, PWEnum.LogDataType.ElectricityUsage).Id == 0)
			{
				// This happens when the saved range does not cover today, for example with a start
				// date in the future. The tariff is already stored, but returning false keeps the
				// wizard on this page.
				PWMessageBox.Show(this, _F("{No '{0}' tariff for date {1}.}", ((PWItem)PWTariff.TypeList[((int)PWEnum.LogDataType.ElectricityUsage).ToString()]).Title, DateTime.Now.ToShortDateString()), MessageBoxButtons.OK, MessageBoxIcon.Information, 120, DialogResult.No);
				return false;
			}
			return true;
		}

		private void tmStatus_Tick(object sender, EventArgs e)
		{
			// This runs every 200 ms while the page is visible and mirrors the validation in
			// SaveTariff to set the navigation buttons.
			if (dtEndDate.Value <= dtStartDate.Value ||
				tbTariff.Value <= 0 ||
				(ckPeak.Checked && (
					tbPeakTariff.Value <= 0 ||
					cbPeakStart.SelectedIndex < 0 ||
					cbPeakEnd.SelectedIndex < cbPeakStart.SelectedIndex)))
			{
				// When the inputs are invalid, only Cancel is enabled, so Back is disabled as well
				// as Next.
				Wizard.EnabledNavigationButtons = WizardForm.NavigationButtons.Cancel;
			}
			else
			{
				Wizard.EnabledNavigationButtons = WizardForm.NavigationButtons.Cancel | WizardForm.NavigationButtons.Back | WizardForm.NavigationButtons.Next;
			}
		}
	}
}
