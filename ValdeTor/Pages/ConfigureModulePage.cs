/*
 * Walks the user through meter modules that still need an appliance, one at a time, in a wizard
 * page. OnShow builds a queue of candidate modules, either from the stored module list or from the
 * network's assignable modules. ShowModule takes the next one from the queue and fills the
 * appliance and room boxes. Save checks the input, creates any new appliance or room, links them
 * and moves on to the next module. Skip puts the module back at the end of the queue.
 * _currentModule is non-null while a module is on screen, and BeforeNextPage uses that to warn
 * before leaving.
 */
using System;
using System.Collections.Generic;
using Valnelix.UI.Wizard.Controls;
using System.ComponentModel;
using Valnelix.Dal;
using System.Windows.Forms;
using Valnelix.UI;
using Valnelix.Core;
using Valnelix.Settings;
using Valnelix.Util;
using Valnelix.Images;
using Valnelix.IO.Remote;
using Valnelix.UI.Controls;

namespace ValdeTor.Pages
{
    public partial class ConfigureModulePage : ConfigWizardPage
    {
        /// <summary>
        /// Modules still waiting to be shown, not counting the one on screen; skipping puts a
        /// module back at the end, so skipped modules come round again in turn.
        /// </summary>
        Queue<PWModule> _modules = new Queue<PWModule>();

        public ConfigureModulePage()
        {
            Init();
        }

        public void Init()
        {
            InitializeComponent();
            // One column for the single module row that ShowModule adds.
            lvModules.Columns.Add("name", "{Name}", 120, HorizontalAlignment.Left, null);
            lvModules.SmallImageList = Valnelix.Images.Util.GetImageList(20);

        }

        void ConfigureModulePage_OnShow(object sender, PageHandledEventArgs e)
        {


            if (!Visible)
            {
                return;
            }

            if (DesignMode)
            {
                return;
            }



            // Reset before rebuilding the queue, so a module left over from an earlier visit
            // cannot make BeforeNextPage warn.
            _currentModule = null;



            Enabled = true;

            // get Combo lists
            cbApplianceType.Data = PWAppliance.TypeIList;
            cbRoomType.Data = PWRoom.TypeIList;

            // set tabberino
            GetTabOrder().Clear();
            // Tab order runs from the appliance boxes to the room boxes and then to Save.
            GetTabOrder().AddToTabOrder(cbAppliance, cbApplianceType, cbRoom, cbRoomType, btSave);

            _modules.Clear();


            // With no network, candidates come from the stored module list, and modules that
            // already have an appliance are left out.
            if (Network == null)
            {

                // db
                foreach (PWModule m in PWModule.List)
                {
                    if (m.Id <= 0)
                    {
                        continue;
                    }

                    // A negative TypeFilter turns off the type check; for example, -1 keeps
                    // modules of every type.
                    if (TypeFilter >= 0 && m.Type != TypeFilter)
                    {
                        continue;
                    }

                    if (m.IsPendingLeave || m.IsDeleted)
                    {
                        continue;
                    }

                    if (m.Appliance != null)
                    {
                        continue;
                    }

                    _modules.Enqueue(m);
                }
            }
            else
            {
                // from network
                Network.Refresh();

                // The network branch has no Appliance check, so modules that are already linked
                // can appear; ShowModule then preselects their appliance and locks the appliance
                // box.
                foreach (PWModule m in Network.AssignableModules)
                {
                    if (m.Id <= 0)
                    {
                        continue;
                    }

                    if (TypeFilter >= 0 && m.Type != TypeFilter)
                    {
                        continue;
                    }

                    if (m.IsPendingLeave || m.IsDeleted)
                    {
                        continue;
                    }

                    _modules.Enqueue(m);
                }

            }


            // With nothing to configure, the page leaves at once in the direction the user came
            // from, so it is never shown empty.
            if (_modules.Count == 0)
            {

                if (CameBack)
                {
                    Wizard.GoBack();
                }
                else
                {
                    Wizard.ToNextPage();
                }

                return;
            }

            ShowModule();

        }

        void ConfigureModulePage_BeforeNextPage(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Asks only while a module is still on screen; any answer but Yes keeps the wizard on
            // this page.
            if (_currentModule != null)
                if (PWMessageBox.Show(this,
                    "{Not all meters assigned yet. Leave window?}",
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                {
                    e.Cancel = true;
                }
        }
        void ConfigureModulePage_BeforePreviousPage(object sender, CancelEventArgs e)
        {
        }


        /// <summary>
        /// Shows the next queued module and fills the boxes from its appliance, if it has one. When
        /// the queue is empty it disables the page and moves the wizard forward.
        /// </summary>
        private void ShowModule()
        {
            // STEP 0, refresh module list
            PWClassObject.FlushStorageCache("ConfigureModPage.ShowModule()");

            if (Network != null)
            {
                Network.Refresh(); // for app 
            }

            // STEP 1, select module
            _currentModule = null;

            if (_modules.Count == 0)
            {
                // Clearing the row matters: Save treats an empty list as nothing to save and
                // returns true.
                lvModules.Items.Clear();
                Enabled = false;
                // Message "no more modules to configure"
                Wizard.ToNextPage();
                return;
            }

            // Skip only makes sense when another module is waiting; with one left it would just
            // show the same module again.
            btSkip.Enabled = (_modules.Count > 1);

            _currentModule = _modules.Dequeue();

            // The count includes the module on screen. For example, 3 queued becomes 2 after the
            // dequeue, so 3 is shown.
            tbCount.Text = (_modules.Count + 1).ToString();

            lvModules.Items.Clear();
            Valnelix.UI.Util.AddModuleItem(lvModules, _currentModule);


            // Modules without an appliance can only choose from unlinked appliances, and the
            // module's own appliance is added so it can be shown as selected.
            List<PWAppliance> appList = PWAppliance.ModulelessList;
            PWAppliance app = _currentModule.Appliance;
            // hullende: voeg huidige appliance toe zodat het te zien is
            if (app != null)
            {
                // voeg toe aan list
                appList.Add(_currentModule.Appliance);
            }
            else
            {
                // probably dirty front end cache
                app = PWAppliance.GetByName(_currentModule.Name);
                // A name match is used only if it found a real appliance (nonzero Id) that no
                // module uses yet.
                if (app.Id == 0 || app.Module != null)
                {
                    app = null;
                }

            }

            List<PWItem> appItemList = new List<PWItem>(appList.Count);

            foreach (PWAppliance a in appList)
            {
                appItemList.Add(new PWItem(a, a.Name));
            }

            cbAppliance.Data = appItemList;

            // The appliance cannot be changed once the module already has an appliance id.
            cbAppliance.Enabled = (_currentModule.ApplianceId == 0);

            // STEP 2 - select room for meter
            IList<PWRoom> rl = PWRoom.List;
            List<PWItem> list = new List<PWItem>(rl.Count);

            foreach (PWRoom r in rl)
            {
                list.Add(new PWItem(r, r.Name));
            }

            cbRoom.Data = list;

            if (app != null)// already selected or still selected
            {
                cbAppliance.Text = app.Name;
                // Setting SelectedValue fires cbAppliance_SelectedValueChanged, which sets the
                // type and room boxes as well.
                cbAppliance.SelectedValue = app;
                cbRoom.SelectedValue = app.Room;
                if (app.Room != null)
                {
                    cbRoomType.SelectedValue = app.Room.Type;  // type converter
                }
            }
            else
            {
                // The chained assignment clears the selection of all four boxes.
                cbAppliance.SelectedIndex = cbApplianceType.SelectedIndex = cbRoom.SelectedIndex = cbRoomType.SelectedIndex = -1;
                cbAppliance.Text = cbRoom.Text = "";
            }

            cbApplianceType.Focus();
        }

        /// <summary>
        /// Returns false and keeps the current module when input is invalid or the user cancels.
        /// Returns true after moving to the next module, or when no module is on screen.
        /// </summary>
        private bool Save()
        {
            if (lvModules.Items.Count == 0)
            {
                // No changes so that dialog
                // can proceed to next step

                return true;
            }

            PWAppliance app = null;
            PWRoom room = null;
            string newAppName = "";
            string newRoomName = "";

            // A selected entry is an existing appliance. Otherwise the typed text is the name of a
            // new one and is checked first with id 0.
            if (cbAppliance.SelectedIndex >= 0)
            {
                app = (PWAppliance)cbAppliance.SelectedValue;
            }
            else
            {
                newAppName = cbAppliance.Text.Trim();

                if (!Valnelix.UI.Util.CheckApplianceName(0, newAppName))
                {
                    cbAppliance.Focus();
                    return false;
                }
            }


            if (cbApplianceType.SelectedIndex < 0)
            {
                PWMessageBox.Show(this, "{Choose appliance type}");
                cbApplianceType.Focus();
                return false;


            }

            if (cbRoom.SelectedIndex >= 0)
            {
                room = (PWRoom)cbRoom.SelectedValue;
            }

            else
            {
                // Same split for rooms: a selected room, or typed text checked as a new room name.
                newRoomName = cbRoom.Text.Trim();

                if (!Valnelix.UI.Util.CheckRoomName(0, newRoomName))
                {
                    cbRoom.Focus();
                    return false;
                }
            }

            if (cbRoomType.SelectedIndex < 0)
            {
                PWMessageBox.Show(this, "{Choose room type}");
                cbRoomType.Focus();
                return false;
            }

            // The chosen types are read before a new appliance or room is selected below: their
            // SelectedValueChanged handlers set the type boxes to the new one's own (default) type.
            string appType = cbApplianceType.SelectedValue.ToString();
            string roomType = cbRoomType.SelectedValue.ToString();

            if (app == null)
            {
                // new
                app = PWCore.AddNewAppliance();
                app.Name = newAppName;
                cbAppliance.Data.Add(new PWItem(app, app.Name));
                cbAppliance.SelectedValue = app;
            }

            if (PWSettings.JpFollowRegulations && app.JpHazardousState == "")
            {
                DialogResult drJp = Valnelix.UI.Util.JpAskIsHazardous(app);

                // Cancel stops before the module is linked, so the same module stays on screen.
                if (drJp == DialogResult.Cancel) 
                {
                    return false;
                }
            }

            // The module is linked first, then its log is erased, and only then are the type and
            // the appliance stored.
            _currentModule.AddAppliance(app);

            PWCore.EraseModuleLog(_currentModule);

            app.Type = appType;
            app.Store();

            if (room == null)
            {
                // new room

                int id = Valnelix.UI.Util.AfterLabelEdit("room", 0, newRoomName);

                room = PWRoom.Get(id);
                cbRoom.Data.Add(new PWItem(room, room.Name));
                cbRoom.SelectedValue = room;
            }

            room.Type = roomType;
            room.Store();
            
            room.AddAppliance(app); // need to redo because room wa changed now

            // Moves on to the next module only after a successful save.
            ShowModule();
            return true;
        }

        private void btSave_Click(object sender, EventArgs e)
        {
            Save();
        }

        /// <summary>
        /// Keeps the room type in step with the chosen room; clearing the room clears the type.
        /// </summary>
        void cbRoom_SelectedValueChanged(object sender, EventArgs e)
        {
            if (cbRoom.SelectedValue == null)
            {
                cbRoomType.SelectedValue = null;
                return;
            }

            PWRoom r = (PWRoom)cbRoom.SelectedValue;

            cbRoomType.SelectedValue = r.Type;

        }

        /// <summary>
        /// Choosing an appliance sets its type and room; setting the room in turn fires
        /// cbRoom_SelectedValueChanged, which sets the room type.
        /// </summary>
        void cbAppliance_SelectedValueChanged(object sender, EventArgs e)
        {
            if (cbAppliance.SelectedValue == null)
            {
                return;
            }

            PWAppliance a = (PWAppliance)cbAppliance.SelectedValue;
            cbApplianceType.SelectedValue = a.Type;// type converter                
            cbRoom.SelectedValue = a.Room;
        }

        /// <summary>
        /// Suggests a name only when no existing appliance is selected, so a chosen appliance's
        /// name is never overwritten.
        /// </summary>
        private void cbApplianceType_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cbAppliance.SelectedValue != null)
            {
                return;
            }

            if (cbApplianceType.SelectedText == null)
            {
                return;
            }

            // The suggested name is built from the selected type's text.
            cbAppliance.Text = PWAppliance.Root.FindNextName(cbApplianceType.SelectedText);

        }

        /// <summary>
        /// Same rule for rooms: nothing happens while an existing room is selected.
        /// </summary>
        private void cbRoomType_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cbRoom.SelectedValue != null)
            {
                return;
            }

            if (cbRoomType.SelectedText == null)
            {
                return;
            }

            // if named room we do not explicitly create it, but add it to the name

            PWRoom r = PWRoom.GetByName(cbRoomType.SelectedText);

            // If a room with that name exists it is selected. Otherwise the text stays typed so
            // that Save creates a new room with that name.
            if (r.Id > 0) // found room with the same name (can be a double)
            {
                cbRoom.SelectedValue = r;
            }
            else
            {
                cbRoom.Text = cbRoomType.SelectedText;
            }
        }

        private void btSkip_Click(object sender, EventArgs e)
        {
            // The current module goes to the end of the queue before ShowModule takes the next one
            // from the front.
            _modules.Enqueue(_currentModule);
            ShowModule();
        }
    }
}
