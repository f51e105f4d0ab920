using System.ComponentModel;
using System.Windows.Forms;
using Valnelix.UI.Controls;

namespace Valnelix.UI.Popups
{
    partial class SenseSettingsPopup
    {
        private IContainer components;
        private Label lbSenseBoundaryMin;
        private Label lbSenseBoundaryMax;
        private PWComboBox cbSenseBoundaryType;
        private TrackBar trSenseBoundaryMin;
        private TrackBar trSenseBoundaryMax;
        private PWComboBox cbSenseMeasuringInterval;
        private PWStatusImage imSenseBoundaryType;
        private PWStatusImage imSenseMeasuringInterval;
        private PWPanel pnSenseSimpleSettings;
        private PWStatusImage imSenseTriggerType;
        private Label label8;
        private PWComboBox cbSenseTriggerType;
        private PWStatusImage imSenseSimpleBoundary;
        private Button btLampHi;
        private Button btLampLo;
        private TrackBar trSenseSimpleBoundary;
        private PWPanel pnSenseAdvancedSettings;
        private PWCheckBox ckAdvanced;
        private PWPanel pnSenseSimpleBaundaries;
        private PWPanel pwPanel2;
        private Label lbBounderyValue;
        private PWHelpIcon pwHelpIcon1;
        private PWHelpIcon pwHelpIcon3;
        private Button btAdvancedLampHi;
        private Button btAdvancedLampLo;
        private PictureBox pictureBox2;
        private PictureBox pictureBox1;
        private PWPanel pnSenseAdvancedBoudaries;
        private Label lbUnit;
        private PWNumberBox tbSenseBoundaryMax;
        private PWNumberBox tbSenseSimpleBoundary;
        private PWNumberBox tbSenseBoundaryMin;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            Label label12;
            Label label13;
            ComponentResourceManager resources = new ComponentResourceManager(typeof(SenseSettingsPopup));
            lbSenseBoundaryMin = new Label();
            lbSenseBoundaryMax = new Label();
            cbSenseBoundaryType = new PWComboBox();
            trSenseBoundaryMin = new TrackBar();
            trSenseBoundaryMax = new TrackBar();
            cbSenseMeasuringInterval = new PWComboBox();
            imSenseMeasuringInterval = new PWStatusImage();
            imSenseBoundaryType = new PWStatusImage();
            btAdvancedLampHi = new Button();
            btAdvancedLampLo = new Button();
            pnSenseAdvancedSettings = new PWPanel();
            pnSenseAdvancedBoudaries = new PWPanel();
            tbSenseBoundaryMin = new PWNumberBox();
            tbSenseBoundaryMax = new PWNumberBox();
            lbUnit = new Label();
            pictureBox2 = new PictureBox();
            pictureBox1 = new PictureBox();
            pwHelpIcon3 = new PWHelpIcon();
            pnSenseSimpleSettings = new PWPanel();
            pnSenseSimpleBaundaries = new PWPanel();
            tbSenseSimpleBoundary = new PWNumberBox();
            lbBounderyValue = new Label();
            btLampLo = new Button();
            btLampHi = new Button();
            imSenseSimpleBoundary = new PWStatusImage();
            trSenseSimpleBoundary = new TrackBar();
            imSenseTriggerType = new PWStatusImage();
            label8 = new Label();
            cbSenseTriggerType = new PWComboBox();
            ckAdvanced = new PWCheckBox();
            pwPanel2 = new PWPanel();
            pwHelpIcon1 = new PWHelpIcon();
            label12 = new Label();
            label13 = new Label();
            pnModuleSettingsMain.SuspendLayout();
            pnModule.SuspendLayout();
            pnWakeUp.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(imSedMaintenanceDuration)).BeginInit();
            pnSettingsMain.SuspendLayout();
            pnMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(trSenseBoundaryMin)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(trSenseBoundaryMax)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(imSenseMeasuringInterval)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(imSenseBoundaryType)).BeginInit();
            pnSenseAdvancedSettings.SuspendLayout();
            pnSenseAdvancedBoudaries.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(pictureBox2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(pictureBox1)).BeginInit();
            pnSenseSimpleSettings.SuspendLayout();
            pnSenseSimpleBaundaries.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(imSenseSimpleBoundary)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(trSenseSimpleBoundary)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(imSenseTriggerType)).BeginInit();
            pwPanel2.SuspendLayout();
            SuspendLayout();
            // 
            // pnModuleSettingsMain
            // 
            pnModuleSettingsMain.Controls.Add(pnSenseSimpleSettings);
            pnModuleSettingsMain.Controls.Add(pnSenseAdvancedSettings);
            pnModuleSettingsMain.Controls.Add(pwPanel2);
            pnModuleSettingsMain.Size = new System.Drawing.Size(381, 159);
            // 
            // pnWakeUp
            // 
            pnWakeUp.Controls.SetChildIndex(cbSedMaintenanceInterval, 0);
            pnWakeUp.Controls.SetChildIndex(cbSedMaintenanceDuration, 0);
            pnWakeUp.Controls.SetChildIndex(imSedMaintenanceDuration, 0);
            pnWakeUp.Controls.SetChildIndex(label6, 0);
            pnWakeUp.Controls.SetChildIndex(label7, 0);
            pnWakeUp.Location = new System.Drawing.Point(0, 291);
            // 
            // lbMeasuredValue
            // 
            lbMeasuredValue.Font = new System.Drawing.Font("Tahoma", 8.25F);
            // 
            // pnSettingsMain
            // 
            pnSettingsMain.Size = new System.Drawing.Size(381, 340);
            // 
            // btCancel
            // 
            btCancel.Location = new System.Drawing.Point(283, 10);
            // 
            // btSave
            // 
            btSave.Location = new System.Drawing.Point(181, 10);
            // 
            // pnMain
            // 
            pnMain.Size = new System.Drawing.Size(381, 491);
            // 
            // _lbTitle
            // 
            _lbTitle.Size = new System.Drawing.Size(147, 19);
            _lbTitle.Text = "{Sense settings}";
            // 
            // bbBottom
            // 
            bbBottom.Location = new System.Drawing.Point(2, 518);
            // 
            // label12
            // 
            label12.AutoSize = true;
            label12.BackColor = System.Drawing.Color.Transparent;
            label12.Location = new System.Drawing.Point(6, 2);
            label12.Name = "label12";
            label12.Size = new System.Drawing.Size(137, 13);
            label12.TabIndex = 75;
            label12.Text = "{Sense measuring interval}";
            // 
            // label13
            // 
            label13.AutoSize = true;
            label13.BackColor = System.Drawing.Color.Transparent;
            label13.Location = new System.Drawing.Point(6, 1);
            label13.Name = "label13";
            label13.Size = new System.Drawing.Size(77, 13);
            label13.TabIndex = 78;
            label13.Text = "{Switching by}";
            // 
            // lbSenseBoundaryMin
            // 
            lbSenseBoundaryMin.AutoSize = true;
            lbSenseBoundaryMin.BackColor = System.Drawing.Color.Transparent;
            lbSenseBoundaryMin.Location = new System.Drawing.Point(58, 53);
            lbSenseBoundaryMin.Name = "lbSenseBoundaryMin";
            lbSenseBoundaryMin.Size = new System.Drawing.Size(95, 13);
            lbSenseBoundaryMin.TabIndex = 81;
            lbSenseBoundaryMin.Text = "{Lower boundary}";
            // 
            // lbSenseBoundaryMax
            // 
            lbSenseBoundaryMax.BackColor = System.Drawing.Color.Transparent;
            lbSenseBoundaryMax.Location = new System.Drawing.Point(39, 2);
            lbSenseBoundaryMax.Name = "lbSenseBoundaryMax";
            lbSenseBoundaryMax.Size = new System.Drawing.Size(113, 15);
            lbSenseBoundaryMax.TabIndex = 82;
            lbSenseBoundaryMax.Text = "{Upper boundary}";
            lbSenseBoundaryMax.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // cbSenseBoundaryType
            // 
            cbSenseBoundaryType.Data = null;
            cbSenseBoundaryType.DisplayMember = "Title";
            cbSenseBoundaryType.DropDownStyle = ComboBoxStyle.DropDownList;
            cbSenseBoundaryType.Font = new System.Drawing.Font("Tahoma", 8.25F);
            cbSenseBoundaryType.Location = new System.Drawing.Point(23, 17);
            cbSenseBoundaryType.Name = "cbSenseBoundaryType";
            cbSenseBoundaryType.SelectedItem = null;
            cbSenseBoundaryType.Size = new System.Drawing.Size(112, 21);
            cbSenseBoundaryType.TabIndex = 1;
            cbSenseBoundaryType.ValueMember = "DataValue";
            cbSenseBoundaryType.SelectedIndexChanged += cbSenseBoundaryType_SelectedIndexChanged;
            // 
            // trSenseBoundaryMin
            // 
            trSenseBoundaryMin.AutoSize = false;
            trSenseBoundaryMin.Location = new System.Drawing.Point(40, 34);
            trSenseBoundaryMin.Margin = new Padding(0);
            trSenseBoundaryMin.Maximum = 100;
            trSenseBoundaryMin.Name = "trSenseBoundaryMin";
            trSenseBoundaryMin.Size = new System.Drawing.Size(130, 20);
            trSenseBoundaryMin.TabIndex = 0;
            trSenseBoundaryMin.TickStyle = TickStyle.None;
            trSenseBoundaryMin.ValueChanged += trSenseBoundaryMin_ValueChanged;
            // 
            // trSenseBoundaryMax
            // 
            trSenseBoundaryMax.AutoSize = false;
            trSenseBoundaryMax.Location = new System.Drawing.Point(41, 17);
            trSenseBoundaryMax.Margin = new Padding(0);
            trSenseBoundaryMax.Maximum = 100;
            trSenseBoundaryMax.Name = "trSenseBoundaryMax";
            trSenseBoundaryMax.Size = new System.Drawing.Size(130, 20);
            trSenseBoundaryMax.TabIndex = 1;
            trSenseBoundaryMax.TickStyle = TickStyle.None;
            trSenseBoundaryMax.Value = 100;
            trSenseBoundaryMax.ValueChanged += trSenseBoundaryMax_ValueChanged;
            // 
            // cbSenseMeasuringInterval
            // 
            cbSenseMeasuringInterval.Data = null;
            cbSenseMeasuringInterval.DisplayMember = "Title";
            cbSenseMeasuringInterval.DropDownStyle = ComboBoxStyle.DropDownList;
            cbSenseMeasuringInterval.Font = new System.Drawing.Font("Tahoma", 8.25F);
            cbSenseMeasuringInterval.Location = new System.Drawing.Point(23, 17);
            cbSenseMeasuringInterval.Name = "cbSenseMeasuringInterval";
            cbSenseMeasuringInterval.SelectedItem = null;
            cbSenseMeasuringInterval.Size = new System.Drawing.Size(112, 21);
            cbSenseMeasuringInterval.TabIndex = 0;
            cbSenseMeasuringInterval.ValueMember = "DataValue";
            cbSenseMeasuringInterval.SelectedIndexChanged += cbSenseMeasuringInterval_SelectedIndexChanged;
            // 
            // imSenseMeasuringInterval
            // 
            imSenseMeasuringInterval.BackColor = System.Drawing.Color.Transparent;
            imSenseMeasuringInterval.Location = new System.Drawing.Point(9, 22);
            imSenseMeasuringInterval.Name = "imSenseMeasuringInterval";
            imSenseMeasuringInterval.Size = new System.Drawing.Size(14, 14);
            imSenseMeasuringInterval.SizeMode = PictureBoxSizeMode.CenterImage;
            imSenseMeasuringInterval.Status = PWStatusImage.StatusValues.Default;
            imSenseMeasuringInterval.TabIndex = 88;
            imSenseMeasuringInterval.TabStop = false;
            // 
            // imSenseBoundaryType
            // 
            imSenseBoundaryType.BackColor = System.Drawing.Color.Transparent;
            imSenseBoundaryType.Location = new System.Drawing.Point(9, 20);
            imSenseBoundaryType.Name = "imSenseBoundaryType";
            imSenseBoundaryType.Size = new System.Drawing.Size(14, 14);
            imSenseBoundaryType.SizeMode = PictureBoxSizeMode.CenterImage;
            imSenseBoundaryType.Status = PWStatusImage.StatusValues.Default;
            imSenseBoundaryType.TabIndex = 90;
            imSenseBoundaryType.TabStop = false;
            // 
            // btAdvancedLampHi
            // 
            btAdvancedLampHi.Image = Images.lamp_off_10;
            btAdvancedLampHi.Location = new System.Drawing.Point(191, 13);
            btAdvancedLampHi.Name = "btAdvancedLampHi";
            btAdvancedLampHi.Size = new System.Drawing.Size(18, 23);
            btAdvancedLampHi.TabIndex = 101;
            btAdvancedLampHi.UseVisualStyleBackColor = true;
            btAdvancedLampHi.Click += btAdvancedLampHi_Click;
            // 
            // btAdvancedLampLo
            // 
            btAdvancedLampLo.Image = Images.lamp_on_10;
            btAdvancedLampLo.Location = new System.Drawing.Point(2, 30);
            btAdvancedLampLo.Name = "btAdvancedLampLo";
            btAdvancedLampLo.Size = new System.Drawing.Size(18, 23);
            btAdvancedLampLo.TabIndex = 99;
            btAdvancedLampLo.UseVisualStyleBackColor = true;
            btAdvancedLampLo.Click += btAdvancedLampLo_Click;
            // 
            // pnSenseAdvancedSettings
            // 
            pnSenseAdvancedSettings.Controls.Add(pnSenseAdvancedBoudaries);
            pnSenseAdvancedSettings.Controls.Add(imSenseBoundaryType);
            pnSenseAdvancedSettings.Controls.Add(cbSenseBoundaryType);
            pnSenseAdvancedSettings.Controls.Add(label13);
            pnSenseAdvancedSettings.Dock = DockStyle.Top;
            pnSenseAdvancedSettings.Location = new System.Drawing.Point(0, 45);
            pnSenseAdvancedSettings.Name = "pnSenseAdvancedSettings";
            pnSenseAdvancedSettings.Size = new System.Drawing.Size(381, 72);
            pnSenseAdvancedSettings.TabIndex = 94;
            // 
            // pnSenseAdvancedBoudaries
            // 
            pnSenseAdvancedBoudaries.Controls.Add(tbSenseBoundaryMin);
            pnSenseAdvancedBoudaries.Controls.Add(tbSenseBoundaryMax);
            pnSenseAdvancedBoudaries.Controls.Add(lbUnit);
            pnSenseAdvancedBoudaries.Controls.Add(btAdvancedLampHi);
            pnSenseAdvancedBoudaries.Controls.Add(pictureBox2);
            pnSenseAdvancedBoudaries.Controls.Add(trSenseBoundaryMin);
            pnSenseAdvancedBoudaries.Controls.Add(pictureBox1);
            pnSenseAdvancedBoudaries.Controls.Add(lbSenseBoundaryMin);
            pnSenseAdvancedBoudaries.Controls.Add(lbSenseBoundaryMax);
            pnSenseAdvancedBoudaries.Controls.Add(btAdvancedLampLo);
            pnSenseAdvancedBoudaries.Controls.Add(trSenseBoundaryMax);
            pnSenseAdvancedBoudaries.Dock = DockStyle.Right;
            pnSenseAdvancedBoudaries.Location = new System.Drawing.Point(155, 0);
            pnSenseAdvancedBoudaries.Name = "pnSenseAdvancedBoudaries";
            pnSenseAdvancedBoudaries.Size = new System.Drawing.Size(226, 72);
            pnSenseAdvancedBoudaries.TabIndex = 104;
            // 
            // tbSenseBoundaryMin
            // 
            tbSenseBoundaryMin.AcceptNegative = false;
            tbSenseBoundaryMin.BorderStyle = BorderStyle.None;
            tbSenseBoundaryMin.FormatString = "0";
            tbSenseBoundaryMin.Location = new System.Drawing.Point(24, 52);
            tbSenseBoundaryMin.MaxLength = 2;
            tbSenseBoundaryMin.Name = "tbSenseBoundaryMin";
            tbSenseBoundaryMin.Size = new System.Drawing.Size(20, 14);
            tbSenseBoundaryMin.TabIndex = 106;
            tbSenseBoundaryMin.Text = "0";
            tbSenseBoundaryMin.TextAlign = HorizontalAlignment.Right;
            tbSenseBoundaryMin.Value = 0D;
            tbSenseBoundaryMin.Leave += tbSenseBoundaryMin_Leave;
            // 
            // tbSenseBoundaryMax
            // 
            tbSenseBoundaryMax.AcceptNegative = false;
            tbSenseBoundaryMax.BorderStyle = BorderStyle.None;
            tbSenseBoundaryMax.FormatString = "0";
            tbSenseBoundaryMax.Location = new System.Drawing.Point(165, 2);
            tbSenseBoundaryMax.MaxLength = 2;
            tbSenseBoundaryMax.Name = "tbSenseBoundaryMax";
            tbSenseBoundaryMax.Size = new System.Drawing.Size(20, 14);
            tbSenseBoundaryMax.TabIndex = 105;
            tbSenseBoundaryMax.Text = "0";
            tbSenseBoundaryMax.TextAlign = HorizontalAlignment.Right;
            tbSenseBoundaryMax.Value = 0D;
            tbSenseBoundaryMax.Leave += tbSenseBoundaryMax_Leave;
            // 
            // lbUnit
            // 
            lbUnit.AutoSize = true;
            lbUnit.Location = new System.Drawing.Point(7, 3);
            lbUnit.Name = "lbUnit";
            lbUnit.Size = new System.Drawing.Size(17, 13);
            lbUnit.TabIndex = 104;
            lbUnit.Text = "{}";
            // 
            // pictureBox2
            // 
            pictureBox2.BackgroundImage = Images.rightup;
            pictureBox2.BackgroundImageLayout = ImageLayout.Center;
            pictureBox2.Location = new System.Drawing.Point(170, 17);
            pictureBox2.Name = "pictureBox2";
            pictureBox2.Size = new System.Drawing.Size(16, 16);
            pictureBox2.TabIndex = 103;
            pictureBox2.TabStop = false;
            // 
            // pictureBox1
            // 
            pictureBox1.BackgroundImage = Images.leftdown;
            pictureBox1.BackgroundImageLayout = ImageLayout.Center;
            pictureBox1.Location = new System.Drawing.Point(24, 34);
            pictureBox1.Name = "pictureBox1";
            pictureBox1.Size = new System.Drawing.Size(16, 16);
            pictureBox1.TabIndex = 102;
            pictureBox1.TabStop = false;
            // 
            // pwHelpIcon3
            // 
            pwHelpIcon3.BackColor = System.Drawing.Color.Transparent;
            pwHelpIcon3.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            pwHelpIcon3.ForeColor = System.Drawing.Color.White;
            pwHelpIcon3.HelpText = "{rtf:Sense, Advanced settings}";
            pwHelpIcon3.HelpTitle = "{Advanced settings}";
            pwHelpIcon3.Image = (System.Drawing.Image)resources.GetObject("pwHelpIcon3.Image");
            pwHelpIcon3.ImageInflation = 1;
            pwHelpIcon3.ImageOnControl = ImageLayout.Center;
            pwHelpIcon3.Location = new System.Drawing.Point(351, 20);
            pwHelpIcon3.Name = "pwHelpIcon3";
            pwHelpIcon3.Size = new System.Drawing.Size(18, 18);
            pwHelpIcon3.StatusLocation = new System.Drawing.Point(0, 0);
            pwHelpIcon3.StatusSize = 0;
            pwHelpIcon3.TabIndex = 98;
            pwHelpIcon3.TextOnImage = TextImageRelation.Overlay;
            pwHelpIcon3.TextTop = 0;
            pwHelpIcon3.Title = "";
            pwHelpIcon3.ToolTipText = null;
            // 
            // pnSenseSimpleSettings
            // 
            pnSenseSimpleSettings.Controls.Add(pnSenseSimpleBaundaries);
            pnSenseSimpleSettings.Controls.Add(imSenseTriggerType);
            pnSenseSimpleSettings.Controls.Add(label8);
            pnSenseSimpleSettings.Controls.Add(cbSenseTriggerType);
            pnSenseSimpleSettings.Dock = DockStyle.Top;
            pnSenseSimpleSettings.Location = new System.Drawing.Point(0, 117);
            pnSenseSimpleSettings.Name = "pnSenseSimpleSettings";
            pnSenseSimpleSettings.Size = new System.Drawing.Size(381, 41);
            pnSenseSimpleSettings.TabIndex = 95;
            // 
            // pnSenseSimpleBaundaries
            // 
            pnSenseSimpleBaundaries.Controls.Add(tbSenseSimpleBoundary);
            pnSenseSimpleBaundaries.Controls.Add(lbBounderyValue);
            pnSenseSimpleBaundaries.Controls.Add(btLampLo);
            pnSenseSimpleBaundaries.Controls.Add(btLampHi);
            pnSenseSimpleBaundaries.Controls.Add(imSenseSimpleBoundary);
            pnSenseSimpleBaundaries.Controls.Add(trSenseSimpleBoundary);
            pnSenseSimpleBaundaries.Dock = DockStyle.Right;
            pnSenseSimpleBaundaries.Location = new System.Drawing.Point(162, 0);
            pnSenseSimpleBaundaries.Name = "pnSenseSimpleBaundaries";
            pnSenseSimpleBaundaries.Size = new System.Drawing.Size(219, 41);
            pnSenseSimpleBaundaries.TabIndex = 103;
            // 
            // tbSenseSimpleBoundary
            // 
            tbSenseSimpleBoundary.AcceptNegative = false;
            tbSenseSimpleBoundary.BorderStyle = BorderStyle.None;
            tbSenseSimpleBoundary.FormatString = "0";
            tbSenseSimpleBoundary.Location = new System.Drawing.Point(82, 1);
            tbSenseSimpleBoundary.MaxLength = 2;
            tbSenseSimpleBoundary.Name = "tbSenseSimpleBoundary";
            tbSenseSimpleBoundary.Size = new System.Drawing.Size(20, 14);
            tbSenseSimpleBoundary.TabIndex = 106;
            tbSenseSimpleBoundary.Text = "0";
            tbSenseSimpleBoundary.TextAlign = HorizontalAlignment.Right;
            tbSenseSimpleBoundary.Value = 0D;
            tbSenseSimpleBoundary.Leave += tbSenseSimpleBoundary_Leave;
            // 
            // lbBounderyValue
            // 
            lbBounderyValue.AutoSize = true;
            lbBounderyValue.Location = new System.Drawing.Point(0, 1);
            lbBounderyValue.Name = "lbBounderyValue";
            lbBounderyValue.Size = new System.Drawing.Size(17, 13);
            lbBounderyValue.TabIndex = 100;
            lbBounderyValue.Text = "{}";
            // 
            // btLampLo
            // 
            btLampLo.Image = Images.lamp_off_10;
            btLampLo.Location = new System.Drawing.Point(17, 15);
            btLampLo.Name = "btLampLo";
            btLampLo.Size = new System.Drawing.Size(18, 23);
            btLampLo.TabIndex = 97;
            btLampLo.UseVisualStyleBackColor = true;
            btLampLo.Click += btLampLo_Click;
            // 
            // btLampHi
            // 
            btLampHi.Image = Images.lamp_on_10;
            btLampHi.Location = new System.Drawing.Point(147, 15);
            btLampHi.Name = "btLampHi";
            btLampHi.Size = new System.Drawing.Size(18, 23);
            btLampHi.TabIndex = 98;
            btLampHi.UseVisualStyleBackColor = true;
            btLampHi.Click += btLampHi_Click;
            // 
            // imSenseSimpleBoundary
            // 
            imSenseSimpleBoundary.BackColor = System.Drawing.Color.Transparent;
            imSenseSimpleBoundary.Location = new System.Drawing.Point(2, 20);
            imSenseSimpleBoundary.Name = "imSenseSimpleBoundary";
            imSenseSimpleBoundary.Size = new System.Drawing.Size(14, 14);
            imSenseSimpleBoundary.SizeMode = PictureBoxSizeMode.CenterImage;
            imSenseSimpleBoundary.Status = PWStatusImage.StatusValues.Default;
            imSenseSimpleBoundary.TabIndex = 99;
            imSenseSimpleBoundary.TabStop = false;
            // 
            // trSenseSimpleBoundary
            // 
            trSenseSimpleBoundary.AutoSize = false;
            trSenseSimpleBoundary.Location = new System.Drawing.Point(30, 16);
            trSenseSimpleBoundary.Margin = new Padding(0);
            trSenseSimpleBoundary.Maximum = 100;
            trSenseSimpleBoundary.Name = "trSenseSimpleBoundary";
            trSenseSimpleBoundary.Size = new System.Drawing.Size(122, 20);
            trSenseSimpleBoundary.TabIndex = 95;
            trSenseSimpleBoundary.TickStyle = TickStyle.None;
            trSenseSimpleBoundary.ValueChanged += trSenseSimpleBoundary_ValueChanged;
            // 
            // imSenseTriggerType
            // 
            imSenseTriggerType.BackColor = System.Drawing.Color.Transparent;
            imSenseTriggerType.Location = new System.Drawing.Point(9, 20);
            imSenseTriggerType.Name = "imSenseTriggerType";
            imSenseTriggerType.Size = new System.Drawing.Size(14, 14);
            imSenseTriggerType.SizeMode = PictureBoxSizeMode.CenterImage;
            imSenseTriggerType.Status = PWStatusImage.StatusValues.Default;
            imSenseTriggerType.TabIndex = 102;
            imSenseTriggerType.TabStop = false;
            // 
            // label8
            // 
            label8.AutoSize = true;
            label8.Location = new System.Drawing.Point(6, 1);
            label8.Name = "label8";
            label8.Size = new System.Drawing.Size(77, 13);
            label8.TabIndex = 101;
            label8.Text = "{Switching by}";
            // 
            // cbSenseTriggerType
            // 
            cbSenseTriggerType.Data = null;
            cbSenseTriggerType.DisplayMember = "Title";
            cbSenseTriggerType.DropDownStyle = ComboBoxStyle.DropDownList;
            cbSenseTriggerType.Font = new System.Drawing.Font("Tahoma", 8.25F);
            cbSenseTriggerType.FormattingEnabled = true;
            cbSenseTriggerType.Location = new System.Drawing.Point(23, 17);
            cbSenseTriggerType.Name = "cbSenseTriggerType";
            cbSenseTriggerType.SelectedItem = null;
            cbSenseTriggerType.Size = new System.Drawing.Size(112, 21);
            cbSenseTriggerType.TabIndex = 100;
            cbSenseTriggerType.ValueMember = "DataValue";
            cbSenseTriggerType.SelectedIndexChanged += cbSenseTriggerType_SelectedIndexChanged;
            // 
            // ckAdvanced
            // 
            ckAdvanced.AutoSize = true;
            ckAdvanced.Location = new System.Drawing.Point(181, 21);
            ckAdvanced.Name = "ckAdvanced";
            ckAdvanced.Size = new System.Drawing.Size(125, 17);
            ckAdvanced.TabIndex = 96;
            ckAdvanced.Text = "{Advanced settings}";
            ckAdvanced.UseVisualStyleBackColor = true;
            ckAdvanced.CheckedChanged += ckAdvanced_CheckedChanged;
            // 
            // pwPanel2
            // 
            pwPanel2.Controls.Add(pwHelpIcon1);
            pwPanel2.Controls.Add(cbSenseMeasuringInterval);
            pwPanel2.Controls.Add(ckAdvanced);
            pwPanel2.Controls.Add(pwHelpIcon3);
            pwPanel2.Controls.Add(label12);
            pwPanel2.Controls.Add(imSenseMeasuringInterval);
            pwPanel2.Dock = DockStyle.Top;
            pwPanel2.Location = new System.Drawing.Point(0, 0);
            pwPanel2.Name = "pwPanel2";
            pwPanel2.Size = new System.Drawing.Size(381, 45);
            pwPanel2.TabIndex = 97;
            // 
            // pwHelpIcon1
            // 
            pwHelpIcon1.BackColor = System.Drawing.Color.Transparent;
            pwHelpIcon1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            pwHelpIcon1.ForeColor = System.Drawing.Color.White;
            pwHelpIcon1.HelpText = "{rtf:SED, Measuring interval}";
            pwHelpIcon1.HelpTitle = "{Measuring interval}";
            pwHelpIcon1.Image = (System.Drawing.Image)resources.GetObject("pwHelpIcon1.Image");
            pwHelpIcon1.ImageInflation = 1;
            pwHelpIcon1.ImageOnControl = ImageLayout.Center;
            pwHelpIcon1.Location = new System.Drawing.Point(141, 19);
            pwHelpIcon1.Name = "pwHelpIcon1";
            pwHelpIcon1.Size = new System.Drawing.Size(18, 18);
            pwHelpIcon1.StatusLocation = new System.Drawing.Point(0, 0);
            pwHelpIcon1.StatusSize = 0;
            pwHelpIcon1.TabIndex = 97;
            pwHelpIcon1.TextOnImage = TextImageRelation.Overlay;
            pwHelpIcon1.TextTop = 0;
            pwHelpIcon1.Title = "";
            pwHelpIcon1.ToolTipText = null;
            // 
            // SenseSettingsPopup
            // 
            ClientSize = new System.Drawing.Size(385, 530);
            DefaultButtonVisible = true;
            Name = "SenseSettingsPopup";
            Text = "{Sense settings}";
            pnModuleSettingsMain.ResumeLayout(false);
            pnModule.ResumeLayout(false);
            pnModule.PerformLayout();
            pnWakeUp.ResumeLayout(false);
            pnWakeUp.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(imSedMaintenanceDuration)).EndInit();
            pnSettingsMain.ResumeLayout(false);
            pnMain.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(trSenseBoundaryMin)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(trSenseBoundaryMax)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(imSenseMeasuringInterval)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(imSenseBoundaryType)).EndInit();
            pnSenseAdvancedSettings.ResumeLayout(false);
            pnSenseAdvancedSettings.PerformLayout();
            pnSenseAdvancedBoudaries.ResumeLayout(false);
            pnSenseAdvancedBoudaries.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(pictureBox2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(pictureBox1)).EndInit();
            pnSenseSimpleSettings.ResumeLayout(false);
            pnSenseSimpleSettings.PerformLayout();
            pnSenseSimpleBaundaries.ResumeLayout(false);
            pnSenseSimpleBaundaries.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(imSenseSimpleBoundary)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(trSenseSimpleBoundary)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(imSenseTriggerType)).EndInit();
            pwPanel2.ResumeLayout(false);
            pwPanel2.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
        #endregion
    }
}
