/*
 * Shows and edits the settings of an EnOcean sensor module: its name, sensor type and room, with
 * its address, parent module and latest reading shown read-only. The constructor keeps the module
 * and subscribes to the shared module-info update event. FillForm, called through the
 * SettingsPopup base, fills the combos and fields from that module. Save writes the edited values
 * back and stores the module. Exit removes the subscription.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Valnelix.Debug;
using Valnelix.Util;
using Valnelix.Dal;
using Valnelix.Core;
using Valnelix.IO.Remote;
using Valnelix.UI.Controls;
using PWImages = Valnelix.Images;
using Valnelix.Images;

namespace Valnelix.UI.Popups
{
  public partial class EnoceanSensorSettingsPopup : SettingsPopup
  {
    /// <summary>
    /// Stays null if the constructor without arguments was used, or if the other constructor
    /// returned early; FillForm and Save read it without a null check.
    /// </summary>
    private PWModule _module = null;
	
		public EnoceanSensorSettingsPopup()
    {
      InitializeComponent();
    }

    public EnoceanSensorSettingsPopup(PWModule mod)
    {
      InitializeComponent();

      // Returning here skips storing the module and subscribing to updates.
      if (!mod.IsEnOcean)
      {
        this.Close();
        return;
      } 

      // Exit if the form is shown in the UI designer.
      if (IsDesignerHosted)
        return;

      lbImage.ImageList = PWImages.Util.GetImageList(48);

      _module = mod;

      // The event is static, so the popup stays referenced until Exit removes the handler.
      Util.onModuleInfoUpdate += new Util.ModuleInfoUpdateHandler(Util_onModuleInfoUpdate);

      btDefaults.Visible = btSave.Visible = false;
    }

    private void Util_onModuleInfoUpdate(PWModule mod)
    {
      if (mod == _module)
        RefreshInfo(mod);
    }

    public override void Exit()
    {
      // A new delegate with the same target and method compares equal, so this removes the handler
      // added in the constructor.
      Util.onModuleInfoUpdate -= new Util.ModuleInfoUpdateHandler(Util_onModuleInfoUpdate);
      base.Exit();
    }

    public override void EnableEventScript()
    {
      this.SetEventScript(_module);
    }

    private void SetImage(PWModule mod)
    {
      this.lbImage.ImageKey = Util.GetModuleImage(mod, this.lbImage.ImageList);
    }

    protected override void FillForm()
    {
      base.FillForm();
      if (_module.ViewOnly)
      {
        this.ReadOnly = true;
      }
      if (!_module.IsRoomAssignable || this.ReadOnly)
      {
        cbRoom.Enabled = false;
      }
      else
      {
        List<PWItem> list = new List<PWItem>(PWRoom.List.Count);
        foreach (PWRoom room in PWRoom.List)
          list.Add(new PWItem(room, room.Name));

        // The null-keyed first item lets the user pick no room; Save then sets Room to null,
        // because SelectedValue as PWRoom yields null.
        list.Insert(0, new PWItem(null, _T("{- none -}")));
        this.cbRoom.Data = list;

        this.cbRoom.SelectedValue = _module.Room;
      }

      List<PWItem> list2 = new List<PWItem>();
      int intType;
      foreach (PWItem item in PWModule.TypeIList)
      {
        // Only numeric type keys from 2000 to 2999 are offered, and each title is cut before its
        // first "(En", so "X (En…" is shown as "X ".
        if (int.TryParse(item.Key.ToString(), out intType) && intType >= 2000 && intType < 3000)
          list2.Add(new PWItem(intType.ToString(), item.Title.Split(new string[] { "(En" }, StringSplitOptions.None)[0]));
      }

      this.cbSensorType.Data = list2;
      this.cbSensorType.SelectedValue = _module.Type.ToString();

      SetImage(_module);

      // Shows the part of the address after the first "EN", up to any later "EN".
      this.tbAddress.Text = _module.MACAddress.Split(new string[] { "EN" }, StringSplitOptions.None)[1];
      this.tbModule.Text = _module.ZEParentModule != null ? _module.ZEParentModule.Name : "";
      this.tbName.Text = _module.Name;
      this.tbName.ReadOnly = this.ReadOnly;

      // Keeps the first 16 characters, the date and time to the minute, as in the label's
      // placeholder.
      this.lbRoomDate.Text = (_module.Room != null) ? PWFormat.ISODateTimeString(_module.RoomLinkDate).Substring(0, 16) : "";

      if (!this.ReadOnly)
        this.btSave.Visible = true;

      // Set tab order.
      TabOrder tabOrder = GetTabOrder();
      tabOrder.AddToTabOrder(new Control[]
      { 
        this.cbSensorType, 
        this.cbRoom,
        this.btRoom,
        this.btModule,
        this.btDefaults,
        this.btSave,
        this.btCancel
      });
      
      RefreshInfo(_module);
    }

    private void RefreshInfo(PWModule mod)
    {
      switch (mod.Type)
      {
        case PWModule.TYPE_ENOCEAN_CO2T:
          // CO2 is shown with no decimals and the temperature with one.
          lbMeasuredValue.Text = string.Format("{0:0} ppm/{1:.0} °C", mod.CO2ppm, mod.Temperature);
          break;
        case PWModule.TYPE_ENOCEAN_T:
          // A temperature of 1000 or more is shown as empty text.
          lbMeasuredValue.Text = mod.Temperature < 1000.0 ? string.Format("{0:0} °C", mod.Temperature) : "";
          break;
      }
    }

    private void cbSensorType_SelectedIndexChanged(object sender, EventArgs e)
    {
      // Previews the icon for the selected type key before it is saved.
      this.lbImage.ImageKey = PWImages.Util.MakeStatusIcon(this.lbImage.ImageList, "type_" + cbSensorType.SelectedValue.ToString(), PWEnum.SwitchState.None, false);
    }

    protected override bool Save()
    {
      if (!base.Save())
        return false;

      // An empty name aborts the save without storing anything.
      if (tbName.Text.Length == 0)
        return false;
      
      _module.Name = tbName.Text;
      int type;
      if (int.TryParse(this.cbSensorType.SelectedValue.ToString(), out type))
        _module.Type = type;
      
      // The room changes only when an item is selected, so an empty combo keeps the current room.
      if (this.cbRoom.SelectedIndex >= 0 && this.cbRoom.Text.Trim() != "")
        _module.Room = this.cbRoom.SelectedValue as PWRoom;
      
      _module.Store();
      _module.Refresh();
      return true;
    }

    private void btRoom_Click(object sender, EventArgs e)
    {
      SettingsPopup.ShowSettings(this, cbRoom.SelectedValue as PWRoom, this.ReadOnly);
    }

    private void btModule_Click(object sender, EventArgs e)
    {
      SettingsPopup.ShowSettings(this, _module.ZEParentModule, this.ReadOnly);
      // Refills the form after the parent's popup closes, so any changes made there show here.
      this.FillForm();
    }

    private void cbRoom_SelectedIndexChanged(object sender, EventArgs e)
    {
      // The "none" item has a null value, so the room button is disabled while it is selected.
      btRoom.Enabled = cbRoom.SelectedValue != null;
    }
  }
}
