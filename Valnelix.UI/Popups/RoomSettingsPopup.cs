/*
 * Shows one room in a settings popup, lets the user rename it and pick its type, and lists the
 * appliances placed in it. The constructor fills the type combo from PWRoom.TypeIList, prepares
 * the image lists and appliance columns, and hooks a filter on the list. FillForm copies the room
 * into the controls, and Save writes the name and type back only after the name check and the base
 * Save succeed. The picture previews the chosen type before it is saved, and Exit unhooks the
 * filter added in the constructor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Valnelix.Core;
using Valnelix.Dal;
using Valnelix.UI.Controls;
using Valnelix.UI.Special;
using Valnelix.Util;

namespace Valnelix.UI.Popups
{
    /// <summary>
    /// Settings of a room: its name and type, with the appliances placed in it.
    /// </summary>
    public class RoomSettingsPopup : SettingsPopup
    {
        private IContainer components = null;
        private PWRoom _room;

        public RoomSettingsPopup(PWRoom room)
        {
            _room = room;
            InitializeComponent();

            if (IsDesignerHosted)
                return;

            lbImage.ImageList = Valnelix.Images.Util.GetImageList(48);
            // A new List is built from TypeIList, so the combo holds its own collection of items.
            cbType.Data = new List<PWItem>(PWRoom.TypeIList);

            lvAppliances.LargeImageList = Valnelix.Images.Util.GetImageList(32);
            lvAppliances.SmallImageList = Valnelix.Images.Util.GetImageList(20);
            // The widths 150, 80, 60 and 70 sum to 360 pixels, just inside the 364-pixel-wide
            // list.
            lvAppliances.Columns.Add("name", _T("{Appliance}"), 150, HorizontalAlignment.Left, null);
            lvAppliances.Columns.Add("type", _T("{Type}"), 80, HorizontalAlignment.Left, null);
            lvAppliances.Columns.Add("module", _T("{Meter}"), 60, HorizontalAlignment.Left, null);
            lvAppliances.Columns.Add("usage", _T("{Usage}"), 70, HorizontalAlignment.Right, null);
            lvAppliances.OnFilterObject += lvAppliances_OnFilterObject;

            if (room.IsReadOnly || room.ViewOnly)
                SetToReadOnly();

            GetTabOrder().AddToTabOrder(tbName, cbType, lvAppliances, btDefaults, btSave, btCancel);
        }

        public override void EnableEventScript()
        {
            SetEventScript(_room);
        }

        public override void Exit()
        {
            lvAppliances.OnFilterObject -= lvAppliances_OnFilterObject;
            base.Exit();
        }

        /// <summary>
        /// Returns true only for a PWAppliance whose Room equals this room; any other object,
        /// including null, is rejected.
        /// </summary>
        private bool lvAppliances_OnFilterObject(PWObjectListView lv, PWClassObject obj)
        {
            PWAppliance appl = obj as PWAppliance;
            return appl != null && appl.Room == _room;
        }

        protected override void FillForm()
        {
            tbName.Text = _room.Name;
            tbName.Enabled = !ReadOnly;
            // Setting SelectedValue may raise SelectedIndexChanged, which already calls SetImage;
            // the explicit call below still sets the picture when the index does not change.
            cbType.SelectedValue = _room.Type;
            cbType.Enabled = !ReadOnly;
            SetImage();
            lvAppliances.LoadAppliances(_room.Appliances);
        }

        protected override bool Save()
        {
            // The name is checked first, so a refused name leaves the room unchanged.
            if (!Util.CheckRoomName(_room.Id, tbName.Text))
                return false;
            if (!base.Save())
                return false;

            _room.Name = tbName.Text;
            // With no type selected the stored type is kept; otherwise the selected value's string
            // replaces it.
            if (cbType.SelectedValue != null)
                _room.Type = cbType.SelectedValue.ToString();
            _room.Store();
            _room.Refresh();
            return true;
        }

        private void SetImage()
        {
            // When nothing is selected, or the selection equals the stored type, the room's own
            // image is used; otherwise an icon is made from the selected type. For example, with a
            // stored type "kitchen" and "bath" selected, MakeIcon gets "bath", so the picture
            // follows the combo before the room is saved.
            lbImage.ImageKey = cbType.SelectedValue == null || cbType.SelectedValue.ToString() == _room.Type
                ? Util.GetRoomImage(_room, lbImage.ImageList)
                : Valnelix.Images.Util.MakeIcon(lbImage.ImageList, cbType.SelectedValue.ToString());
        }

        private void cbType_SelectedIndexChanged(object sender, EventArgs e)
        {
            // InitializeComponent hooks this handler before the constructor assigns
            // lbImage.ImageList, and a designer-hosted form never assigns it, so this check keeps
            // SetImage from running without an image list.
            if (lbImage.ImageList != null)
                SetImage();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        private void InitializeComponent()
        {
            this.lbImage = new Label();
            this.label1 = new Label();
            this.tbName = new PWTextBox();
            this.label2 = new Label();
            this.cbType = new PWComboBox();
            this.lvAppliances = new PWObjectListView();
            this.pnSettingsMain.SuspendLayout();
            this.pnMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnSettingsMain
            // 
            this.pnSettingsMain.Controls.Add(this.lvAppliances);
            this.pnSettingsMain.Controls.Add(this.cbType);
            this.pnSettingsMain.Controls.Add(this.label2);
            this.pnSettingsMain.Controls.Add(this.tbName);
            this.pnSettingsMain.Controls.Add(this.label1);
            this.pnSettingsMain.Controls.Add(this.lbImage);
            this.pnSettingsMain.Size = new Size(382, 188);
            // 
            // pnMain
            // 
            this.pnMain.Size = new Size(382, 339);
            // 
            // _lbTitle
            // 
            this._lbTitle.Size = new Size(172, 19);
            this._lbTitle.Text = "{Room settings}";
            // 
            // lbImage
            // 
            this.lbImage.BorderStyle = BorderStyle.FixedSingle;
            this.lbImage.Image = global::Valnelix.UI.Images.room;
            this.lbImage.Location = new Point(9, 11);
            this.lbImage.Name = "lbImage";
            this.lbImage.Size = new Size(50, 50);
            this.lbImage.TabIndex = 27;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(62, 10);
            this.label1.Name = "label1";
            this.label1.Size = new Size(44, 13);
            this.label1.TabIndex = 31;
            this.label1.Text = "{Name}";
            // 
            // tbName
            // 
            this.tbName.Location = new Point(65, 26);
            this.tbName.Name = "tbName";
            this.tbName.Size = new Size(158, 21);
            this.tbName.TabIndex = 0;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(234, 10);
            this.label2.Name = "label2";
            this.label2.Size = new Size(41, 13);
            this.label2.TabIndex = 32;
            this.label2.Text = "{Type}";
            // 
            // cbType
            // 
            this.cbType.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbType.Location = new Point(237, 26);
            this.cbType.Name = "cbType";
            this.cbType.Size = new Size(136, 21);
            this.cbType.TabIndex = 1;
            this.cbType.SelectedIndexChanged += new EventHandler(this.cbType_SelectedIndexChanged);
            // 
            // lvAppliances
            // 
            this.lvAppliances.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.lvAppliances.Location = new Point(9, 71);
            this.lvAppliances.Name = "lvAppliances";
            this.lvAppliances.Size = new Size(364, 111);
            this.lvAppliances.TabIndex = 2;
            this.lvAppliances.View = View.Details;
            // 
            // RoomSettingsPopup
            // 
            this.ClientSize = new Size(386, 378);
            this.Name = "RoomSettingsPopup";
            this.Text = "{Room settings}";
            this.pnSettingsMain.ResumeLayout(false);
            this.pnSettingsMain.PerformLayout();
            this.pnMain.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        private Label lbImage;
        private Label label1;
        private PWTextBox tbName;
        private Label label2;
        private PWComboBox cbType;
        private PWObjectListView lvAppliances;
    }
}
