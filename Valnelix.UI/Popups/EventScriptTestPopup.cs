/*
 * Shows a modal popup for choosing an event script file and test-running event handlers of a
 * PWClassObject against it. The static ShowSettings overloads build the dialog through
 * CreateEventScriptTestPopup, run the static before-hook (which can veto), show the dialog modally
 * and pass the saved flag to the after-hook. The dialog's Load handler needs _parent and _object
 * set beforehand. It centres the window and gathers the four designer rows into parallel lists by
 * name. It then fills one row per event type returned by PWCore.GetEventTypes. Each row's run
 * button reads those lists by index and sends the object, script path, event key and argument text
 * to PWCore.CallEventHandler, printing the result in tbOutput.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using System.IO;

using Valnelix.Dal;
using Valnelix.Core;
using Valnelix.UI.Forms;
using Valnelix.UI.Controls;

using System.Drawing;

namespace Valnelix.UI.Popups
{
    /// <summary>
    /// Members such as pnMain, bbTop, btClose, _lbTitle, ReadOnly and SetToReadOnly are used here
    /// but not declared in this class, so they come through the PWPopupFrm base.
    /// </summary>
    public class EventScriptTestPopup : PWPopupFrm
    {
        /// <summary>
        /// Disposed in Dispose only when disposing is true and it is not null.
        /// </summary>
        private IContainer components;
        private PWPanel pnGenericButtons;
        protected PWPanel pnSettingsMain;
        protected PWTextButton btCancel;
        protected PWTextButton btSave;
        protected PWTextButton btDefaults;
        private PWPanel pnEventScript;
        private Label label1;
        private PWTextBox tbEventScript;
        private PWImageControl btSelectEventScript;
        /// <summary>
        /// Its options are set again on every click of btSelectEventScript, and its FileOk handler
        /// rejects files outside the scripts root.
        /// </summary>
        private OpenFileDialog ofSelectScript;
        /// <summary>
        /// The four numbered rows below are looked up in Load by name, so each must keep the
        /// pattern pnEventTypeN, lbEventTypeN, btEventTestN, pnEventCallN, lbEventCallN,
        /// lbEventBracketN, pnEventArgsN and tbEventArgsN.
        /// </summary>
        private PWPanel pnEventType1;
        private PWImageControl btEventTest1;
        private PWPanel pnEventCall1;
        private PWPanel pnEventArgs1;
        private PWTextBox tbEventArgs1;
        private Label lbEventCall1;
        private Label lbEventBracket1;
        private PWTextBox tbOutput;
        private Label label10;
        private PWPanel pnEventType4;
        private PWImageControl btEventTest4;
        private PWPanel pnEventCall4;
        private PWPanel pnEventArgs4;
        private PWTextBox tbEventArgs4;
        private Label lbEventCall4;
        private Label lbEventBracket4;
        private PWPanel pnEventType3;
        private PWImageControl btEventTest3;
        private PWPanel pnEventCall3;
        private PWPanel pnEventArgs3;
        private PWTextBox tbEventArgs3;
        private Label lbEventCall3;
        private Label lbEventBracket3;
        private PWPanel pnEventType2;
        private PWImageControl btEventTest2;
        private PWPanel pnEventCall2;
        private PWPanel pnEventArgs2;
        private PWTextBox tbEventArgs2;
        private Label lbEventCall2;
        private Label lbEventBracket2;
        private PWPanel pnEventTypes;
        private Label lbEventType4;
        private Label lbEventType1;
        private Label lbEventType2;
        private Label lbEventType3;
        protected PWTextButton btEdit;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Every row starts hidden, with "true" as its argument text, and every run button is wired
        /// to the same btEventTest_Click. Save and Default also start hidden, so by default only
        /// Cancel shows at the bottom.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(EventScriptTestPopup));
            this.pnGenericButtons = new PWPanel();
            this.btDefaults = new PWTextButton();
            this.btCancel = new PWTextButton();
            this.btSave = new PWTextButton();
            this.pnSettingsMain = new PWPanel();
            this.tbOutput = new PWTextBox();
            this.label10 = new Label();
            this.pnEventScript = new PWPanel();
            this.btEdit = new PWTextButton();
            this.btSelectEventScript = new PWImageControl();
            this.label1 = new Label();
            this.tbEventScript = new PWTextBox();
            this.ofSelectScript = new OpenFileDialog();
            this.pnEventType1 = new PWPanel();
            this.lbEventType1 = new Label();
            this.btEventTest1 = new PWImageControl();
            this.pnEventCall1 = new PWPanel();
            this.pnEventArgs1 = new PWPanel();
            this.tbEventArgs1 = new PWTextBox();
            this.lbEventCall1 = new Label();
            this.lbEventBracket1 = new Label();
            this.pnEventType2 = new PWPanel();
            this.lbEventType2 = new Label();
            this.btEventTest2 = new PWImageControl();
            this.pnEventCall2 = new PWPanel();
            this.pnEventArgs2 = new PWPanel();
            this.tbEventArgs2 = new PWTextBox();
            this.lbEventCall2 = new Label();
            this.lbEventBracket2 = new Label();
            this.pnEventType3 = new PWPanel();
            this.lbEventType3 = new Label();
            this.btEventTest3 = new PWImageControl();
            this.pnEventCall3 = new PWPanel();
            this.pnEventArgs3 = new PWPanel();
            this.tbEventArgs3 = new PWTextBox();
            this.lbEventCall3 = new Label();
            this.lbEventBracket3 = new Label();
            this.pnEventType4 = new PWPanel();
            this.lbEventType4 = new Label();
            this.btEventTest4 = new PWImageControl();
            this.pnEventCall4 = new PWPanel();
            this.pnEventArgs4 = new PWPanel();
            this.tbEventArgs4 = new PWTextBox();
            this.lbEventCall4 = new Label();
            this.lbEventBracket4 = new Label();
            this.pnEventTypes = new PWPanel();
            this.pnMain.SuspendLayout();
            this.pnGenericButtons.SuspendLayout();
            this.pnSettingsMain.SuspendLayout();
            this.pnEventScript.SuspendLayout();
            this.pnEventType1.SuspendLayout();
            this.pnEventCall1.SuspendLayout();
            this.pnEventArgs1.SuspendLayout();
            this.pnEventType2.SuspendLayout();
            this.pnEventCall2.SuspendLayout();
            this.pnEventArgs2.SuspendLayout();
            this.pnEventType3.SuspendLayout();
            this.pnEventCall3.SuspendLayout();
            this.pnEventArgs3.SuspendLayout();
            this.pnEventType4.SuspendLayout();
            this.pnEventCall4.SuspendLayout();
            this.pnEventArgs4.SuspendLayout();
            this.pnEventTypes.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnMain
            // 
            this.pnMain.Controls.Add(this.pnSettingsMain);
            this.pnMain.Controls.Add(this.pnEventTypes);
            this.pnMain.Controls.Add(this.pnEventScript);
            this.pnMain.Controls.Add(this.pnGenericButtons);
            this.pnMain.Size = new Size(382, 385);
            // 
            // _lbTitle
            // 
            this._lbTitle.Size = new Size(83, 19);
            this._lbTitle.Text = "{Events}";
            // 
            // bbTop
            // 
            this.bbTop.Size = new Size(382, 25);
            // 
            // btClose
            // 
            this.btClose.Location = new Point(371, 2);
            // 
            // bbBottom
            // 
            this.bbBottom.Location = new Point(2, 412);
            this.bbBottom.Size = new Size(382, 10);
            // 
            // pnGenericButtons
            // 
            this.pnGenericButtons.Controls.Add(this.btDefaults);
            this.pnGenericButtons.Controls.Add(this.btCancel);
            this.pnGenericButtons.Controls.Add(this.btSave);
            this.pnGenericButtons.Dock = DockStyle.Bottom;
            this.pnGenericButtons.Location = new Point(0, 347);
            this.pnGenericButtons.Name = "pnGenericButtons";
            this.pnGenericButtons.Size = new Size(382, 38);
            this.pnGenericButtons.TabIndex = 0;
            // 
            // btDefaults
            // 
            this.btDefaults.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.btDefaults.BackColor = Color.Transparent;
            this.btDefaults.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.btDefaults.ForeColor = Color.Black;
            this.btDefaults.Image = ((Image)(resources.GetObject("btDefaults.Image")));
            this.btDefaults.ImageInflation = 0;
            this.btDefaults.ImageOnControl = ImageLayout.None;
            this.btDefaults.Location = new Point(9, 10);
            this.btDefaults.Margin = new Padding(0);
            this.btDefaults.Name = "btDefaults";
            this.btDefaults.Size = new Size(90, 21);
            this.btDefaults.StatusLocation = new Point(0, 0);
            this.btDefaults.StatusSize = 0;
            this.btDefaults.TabIndex = 0;
            this.btDefaults.TextOnImage = TextImageRelation.Overlay;
            this.btDefaults.TextTop = 0;
            this.btDefaults.Title = "{Default}";
            this.btDefaults.ToolTipText = null;
            this.btDefaults.Visible = false;
            this.btDefaults.Click += new EventHandler(this.btDefaults_Click);
            // 
            // btCancel
            // 
            this.btCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btCancel.BackColor = Color.Transparent;
            this.btCancel.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.btCancel.ForeColor = Color.Black;
            this.btCancel.Image = ((Image)(resources.GetObject("btCancel.Image")));
            this.btCancel.ImageInflation = 0;
            this.btCancel.ImageOnControl = ImageLayout.None;
            this.btCancel.Location = new Point(283, 10);
            this.btCancel.Margin = new Padding(0);
            this.btCancel.Name = "btCancel";
            this.btCancel.Size = new Size(90, 21);
            this.btCancel.StatusLocation = new Point(0, 0);
            this.btCancel.StatusSize = 0;
            this.btCancel.TabIndex = 2;
            this.btCancel.TextOnImage = TextImageRelation.Overlay;
            this.btCancel.TextTop = 0;
            this.btCancel.Title = "{Cancel}";
            this.btCancel.ToolTipText = null;
            this.btCancel.Click += new EventHandler(this.btCancel_Click);
            // 
            // btSave
            // 
            this.btSave.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btSave.BackColor = Color.Transparent;
            this.btSave.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.btSave.ForeColor = Color.Black;
            this.btSave.Image = ((Image)(resources.GetObject("btSave.Image")));
            this.btSave.ImageInflation = 0;
            this.btSave.ImageOnControl = ImageLayout.None;
            this.btSave.Location = new Point(181, 10);
            this.btSave.Margin = new Padding(0);
            this.btSave.Name = "btSave";
            this.btSave.Size = new Size(90, 21);
            this.btSave.StatusLocation = new Point(0, 0);
            this.btSave.StatusSize = 0;
            this.btSave.TabIndex = 1;
            this.btSave.TextOnImage = TextImageRelation.Overlay;
            this.btSave.TextTop = 0;
            this.btSave.Title = "{Save}";
            this.btSave.ToolTipText = null;
            this.btSave.Visible = false;
            this.btSave.Click += new EventHandler(this.btSave_Click);
            // 
            // pnSettingsMain
            // 
            this.pnSettingsMain.Controls.Add(this.tbOutput);
            this.pnSettingsMain.Controls.Add(this.label10);
            this.pnSettingsMain.Dock = DockStyle.Fill;
            this.pnSettingsMain.Location = new Point(0, 221);
            this.pnSettingsMain.Name = "pnSettingsMain";
            this.pnSettingsMain.Padding = new Padding(5, 5, 5, 0);
            this.pnSettingsMain.Size = new Size(382, 126);
            this.pnSettingsMain.TabIndex = 0;
            // 
            // tbOutput
            // 
            this.tbOutput.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.tbOutput.Location = new Point(9, 21);
            this.tbOutput.Multiline = true;
            this.tbOutput.Name = "tbOutput";
            this.tbOutput.ReadOnly = true;
            this.tbOutput.Size = new Size(361, 101);
            this.tbOutput.TabIndex = 3;
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Dock = DockStyle.Top;
            this.label10.Location = new Point(5, 5);
            this.label10.Name = "label10";
            this.label10.Size = new Size(47, 13);
            this.label10.TabIndex = 2;
            this.label10.Text = "{Result}";
            // 
            // pnEventScript
            // 
            this.pnEventScript.Controls.Add(this.btEdit);
            this.pnEventScript.Controls.Add(this.btSelectEventScript);
            this.pnEventScript.Controls.Add(this.label1);
            this.pnEventScript.Controls.Add(this.tbEventScript);
            this.pnEventScript.Dock = DockStyle.Top;
            this.pnEventScript.Location = new Point(0, 0);
            this.pnEventScript.Name = "pnEventScript";
            this.pnEventScript.Size = new Size(382, 46);
            this.pnEventScript.TabIndex = 70;
            // 
            // btEdit
            // 
            this.btEdit.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btEdit.BackColor = Color.Transparent;
            this.btEdit.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.btEdit.ForeColor = Color.Black;
            this.btEdit.Image = ((Image)(resources.GetObject("btEdit.Image")));
            this.btEdit.ImageInflation = 0;
            this.btEdit.ImageOnControl = ImageLayout.None;
            this.btEdit.Location = new Point(280, 19);
            this.btEdit.Margin = new Padding(0);
            this.btEdit.Name = "btEdit";
            this.btEdit.Size = new Size(90, 21);
            this.btEdit.StatusLocation = new Point(0, 0);
            this.btEdit.StatusSize = 0;
            this.btEdit.TabIndex = 66;
            this.btEdit.TextOnImage = TextImageRelation.Overlay;
            this.btEdit.TextTop = 0;
            this.btEdit.Title = "{Edit}";
            this.btEdit.ToolTipText = null;
            this.btEdit.Click += new EventHandler(this.btEdit_Click);
            // 
            // btSelectEventScript
            // 
            this.btSelectEventScript.BackColor = Color.Transparent;
            this.btSelectEventScript.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.btSelectEventScript.ForeColor = Color.Black;
            this.btSelectEventScript.Image = Images.button_37;
            this.btSelectEventScript.ImageInflation = 0;
            this.btSelectEventScript.ImageOnControl = ImageLayout.None;
            this.btSelectEventScript.Location = new Point(206, 19);
            this.btSelectEventScript.Name = "btSelectEventScript";
            this.btSelectEventScript.Size = new Size(37, 21);
            this.btSelectEventScript.StatusLocation = new Point(0, 0);
            this.btSelectEventScript.StatusSize = 0;
            this.btSelectEventScript.TabIndex = 65;
            this.btSelectEventScript.TextOnImage = TextImageRelation.Overlay;
            this.btSelectEventScript.TextTop = 0;
            this.btSelectEventScript.Title = "{...}";
            this.btSelectEventScript.ToolTipText = null;
            this.btSelectEventScript.Click += new EventHandler(this.btSelectEventScript_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(8, 4);
            this.label1.Name = "label1";
            this.label1.Size = new Size(44, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "{Script}";
            // 
            // tbEventScript
            // 
            this.tbEventScript.Location = new Point(9, 19);
            this.tbEventScript.Name = "tbEventScript";
            this.tbEventScript.Size = new Size(191, 21);
            this.tbEventScript.TabIndex = 0;
            // 
            // ofSelectScript
            // 
            this.ofSelectScript.FileOk += new CancelEventHandler(this.ofSelectScript_FileOk);
            // 
            // pnEventType1
            // 
            this.pnEventType1.Controls.Add(this.lbEventType1);
            this.pnEventType1.Controls.Add(this.btEventTest1);
            this.pnEventType1.Controls.Add(this.pnEventCall1);
            this.pnEventType1.Dock = DockStyle.Top;
            this.pnEventType1.Location = new Point(0, 0);
            this.pnEventType1.Name = "pnEventType1";
            this.pnEventType1.Size = new Size(382, 40);
            this.pnEventType1.TabIndex = 71;
            this.pnEventType1.Visible = false;
            // 
            // lbEventType1
            // 
            this.lbEventType1.AutoSize = true;
            this.lbEventType1.Font = new Font("Tahoma", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.lbEventType1.Location = new Point(8, 1);
            this.lbEventType1.Name = "lbEventType1";
            this.lbEventType1.Size = new Size(74, 13);
            this.lbEventType1.TabIndex = 68;
            this.lbEventType1.Text = "EventType1";
            // 
            // btEventTest1
            // 
            this.btEventTest1.BackColor = Color.Transparent;
            this.btEventTest1.BackgroundImageLayout = ImageLayout.Center;
            this.btEventTest1.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.btEventTest1.ForeColor = Color.Black;
            this.btEventTest1.Image = Images.button_run_37;
            this.btEventTest1.ImageInflation = 0;
            this.btEventTest1.ImageOnControl = ImageLayout.None;
            this.btEventTest1.Location = new Point(333, 16);
            this.btEventTest1.Name = "btEventTest1";
            this.btEventTest1.Size = new Size(37, 21);
            this.btEventTest1.StatusLocation = new Point(0, 0);
            this.btEventTest1.StatusSize = 0;
            this.btEventTest1.TabIndex = 66;
            this.btEventTest1.TextOnImage = TextImageRelation.Overlay;
            this.btEventTest1.TextTop = 0;
            this.btEventTest1.Title = "";
            this.btEventTest1.ToolTipText = null;
            this.btEventTest1.Click += new EventHandler(this.btEventTest_Click);
            // 
            // pnEventCall1
            // 
            this.pnEventCall1.Controls.Add(this.pnEventArgs1);
            this.pnEventCall1.Controls.Add(this.lbEventCall1);
            this.pnEventCall1.Controls.Add(this.lbEventBracket1);
            this.pnEventCall1.Location = new Point(8, 19);
            this.pnEventCall1.Name = "pnEventCall1";
            this.pnEventCall1.Size = new Size(315, 16);
            this.pnEventCall1.TabIndex = 11;
            // 
            // pnEventArgs1
            // 
            this.pnEventArgs1.Controls.Add(this.tbEventArgs1);
            this.pnEventArgs1.Dock = DockStyle.Fill;
            this.pnEventArgs1.Location = new Point(96, 0);
            this.pnEventArgs1.Name = "pnEventArgs1";
            this.pnEventArgs1.Size = new Size(208, 16);
            this.pnEventArgs1.TabIndex = 11;
            // 
            // tbEventArgs1
            // 
            this.tbEventArgs1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.tbEventArgs1.BorderStyle = BorderStyle.None;
            this.tbEventArgs1.Location = new Point(3, 0);
            this.tbEventArgs1.Name = "tbEventArgs1";
            this.tbEventArgs1.Size = new Size(203, 14);
            this.tbEventArgs1.TabIndex = 0;
            this.tbEventArgs1.Text = "true";
            // 
            // lbEventCall1
            // 
            this.lbEventCall1.AutoSize = true;
            this.lbEventCall1.Dock = DockStyle.Left;
            this.lbEventCall1.Location = new Point(0, 0);
            this.lbEventCall1.Name = "lbEventCall1";
            this.lbEventCall1.Size = new Size(96, 13);
            this.lbEventCall1.TabIndex = 10;
            this.lbEventCall1.Text = "OnEvent($sender,";
            // 
            // lbEventBracket1
            // 
            this.lbEventBracket1.AutoSize = true;
            this.lbEventBracket1.Dock = DockStyle.Right;
            this.lbEventBracket1.Location = new Point(304, 0);
            this.lbEventBracket1.Name = "lbEventBracket1";
            this.lbEventBracket1.Size = new Size(11, 13);
            this.lbEventBracket1.TabIndex = 12;
            this.lbEventBracket1.Text = ")";
            // 
            // pnEventType2
            // 
            this.pnEventType2.Controls.Add(this.lbEventType2);
            this.pnEventType2.Controls.Add(this.btEventTest2);
            this.pnEventType2.Controls.Add(this.pnEventCall2);
            this.pnEventType2.Dock = DockStyle.Top;
            this.pnEventType2.Location = new Point(0, 40);
            this.pnEventType2.Name = "pnEventType2";
            this.pnEventType2.Size = new Size(382, 40);
            this.pnEventType2.TabIndex = 72;
            this.pnEventType2.Visible = false;
            // 
            // lbEventType2
            // 
            this.lbEventType2.AutoSize = true;
            this.lbEventType2.Font = new Font("Tahoma", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.lbEventType2.Location = new Point(8, 1);
            this.lbEventType2.Name = "lbEventType2";
            this.lbEventType2.Size = new Size(74, 13);
            this.lbEventType2.TabIndex = 68;
            this.lbEventType2.Text = "EventType2";
            // 
            // btEventTest2
            // 
            this.btEventTest2.BackColor = Color.Transparent;
            this.btEventTest2.BackgroundImageLayout = ImageLayout.Center;
            this.btEventTest2.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.btEventTest2.ForeColor = Color.Black;
            this.btEventTest2.Image = ((Image)(resources.GetObject("btEventTest2.Image")));
            this.btEventTest2.ImageInflation = 0;
            this.btEventTest2.ImageOnControl = ImageLayout.None;
            this.btEventTest2.Location = new Point(333, 16);
            this.btEventTest2.Name = "btEventTest2";
            this.btEventTest2.Size = new Size(37, 21);
            this.btEventTest2.StatusLocation = new Point(0, 0);
            this.btEventTest2.StatusSize = 0;
            this.btEventTest2.TabIndex = 66;
            this.btEventTest2.TextOnImage = TextImageRelation.Overlay;
            this.btEventTest2.TextTop = 0;
            this.btEventTest2.Title = "";
            this.btEventTest2.ToolTipText = null;
            this.btEventTest2.Click += new EventHandler(this.btEventTest_Click);
            // 
            // pnEventCall2
            // 
            this.pnEventCall2.Controls.Add(this.pnEventArgs2);
            this.pnEventCall2.Controls.Add(this.lbEventCall2);
            this.pnEventCall2.Controls.Add(this.lbEventBracket2);
            this.pnEventCall2.Location = new Point(9, 19);
            this.pnEventCall2.Name = "pnEventCall2";
            this.pnEventCall2.Size = new Size(314, 16);
            this.pnEventCall2.TabIndex = 11;
            // 
            // pnEventArgs2
            // 
            this.pnEventArgs2.Controls.Add(this.tbEventArgs2);
            this.pnEventArgs2.Dock = DockStyle.Fill;
            this.pnEventArgs2.Location = new Point(96, 0);
            this.pnEventArgs2.Name = "pnEventArgs2";
            this.pnEventArgs2.Size = new Size(207, 16);
            this.pnEventArgs2.TabIndex = 11;
            // 
            // tbEventArgs2
            // 
            this.tbEventArgs2.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.tbEventArgs2.BorderStyle = BorderStyle.None;
            this.tbEventArgs2.Location = new Point(2, 0);
            this.tbEventArgs2.Name = "tbEventArgs2";
            this.tbEventArgs2.Size = new Size(203, 14);
            this.tbEventArgs2.TabIndex = 0;
            this.tbEventArgs2.Text = "true";
            // 
            // lbEventCall2
            // 
            this.lbEventCall2.AutoSize = true;
            this.lbEventCall2.Dock = DockStyle.Left;
            this.lbEventCall2.Location = new Point(0, 0);
            this.lbEventCall2.Name = "lbEventCall2";
            this.lbEventCall2.Size = new Size(96, 13);
            this.lbEventCall2.TabIndex = 10;
            this.lbEventCall2.Text = "OnEvent($sender,";
            // 
            // lbEventBracket2
            // 
            this.lbEventBracket2.AutoSize = true;
            this.lbEventBracket2.Dock = DockStyle.Right;
            this.lbEventBracket2.Location = new Point(303, 0);
            this.lbEventBracket2.Name = "lbEventBracket2";
            this.lbEventBracket2.Size = new Size(11, 13);
            this.lbEventBracket2.TabIndex = 12;
            this.lbEventBracket2.Text = ")";
            // 
            // pnEventType3
            // 
            this.pnEventType3.Controls.Add(this.lbEventType3);
            this.pnEventType3.Controls.Add(this.btEventTest3);
            this.pnEventType3.Controls.Add(this.pnEventCall3);
            this.pnEventType3.Dock = DockStyle.Top;
            this.pnEventType3.Location = new Point(0, 80);
            this.pnEventType3.Name = "pnEventType3";
            this.pnEventType3.Size = new Size(382, 40);
            this.pnEventType3.TabIndex = 73;
            this.pnEventType3.Visible = false;
            // 
            // lbEventType3
            // 
            this.lbEventType3.AutoSize = true;
            this.lbEventType3.Font = new Font("Tahoma", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.lbEventType3.Location = new Point(8, 1);
            this.lbEventType3.Name = "lbEventType3";
            this.lbEventType3.Size = new Size(74, 13);
            this.lbEventType3.TabIndex = 67;
            this.lbEventType3.Text = "EventType3";
            // 
            // btEventTest3
            // 
            this.btEventTest3.BackColor = Color.Transparent;
            this.btEventTest3.BackgroundImageLayout = ImageLayout.Center;
            this.btEventTest3.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.btEventTest3.ForeColor = Color.Black;
            this.btEventTest3.Image = ((Image)(resources.GetObject("btEventTest3.Image")));
            this.btEventTest3.ImageInflation = 0;
            this.btEventTest3.ImageOnControl = ImageLayout.None;
            this.btEventTest3.Location = new Point(333, 16);
            this.btEventTest3.Name = "btEventTest3";
            this.btEventTest3.Size = new Size(37, 21);
            this.btEventTest3.StatusLocation = new Point(0, 0);
            this.btEventTest3.StatusSize = 0;
            this.btEventTest3.TabIndex = 66;
            this.btEventTest3.TextOnImage = TextImageRelation.Overlay;
            this.btEventTest3.TextTop = 0;
            this.btEventTest3.Title = "";
            this.btEventTest3.ToolTipText = null;
            this.btEventTest3.Click += new EventHandler(this.btEventTest_Click);
            // 
            // pnEventCall3
            // 
            this.pnEventCall3.Controls.Add(this.pnEventArgs3);
            this.pnEventCall3.Controls.Add(this.lbEventCall3);
            this.pnEventCall3.Controls.Add(this.lbEventBracket3);
            this.pnEventCall3.Location = new Point(9, 19);
            this.pnEventCall3.Name = "pnEventCall3";
            this.pnEventCall3.Size = new Size(314, 16);
            this.pnEventCall3.TabIndex = 11;
            // 
            // pnEventArgs3
            // 
            this.pnEventArgs3.Controls.Add(this.tbEventArgs3);
            this.pnEventArgs3.Dock = DockStyle.Fill;
            this.pnEventArgs3.Location = new Point(96, 0);
            this.pnEventArgs3.Name = "pnEventArgs3";
            this.pnEventArgs3.Size = new Size(207, 16);
            this.pnEventArgs3.TabIndex = 11;
            // 
            // tbEventArgs3
            // 
            this.tbEventArgs3.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.tbEventArgs3.BorderStyle = BorderStyle.None;
            this.tbEventArgs3.Location = new Point(2, 0);
            this.tbEventArgs3.Name = "tbEventArgs3";
            this.tbEventArgs3.Size = new Size(203, 14);
            this.tbEventArgs3.TabIndex = 0;
            this.tbEventArgs3.Text = "true";
            // 
            // lbEventCall3
            // 
            this.lbEventCall3.AutoSize = true;
            this.lbEventCall3.Dock = DockStyle.Left;
            this.lbEventCall3.Location = new Point(0, 0);
            this.lbEventCall3.Name = "lbEventCall3";
            this.lbEventCall3.Size = new Size(96, 13);
            this.lbEventCall3.TabIndex = 10;
            this.lbEventCall3.Text = "OnEvent($sender,";
            // 
            // lbEventBracket3
            // 
            this.lbEventBracket3.AutoSize = true;
            this.lbEventBracket3.Dock = DockStyle.Right;
            this.lbEventBracket3.Location = new Point(303, 0);
            this.lbEventBracket3.Name = "lbEventBracket3";
            this.lbEventBracket3.Size = new Size(11, 13);
            this.lbEventBracket3.TabIndex = 12;
            this.lbEventBracket3.Text = ")";
            // 
            // pnEventType4
            // 
            this.pnEventType4.Controls.Add(this.lbEventType4);
            this.pnEventType4.Controls.Add(this.btEventTest4);
            this.pnEventType4.Controls.Add(this.pnEventCall4);
            this.pnEventType4.Dock = DockStyle.Top;
            this.pnEventType4.Location = new Point(0, 120);
            this.pnEventType4.Name = "pnEventType4";
            this.pnEventType4.Size = new Size(382, 40);
            this.pnEventType4.TabIndex = 74;
            this.pnEventType4.Visible = false;
            // 
            // lbEventType4
            // 
            this.lbEventType4.AutoSize = true;
            this.lbEventType4.Font = new Font("Tahoma", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.lbEventType4.Location = new Point(8, 1);
            this.lbEventType4.Name = "lbEventType4";
            this.lbEventType4.Size = new Size(74, 13);
            this.lbEventType4.TabIndex = 68;
            this.lbEventType4.Text = "EventType4";
            // 
            // btEventTest4
            // 
            this.btEventTest4.BackColor = Color.Transparent;
            this.btEventTest4.BackgroundImageLayout = ImageLayout.Center;
            this.btEventTest4.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.btEventTest4.ForeColor = Color.Black;
            this.btEventTest4.Image = ((Image)(resources.GetObject("btEventTest4.Image")));
            this.btEventTest4.ImageInflation = 0;
            this.btEventTest4.ImageOnControl = ImageLayout.None;
            this.btEventTest4.Location = new Point(333, 16);
            this.btEventTest4.Name = "btEventTest4";
            this.btEventTest4.Size = new Size(37, 21);
            this.btEventTest4.StatusLocation = new Point(0, 0);
            this.btEventTest4.StatusSize = 0;
            this.btEventTest4.TabIndex = 66;
            this.btEventTest4.TextOnImage = TextImageRelation.Overlay;
            this.btEventTest4.TextTop = 0;
            this.btEventTest4.Title = "";
            this.btEventTest4.ToolTipText = null;
            this.btEventTest4.Click += new EventHandler(this.btEventTest_Click);
            // 
            // pnEventCall4
            // 
            this.pnEventCall4.Controls.Add(this.pnEventArgs4);
            this.pnEventCall4.Controls.Add(this.lbEventCall4);
            this.pnEventCall4.Controls.Add(this.lbEventBracket4);
            this.pnEventCall4.Location = new Point(9, 19);
            this.pnEventCall4.Name = "pnEventCall4";
            this.pnEventCall4.Size = new Size(314, 16);
            this.pnEventCall4.TabIndex = 11;
            // 
            // pnEventArgs4
            // 
            this.pnEventArgs4.Controls.Add(this.tbEventArgs4);
            this.pnEventArgs4.Dock = DockStyle.Fill;
            this.pnEventArgs4.Location = new Point(96, 0);
            this.pnEventArgs4.Name = "pnEventArgs4";
            this.pnEventArgs4.Size = new Size(207, 16);
            this.pnEventArgs4.TabIndex = 11;
            // 
            // tbEventArgs4
            // 
            this.tbEventArgs4.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.tbEventArgs4.BorderStyle = BorderStyle.None;
            this.tbEventArgs4.Location = new Point(2, 0);
            this.tbEventArgs4.Name = "tbEventArgs4";
            this.tbEventArgs4.Size = new Size(203, 14);
            this.tbEventArgs4.TabIndex = 0;
            this.tbEventArgs4.Text = "true";
            // 
            // lbEventCall4
            // 
            this.lbEventCall4.AutoSize = true;
            this.lbEventCall4.Dock = DockStyle.Left;
            this.lbEventCall4.Location = new Point(0, 0);
            this.lbEventCall4.Name = "lbEventCall4";
            this.lbEventCall4.Size = new Size(96, 13);
            this.lbEventCall4.TabIndex = 10;
            this.lbEventCall4.Text = "OnEvent($sender,";
            // 
            // lbEventBracket4
            // 
            this.lbEventBracket4.AutoSize = true;
            this.lbEventBracket4.Dock = DockStyle.Right;
            this.lbEventBracket4.Location = new Point(303, 0);
            this.lbEventBracket4.Name = "lbEventBracket4";
            this.lbEventBracket4.Size = new Size(11, 13);
            this.lbEventBracket4.TabIndex = 12;
            this.lbEventBracket4.Text = ")";
            // 
            // pnEventTypes
            // 
            this.pnEventTypes.Controls.Add(this.pnEventType4);
            this.pnEventTypes.Controls.Add(this.pnEventType3);
            this.pnEventTypes.Controls.Add(this.pnEventType2);
            this.pnEventTypes.Controls.Add(this.pnEventType1);
            this.pnEventTypes.Dock = DockStyle.Top;
            this.pnEventTypes.Location = new Point(0, 46);
            this.pnEventTypes.Name = "pnEventTypes";
            this.pnEventTypes.Size = new Size(382, 175);
            this.pnEventTypes.TabIndex = 75;
            // 
            // EventScriptTestPopup
            // 
            this.AutoScaleMode = AutoScaleMode.None;
            this.ClientSize = new Size(386, 424);
            this.IsSizable = true;
            this.Name = "EventScriptTestPopup";
            this.Text = "{Events}";
            this.Load += new EventHandler(this.EventScriptTestPopup_Load);
            this.VisibleChanged += new EventHandler(this.EventScriptTestPopup_VisibleChanged);
            this.pnMain.ResumeLayout(false);
            this.pnGenericButtons.ResumeLayout(false);
            this.pnSettingsMain.ResumeLayout(false);
            this.pnSettingsMain.PerformLayout();
            this.pnEventScript.ResumeLayout(false);
            this.pnEventScript.PerformLayout();
            this.pnEventType1.ResumeLayout(false);
            this.pnEventType1.PerformLayout();
            this.pnEventCall1.ResumeLayout(false);
            this.pnEventCall1.PerformLayout();
            this.pnEventArgs1.ResumeLayout(false);
            this.pnEventArgs1.PerformLayout();
            this.pnEventType2.ResumeLayout(false);
            this.pnEventType2.PerformLayout();
            this.pnEventCall2.ResumeLayout(false);
            this.pnEventCall2.PerformLayout();
            this.pnEventArgs2.ResumeLayout(false);
            this.pnEventArgs2.PerformLayout();
            this.pnEventType3.ResumeLayout(false);
            this.pnEventType3.PerformLayout();
            this.pnEventCall3.ResumeLayout(false);
            this.pnEventCall3.PerformLayout();
            this.pnEventArgs3.ResumeLayout(false);
            this.pnEventArgs3.PerformLayout();
            this.pnEventType4.ResumeLayout(false);
            this.pnEventType4.PerformLayout();
            this.pnEventCall4.ResumeLayout(false);
            this.pnEventCall4.PerformLayout();
            this.pnEventArgs4.ResumeLayout(false);
            this.pnEventArgs4.PerformLayout();
            this.pnEventTypes.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        public delegate bool BeforeShowSettingsHandler(PWClassObject obj);
        public delegate void AfterShowSettingsHandler(PWClassObject obj, bool saved);
        /// <summary>
        /// Static, so one subscription applies to every instance. With several subscribers,
        /// invoking the delegate returns only the last handler's bool, and that value alone decides
        /// the veto.
        /// </summary>
        public static event BeforeShowSettingsHandler OnBeforeShowSettings;
        public static event AfterShowSettingsHandler OnAfterShowSettings;

        /// <summary>
        /// Raises the after-show hook as if the dialog had been saved, without showing anything.
        /// </summary>
        public static void ForceSettingsUpdate(PWClassObject obj)
        {
            // With no subscriber this does nothing.
            if (OnAfterShowSettings != null)
                OnAfterShowSettings(obj, true);
        }

        public static bool ShowSettings(Control parent, PWClassObject obj, EventScriptTestPopup dlg)
        {
            // Climb to the top-level control so the dialog is owned by the outermost window and
            // the Load handler centres it on that window.
            while (parent.Parent != null)
                parent = parent.Parent;

            // Any exception from the hooks or the dialog is swallowed and ends as a false return.
            // A null parent throws before this point, though, because the climbing loop sits
            // outside the try.
            try
            {
                if (dlg == null)
                    return false;

                // A before-show handler returning false stops the dialog from opening.
                if (OnBeforeShowSettings != null)
                {
                    if ( !OnBeforeShowSettings(obj) )
                        return false;
                }
                // Replaces the _parent stored by CreateEventScriptTestPopup with the topmost
                // control, so Load centres on the outer window.
                dlg._parent = parent;
                // The Save and Default buttons are hidden only for a read-only dialog whose object
                // is not view-only; Cancel then reads as Ok.
                if (dlg.ReadOnly && !obj.ViewOnly)
                {
                    dlg.btDefaults.Visible = dlg.btSave.Visible = false;
                    dlg.btCancel.Title = dlg._T("{Ok}");
                }
                // DialogResult becomes OK only through btSave_Click after Save() returns true, so
                // closing any other way reports false.
                bool saved = dlg.ShowDialog(parent) == DialogResult.OK;
                if (OnAfterShowSettings != null)
                    OnAfterShowSettings( obj, saved);
                return saved;
            }
            catch (Exception) { }
            return false;
        }

        /// <summary>
        /// Same as the overload with ro set to false.
        /// </summary>
        public static bool ShowSettings(Control parent, PWClassObject obj)
        {
            EventScriptTestPopup dlg = CreateEventScriptTestPopup(parent, obj, false);
            return ShowSettings(parent, obj, dlg);
        }

        public static bool ShowSettings(Control parent, PWClassObject obj, bool ro)
        {
            EventScriptTestPopup dlg = CreateEventScriptTestPopup(parent, obj, ro);
            return ShowSettings(parent, obj, dlg);
        }

        /// <summary>
        /// Builds the dialog without showing it, so a caller can adjust it and then pass it to
        /// ShowSettings. _parent is set here so that Load has a control to read even if
        /// ShowSettings is bypassed.
        /// </summary>
        public static EventScriptTestPopup CreateEventScriptTestPopup(Control parent, PWClassObject obj, bool ro)
        {
            EventScriptTestPopup dlg = new EventScriptTestPopup(obj);
            if (ro) dlg.SetToReadOnly();
            dlg._parent = parent;
            return dlg;
        }

        internal List<PWCheckBox> _ckEventTypes = new List<PWCheckBox>();
        /// <summary>
        /// The six lists below are parallel and are filled in Load in row order. Index i refers to
        /// row i+1, and btEventTest_Click depends on that alignment.
        /// </summary>
        List<PWPanel> _eventPanels = new List<PWPanel>();
        List<Label> _eventLabels = new List<Label>();
        List<Label> _eventCalls = new List<Label>();
        List<Label> _eventCallBrackets = new List<Label>();
        List<PWTextBox> _eventArgs = new List<PWTextBox>();
        List<PWImageControl> _eventButtons = new List<PWImageControl>();

        /// <summary>
        /// The dialog cannot be shown until _parent is assigned as well, because Load reads it
        /// first.
        /// </summary>
        public EventScriptTestPopup(PWClassObject obj)
            : base()
        {
            InitializeComponent();
            DefaultButtonVisible = false;
            KeyPress += new KeyPressEventHandler(EventScriptTestPopup_KeyPress);
            _object = obj;

        }

        /// <summary>
        /// Undoes the KeyPress subscription made in the constructor.
        /// </summary>
        public override void Exit()
        {
            // Removal works with a new delegate instance because delegates compare equal when
            // their target and method match.
            KeyPress -= new KeyPressEventHandler(EventScriptTestPopup_KeyPress);
            base.Exit();
        }

        /// <summary>
        /// Enter acts as Save and Escape as Close; other keys are left unhandled.
        /// </summary>
        void EventScriptTestPopup_KeyPress(object sender, KeyPressEventArgs e)
        {
            // A key already handled elsewhere is left alone.
            if (e.Handled)
                return;
            switch ((int)e.KeyChar)
            {
                // Enter goes through btSave_Click even while the Save button is hidden. With the
                // base Save() returning true, the dialog then closes with OK.
                case (int)Keys.Enter: btSave_Click(null, null); break;
                case (int)Keys.Escape: btClose_Click(null, null); break;
                default: return;
            }
            e.Handled = true;
        }

        /// <summary>
        /// A direct pass-through to btDefaults.Visible, with no state of its own.
        /// </summary>
        public bool DefaultButtonVisible
        {
            get { return btDefaults.Visible; }
            set { btDefaults.Visible = value; }
        }

        /// <summary>
        /// Overridable steps; here they do nothing and Save and Cancel always succeed.
        /// </summary>
        protected virtual void FillForm()
        {

        }
        /// <summary>
        /// Called only by btDefaults_Click, and the dialog stays open afterwards.
        /// </summary>
        protected virtual void SetToDefaults()
        {

        }

        /// <summary>
        /// btSave_Click closes the dialog with OK only when this returns true.
        /// </summary>
        protected virtual bool Save()
        {
            return true;
        }

        /// <summary>
        /// btCancel_Click closes the dialog only when this returns true.
        /// </summary>
        protected virtual bool Cancel()
        {
            return true;
        }

        /// <summary>
        /// Must be non-null before Load runs. Load reads its location, size and type, and
        /// ShowSettings sets it to the topmost control.
        /// </summary>
        internal Control _parent;
        /// <summary>
        /// Supplies the event types, stored script file and handler arguments, and is the target of
        /// every test call.
        /// </summary>
        internal PWClassObject _object;

        protected virtual void EventScriptTestPopup_Load(object sender, EventArgs e)
        {
            // Keeps the designer from reaching _parent and PWCore while the form is being edited.
            if (DesignMode) return;

            try
            {
                Point sp = _parent.Location;
                // Centres on _parent; e.g. a parent at (100,50) sized 800x600 and a 386x424 dialog
                // give (100+207, 50+88) = (307,138).
                Location = new Point(sp.X + (_parent.Size.Width - Size.Width) / 2, sp.Y + (_parent.Size.Height - Size.Height) / 2);

                // Offset over another popup so the new one does not cover it exactly.
                if (_parent is PWPopupFrm)
                    Location = new Point(Location.X + 30, Location.Y + 10);

                String s;
                Control c, d;

                // Panels are found by name from pnEventType1 upward until the first missing
                // number, so they must be numbered without gaps. Each list gets one entry per
                // panel, and index i means the same row in all of them.
                for (int i = 1; pnEventTypes.Controls.ContainsKey("pnEventType" + i.ToString()); i++)
                {
                    s = i.ToString();
                    c = pnEventTypes.Controls["pnEventType" + s];
                    c.Visible = false;
                    _eventPanels.Add(c as PWPanel);
                    String n = c.Controls[0].Name;
                    d = c.Controls["lbEventType" + s];
                    _eventLabels.Add(d as Label);
                    d = c.Controls["btEventTest" + s];
                    _eventButtons.Add(d as PWImageControl);
                    c = c.Controls["pnEventCall" + s];
                    d = c.Controls["lbEventCall" + s];
                    _eventCalls.Add(d as Label);
                    d = c.Controls["lbEventBracket" + s];
                    _eventCallBrackets.Add(d as Label);
                    d = c.Controls["pnEventArgs" + s].Controls["tbEventArgs" + s];
                    _eventArgs.Add(d as PWTextBox);
                }
                // When opened from SettingsPopup, the script currently chosen there is used
                // instead of the one stored on the object.
                tbEventScript.Text = _parent is SettingsPopup ? (_parent as SettingsPopup).CurrentSelectedScript : _object.EventScriptFile;

                List<String> evs = PWCore.GetEventTypes(_object);
                if (evs == null)
                    Close();

                String ets = _object.EventTypes;
                // Each entry is split on '=' into a key and a label, and the key is kept in the
                // panel's Tag for the test call. An index past the last panel throws and ends in
                // the catch below.
                for (int i = 0; i < evs.Count; i++)
                {
                    String[] b = evs[i].Split('=');
                    String et = b[0];
                    _eventPanels[i].Tag = et;
                    _eventPanels[i].Visible = true;
                    _eventLabels[i].Text = b[1];

                    String f = PWCore.GetEventHandlerName(et);
                    String a = PWCore.GetEventHandlerArgs(_object, et);
                    // Only the first comma splits, so everything after the sender stays as one
                    // editable string; e.g. "$sender, $a, $b" leaves "$a, $b".
                    String[] args = a.Split(new char[1] { ',' }, 2);
                    // A handler with no comma takes only the sender, so the argument box and
                    // closing bracket are hidden and the call label carries the full signature.
                    if (args.Length == 1)
                    {
                        _eventCalls[i].Text = string.Format("{0}([sender])", f);
                        _eventArgs[i].Text = "";
                        _eventArgs[i].Visible = _eventCallBrackets[i].Visible = false;
                    }
                    else
                    {
                        _eventCalls[i].Text = string.Format("{0}([sender],", f);
                        _eventArgs[i].Text = args[1].Trim();
                    }
                    // Substring test on the object's EventTypes string; rows for event types it
                    // lacks stay visible but disabled.
                    _eventPanels[i].Enabled = ets.Contains(et);
                }

            }
            catch
            {
                // Every failure during setup, including a null _parent, ends here: a message built
                // from WebServerStatus is shown and the dialog closes.
                PWMessageBox.Show(this, _F("{Error:\n{0}}", PWApplication.WebServerStatus), MessageBoxButtons.OK, MessageBoxIcon.Error);

                Close();
            }

        }

        /// <summary>
        /// Does nothing beyond the design-mode check.
        /// </summary>
        void EventScriptTestPopup_VisibleChanged(object sender, EventArgs e)
        {
            if (DesignMode) return;
        }


        void btDefaults_Click(object sender, EventArgs e)
        {
            SetToDefaults();
        }

        /// <summary>
        /// Setting DialogResult to OK here is what makes ShowSettings report a saved result.
        /// </summary>
        void btSave_Click(object sender, EventArgs e)
        {
            if (Save())
            {
                DialogResult = DialogResult.OK;
                Close();
            }
        }

        void btCancel_Click(object sender, EventArgs e)
        {
            if (Cancel())
            {
                // Closing a modal form without setting DialogResult yields Cancel, so ShowSettings
                // reports false.
                Close();
            }
        }

        /// <summary>
        /// Runs FillForm, then re-enables pnMain and clears the wait cursor.
        /// </summary>
        void tmOpener_Tick(object sender, EventArgs e)
        {
            if (DesignMode) return;
            FillForm();
            pnMain.Enabled = true;
            Util.SetWaitCursor(false);
        }

        private void btSelectEventScript_Click(object sender, EventArgs e)
        {
            // The filter text passes through _T before use. After a pick, a root R with the file R
            // plus sub\a.pte leaves sub\a.pte in the text box.
            ofSelectScript.DefaultExt = ".pte";
            ofSelectScript.Filter = _T("{Script files (*.pte)|*.pte}");
            ofSelectScript.CheckPathExists = true;
            ofSelectScript.CheckFileExists = true;
            ofSelectScript.InitialDirectory = PWApplication.EventScriptsRootFolder;
            ofSelectScript.Title = _T("{Select script}");
            // Only a file under EventScriptsRootFolder is taken, and it is stored with that root
            // prefix removed.
            if (ofSelectScript.ShowDialog(this) == DialogResult.OK )
                if (ofSelectScript.FileName.StartsWith(PWApplication.EventScriptsRootFolder, StringComparison.CurrentCultureIgnoreCase))
                    tbEventScript.Text = ofSelectScript.FileName.Substring(PWApplication.EventScriptsRootFolder.Length);
        }

        private void ofSelectScript_FileOk(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Rejecting here keeps the file dialog open, so a file outside the root cannot be
            // chosen.
            if (!ofSelectScript.FileName.ToLower().StartsWith(PWApplication.EventScriptsRootFolder.ToLower()))
                e.Cancel = true;
        }

        private void btEventTest_Click(object sender, EventArgs e)
        {
            // A sender that is not a PWImageControl becomes null, and IndexOf then returns -1, so
            // the handler returns early.
            PWImageControl bt = sender as PWImageControl;
            // All four run buttons share this handler, and the button's position in _eventButtons
            // selects the row.
            int i = _eventButtons.IndexOf(bt);
            if (i < 0)
                return;

            // The text is trimmed before the placeholder check and is sent trimmed to the handler.
            String ags = _eventArgs[i].Text.Trim();
            // Arguments still holding placeholder names are refused; e.g. "true, $x" becomes
            // "true,$x" once spaces are removed, which contains ",$".
            if ( ags.StartsWith("$") || ags.Replace(" ","").Contains(",$"))
            {
                tbOutput.Text = "Error: You must replace the function's argument names with valid values.";
                return;
            }
            // The call is synchronous, so the wait cursor stays visible until the result is back.
            UseWaitCursor = true;
            // The script path is passed as it stands in the text box, relative to
            // EventScriptsRootFolder.
            String s = PWCore.CallEventHandler( _object, tbEventScript.Text, _eventPanels[i].Tag.ToString(), ags);
            // The multiline box needs CRLF to break lines.
            tbOutput.Text = s.Replace("\n", "\r\n");
            UseWaitCursor = false;
        }

        private void btEdit_Click(object sender, EventArgs e)
        {
            // A blank or whitespace-only path does nothing.
            String s = tbEventScript.Text.Trim();
            // Only IOException is caught here, and any other exception from the file calls or the
            // shell start propagates to the caller.
            try
            {
                if (s.Length == 0)
                    return;  
                // Plain concatenation with no separator added, so the relative path must continue
                // directly from the root string.
                s = PWApplication.EventScriptsRootFolder + s;
                // A missing script is created empty, so the shell program opens a file that
                // exists.
                if (!File.Exists(s))
                    File.WriteAllText(s, "");
                PWApplication.StartShellProgram(s, null);
            }
            catch (IOException ex)
            {
                // The message shows the full joined path, because s was reassigned before the
                // failure.
                PWMessageBox.Show(this, string.Format("{0}: '{1}'\n{2}", _T("{An error occured}"), s, ex.Message), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

        }
    }
}
