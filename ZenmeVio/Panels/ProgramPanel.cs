/*
 * Edits the startup backup, its repeat hour, the currency symbol and the export separator. Init
 * loads them from PWSetting and PWSettings, with defaults where a setting is missing, and then
 * syncs which fields are enabled. Save checks the backup fields, writes every setting and flushes
 * the storage cache. Only then does it ask MainForm to set up the daily backup again.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Valnelix.Dal;
using Valnelix.Settings;
using Valnelix.UI;
using Valnelix.UI.Controls;

namespace ZenmeVio.Panels
{
    /// <summary>
    /// Settings page of the program: the settings the program reads that no other page sets (the
    /// daily backup MainForm makes at startup, the currency, the export separator). Save stores
    /// them.
    /// </summary>
    public class ProgramPanel : PWSubPanel
    {
        private System.ComponentModel.IContainer components;
        private PWPanel pnProgram;
        private PWCheckBox ckBackupAtStartup;
        private Label lbBackupPath;
        private PWTextBox tbBackupPath;
        private Label lbRepeatHour;
        private PWNumberBox nbRepeatHour;
        private Label lbCurrency;
        private PWTextBox tbCurrency;
        private Label lbSeparator;
        private PWTextBox tbSeparator;
        private PWTextButton btSave;

        public ProgramPanel()
        {
            InitializeComponent();
        }

        public override void Init(bool firsttime)
        {
            if (firsttime)
                GetTabOrder().AddToTabOrder(ckBackupAtStartup, tbBackupPath, nbRepeatHour, tbCurrency, tbSeparator, btSave);
            base.Init(firsttime);
            ckBackupAtStartup.Checked = PWSetting.GetByName("BackupAtStartup").Bool;
            tbBackupPath.Text = PWSetting.GetByName("StartupBackupPath").GetString("");
            // Defaults are -1 for the hour, meaning no repeat, and the current culture's list
            // separator for the separator.
            nbRepeatHour.Value = PWSetting.GetByName("BackupRepeatHour").GetInt(-1);
            tbCurrency.Text = PWSettings.CurrencySymbol;
            tbSeparator.Text = PWSetting.GetByName("ExportSeperator").GetString(System.Globalization.CultureInfo.CurrentCulture.TextInfo.ListSeparator);
            // Runs the handler directly so the enabled state matches the loaded value even if
            // Checked did not change and no event fired.
            ckBackupAtStartup_CheckedChanged(null, null);
        }

        private void ckBackupAtStartup_CheckedChanged(object sender, EventArgs e)
        {
            // The folder and hour are editable only while backing up at startup is on.
            tbBackupPath.Enabled = nbRepeatHour.Enabled = ckBackupAtStartup.Checked;
        }

        private void btSave_Click(object sender, EventArgs e)
        {
            int hour = (int)nbRepeatHour.Value;
            // Checked only when backing up is on: a blank folder or an hour above 23 stops the
            // save with nothing written. Negative hours pass, since -1 means no repeat.
            if (ckBackupAtStartup.Checked && (tbBackupPath.Text.Trim().Length == 0 || hour > 23))
            {
                PWMessageBox.Show(this, "{Please enter a backup folder and an hour from 0 to 23 (-1: no repeat).}", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }
            // The backup values are written even when backing up is off.
            PWSetting.GetByName("BackupAtStartup").Bool = ckBackupAtStartup.Checked;
            PWSetting.GetByName("StartupBackupPath").String = tbBackupPath.Text.Trim();
            PWSetting.GetByName("BackupRepeatHour").Int = hour;
            // A blank currency or an empty separator leaves the stored value unchanged; the
            // separator box holds at most one character.
            if (tbCurrency.Text.Trim().Length > 0)
                PWSettings.CurrencySymbol = tbCurrency.Text.Trim();
            if (tbSeparator.Text.Length > 0)
                PWSetting.GetByName("ExportSeperator").String = tbSeparator.Text;
            // The settings are written and flushed before MainForm's daily backup is set up again.
            PWClassObject.FlushStorageCache("ProgramPanel.btSave_Click");
            // the daily backup timer follows the new settings
            MainForm.Instance.CreateDailyBackup();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Labels sit at x 20; InitializeComponent spaces them 46 pixels apart, each 16 pixels
        /// above its field.
        /// </summary>
        private static Label NewLabel(string text, int y)
        {
            Label lb = new Label();
            lb.AutoSize = true;
            lb.Location = new Point(20, y);
            lb.Text = text;
            return lb;
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            pnProgram = new PWPanel();
            ckBackupAtStartup = new PWCheckBox();
            lbBackupPath = NewLabel("{Backup folder}", 50);
            tbBackupPath = new PWTextBox();
            lbRepeatHour = NewLabel("{Repeat daily at hour (-1: not)}", 96);
            nbRepeatHour = new PWNumberBox();
            lbCurrency = NewLabel("{Currency}", 142);
            tbCurrency = new PWTextBox();
            lbSeparator = NewLabel("{Export separator}", 188);
            tbSeparator = new PWTextBox();
            btSave = new PWTextButton();
            pnProgram.SuspendLayout();
            SuspendLayout();
            // 
            // ckBackupAtStartup
            // 
            ckBackupAtStartup.AutoSize = true;
            ckBackupAtStartup.Location = new Point(20, 20);
            ckBackupAtStartup.Name = "ckBackupAtStartup";
            ckBackupAtStartup.Text = "{Back up at startup}";
            ckBackupAtStartup.CheckedChanged += ckBackupAtStartup_CheckedChanged;
            // 
            // text boxes
            // 
            tbBackupPath.Location = new Point(23, 66);
            tbBackupPath.Name = "tbBackupPath";
            tbBackupPath.Size = new Size(300, 21);
            nbRepeatHour.AcceptNegative = true;
            nbRepeatHour.FormatString = "0";
            nbRepeatHour.Location = new Point(23, 112);
            nbRepeatHour.Name = "nbRepeatHour";
            nbRepeatHour.Size = new Size(50, 21);
            nbRepeatHour.TextAlign = HorizontalAlignment.Right;
            tbCurrency.Location = new Point(23, 158);
            tbCurrency.Name = "tbCurrency";
            tbCurrency.Size = new Size(50, 21);
            tbSeparator.Location = new Point(23, 204);
            tbSeparator.MaxLength = 1;
            tbSeparator.Name = "tbSeparator";
            tbSeparator.Size = new Size(50, 21);
            // 
            // btSave
            // 
            btSave.Location = new Point(23, 250);
            btSave.Name = "btSave";
            btSave.Title = "{Save}";
            btSave.Click += btSave_Click;
            // 
            // pnProgram
            // 
            pnProgram.Controls.AddRange(new Control[] { ckBackupAtStartup, lbBackupPath, tbBackupPath, lbRepeatHour, nbRepeatHour,
                lbCurrency, tbCurrency, lbSeparator, tbSeparator, btSave });
            pnProgram.Dock = DockStyle.Fill;
            pnProgram.Name = "pnProgram";
            // 
            // ProgramPanel
            // 
            Controls.Add(pnProgram);
            Name = "ProgramPanel";
            Size = new Size(946, 604);
            Title = "{Settings / Program}";
            pnProgram.ResumeLayout(false);
            pnProgram.PerformLayout();
            ResumeLayout(false);
        }
    }
}
