/*
 * Provides the shared base for the settings dialogs of rooms, groups, appliances, networks,
 * schedules, triggers, modules and gateways. The static ShowSettings and CreateSettingsPopup
 * methods pick a dialog subclass from the runtime type of the object, raise the static before and
 * after events, and show it modally. After the form becomes visible, a timer tick calls the
 * virtual FillForm so subclasses populate their controls. The Save button runs the virtual Save,
 * which in partial-edit mode also writes the event-script settings. SetEventScript maps the
 * object's event types onto up to eight checkboxes and saves the chosen ones into a .pte script
 * under the event scripts root folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.IO;

using Valnelix.Core;
using Valnelix.UI.Controls;
using Valnelix.UI.Forms;
using Valnelix.Dal;

namespace Valnelix.UI.Popups
{
    /// <summary>
    /// Base class for all settings dialogs
    /// </summary>
    public partial class SettingsPopup : PWPopupFrm
    {
        #region Settings dialog
        /// <summary>
        /// Window the dialog is centred on in Load; ShowSettings replaces it with the topmost
        /// ancestor of the caller's control.
        /// </summary>
        internal Control _parent;
        /// <summary>
        /// Event-type checkboxes ordered ckEventType1..8, filled in Load; index i of the list
        /// matches entry i of the object's event types.
        /// </summary>
        internal List<PWCheckBox> _ckEventTypes = new List<PWCheckBox>();
        /// <summary>
        /// Object whose event-script settings are shown and saved; null means the event-script
        /// panel is hidden.
        /// </summary>
        internal PWClassObject _object;

        /// <summary>
        /// An delegate type which is called before a settings dialog is shown
        /// </summary>
        /// <param name="obj">Object</param>
        /// <returns>Return false to prevent showing</returns>
        public delegate bool BeforeShowSettingsHandler(PWClassObject obj);

        /// <summary>
        /// Static, so every handler stays attached across all dialog instances; with several
        /// subscribers only the last handler's return value decides.
        /// </summary>
        private static BeforeShowSettingsHandler OnBeforeShowSettingsEvent;
        
        /// <summary>
        /// Event, can be used to prevent showing the settings of an classobject
        /// </summary>
        public static event BeforeShowSettingsHandler OnBeforeShowSettings
        {
            add { OnBeforeShowSettingsEvent += value; }
            remove { OnBeforeShowSettingsEvent -= value; }
        }

        /// <summary>
        /// An delegate type which is called after settings dialog is closed
        /// </summary>
        /// <param name="obj">classObject</param>
        /// <param name="saved">Parameters saved</param>
        public delegate void AfterShowSettingsHandler(PWClassObject obj, bool saved);

        private static AfterShowSettingsHandler OnAfterShowSettingsEvent;
        
        /// <summary>
        /// Event, indicates that settings are closed
        /// </summary>
        public static event AfterShowSettingsHandler OnAfterShowSettings
        {
            add { OnAfterShowSettingsEvent += value; }
            remove { OnAfterShowSettingsEvent -= value; }
        }

        /// <summary>
        /// Raises the after-settings event with saved set to true without showing any dialog, so
        /// listeners refresh as if a dialog had saved.
        /// </summary>
        public static void ForceSettingsUpdate(PWClassObject obj)
        {
            if (OnAfterShowSettingsEvent != null)
            {
                OnAfterShowSettingsEvent(obj, true);
            }
        }

        /// <summary>
        /// Climbs to the outermost control so the modal dialog is owned by the top-level window;
        /// then returns false without showing anything when dlg is null or a before handler vetoes.
        /// </summary>
        public static bool ShowSettings(Control parent, PWClassObject obj, SettingsPopup dlg)
        {
            while (parent.Parent != null) parent = parent.Parent;

            try
            {
                if (dlg == null) return false;
                if (OnBeforeShowSettingsEvent != null && !OnBeforeShowSettingsEvent(obj)) return false;

                dlg._parent = parent;

                // Outside partial-edit mode the dialog is view-only: Save and Default are hidden,
                // Cancel becomes an Ok button, and the event-script checkbox is locked.
                if (!dlg.PartialEdit)
                {
                    dlg.btDefaults.Visible = dlg.btSave.Visible = false;
                    dlg.btCancel.Title = dlg._T("{Ok}");
                    dlg.ckEventScript.Enabled = false;
                }

                // Only btSave_Click sets DialogResult.OK; closing by Cancel or the close button
                // ends the modal loop with another result, so saved is false.
                bool saved = dlg.ShowDialog(parent) == DialogResult.OK;

                if (OnAfterShowSettingsEvent != null)
                {
                    OnAfterShowSettingsEvent(obj, saved);
                }

                // Any exception thrown while showing is swallowed and reported as not saved.
                return saved;
            }
            catch (Exception) { }

            return false;
        }

        /// <summary>
        /// Creates an editable dialog for obj (ro is false) and shows it; false if no dialog type
        /// matches.
        /// </summary>
        public static bool ShowSettings(Control parent, PWClassObject obj)
        {
            SettingsPopup dlg = CreateSettingsPopup(parent, obj, false);
            bool saved = ShowSettings(parent, obj, dlg);

            return saved;
        }

        public static bool ShowSettings(Control parent, PWClassObject obj, bool ro)
        {
            // A settings dialog opened from inside another one inherits the caller's partial-edit
            // mode.
            bool partIalEdit = ((parent is SettingsPopup) ? (parent as SettingsPopup).PartialEdit : false);
            SettingsPopup dlg = CreateSettingsPopup(parent, obj, ro);

            if ( partIalEdit && dlg != null) dlg.PartialEdit = true;

            bool saved = ShowSettings(parent, obj, dlg);

            return saved;
        }

        /// <summary>
        /// Selects the dialog subclass from the runtime type of obj; returns null for unsupported
        /// types, for gateways other than "smile2", or when construction throws.
        /// </summary>
        public static SettingsPopup CreateSettingsPopup(Control parent, PWClassObject obj, bool ro)
        {
            try
            {
                SettingsPopup dlg;

                if (obj is PWRoom)
                {
                    dlg = new RoomSettingsPopup(obj as PWRoom);
                }
                else if (obj is PWGroup)
                {
                    dlg = new GroupSettingsPopup(obj as PWGroup);
                }
                else if (obj is PWAppliance)
                {
                    dlg = new ApplianceSettingsPopup(obj as PWAppliance);
                }
                else if (obj is PWNetwork)
                {
                    dlg = new NetworkSettingsPopup(obj as PWNetwork);
                }
                else if (obj is PWSchedule)
                {
                    dlg = new ScheduleSettingsPopup(obj as PWSchedule);
                }
                else if (obj is PWTrigger)
                {
                    dlg = new TriggerSettingsPopup(obj as PWTrigger);
                }
                else if (obj is PWModule)
                {
                    PWModule module = obj as PWModule;

                    // Meter modules get meter dialogs; a submeter uses the Smile dialog only when
                    // its gateway is of type "smile2", otherwise the ModBus one.
                    switch (module.Type)
                    {
                        case PWModule.TYPE_EMETER:
                        case PWModule.TYPE_WMETER:
                        case PWModule.TYPE_GMETER:
                            dlg = new P1MeterSettingsPopup(module);
                            break;

                        case PWModule.TYPE_SUBMETER:
                            if (module.Gateway != null && module.Gateway.Type == "smile2")
                            {
                                dlg = new SubMeterSettingsPopup(module);
                            }
                            else
                            {
                                dlg = new ModBusMeterSettingsPopup(module);
                            }
                            break;

                        case PWModule.TYPE_COMBIMETER:
                            dlg = new CombinedMeterSettingsPopup(module);
                            break;

                        default:
                            if (module.IsEnOcean)
                            {
                                dlg = new EnoceanSensorSettingsPopup(module);
                            }
                            else
                            {
                                // Other non-EnOcean modules get their dialog from
                                // ModuleSettingsPopup.ShowSettings, called with a one-element
                                // list.
                                List<PWModule> modules = new List<PWModule>(1);

                                modules.Add(obj as PWModule);
                                dlg = ModuleSettingsPopup.ShowSettings(parent, modules);
                            }
                            break;
                    }
                }
                else if (obj is PWGateway)
                {
                    PWGateway gateway = obj as PWGateway;

                    switch (gateway.Type)
                    {
                        case "smile2":
                            dlg = new SmileSettingsPopup(gateway);
                            break;

                        default:
                            return null;
                    }
                }
                else
                {
                    return null;
                }

                // Read-only is applied before the dialog is shown, so FillForm runs on an already
                // locked form.
                if (ro) dlg.SetToReadOnly();

                dlg._parent = parent;

                return dlg;
            }
            catch (Exception) { }

            return null;
        }
        #endregion

        public SettingsPopup()
        {
            InitializeComponent();

            // Subclasses that support defaults must set this back to true to show the Default
            // button.
            DefaultButtonVisible = false;

            this.KeyPress += new KeyPressEventHandler(SettingsPopup_KeyPress);
        }

        public override void Exit()
        {
            // Stopping the timer prevents a pending tick from calling FillForm after exit.
            tmOpener.Stop();

            this.KeyPress -= new KeyPressEventHandler(SettingsPopup_KeyPress);

            base.Exit();
        }

        private void SettingsPopup_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Keys already consumed by a child control are left alone.
            if (e.Handled) return;

            switch (e.KeyChar)
            {
                // Enter acts like Save, including the validation in Save; Escape acts like the
                // title bar close button.
                case (char)Keys.Enter:
                    btSave_Click(null, null);
                    break;

                case (char)Keys.Escape:
                    btClose_Click(null, null);
                    break;

                default:
                    return;
            }

            e.Handled = true;
        }

        public bool DefaultButtonVisible
        {
            get
            {
                return btDefaults.Visible;
            }
            set
            {
                btDefaults.Visible = value;
            }
        }

        /// <summary>
        /// Called once per showing from tmOpener_Tick, after the form is visible and while the wait
        /// cursor is on.
        /// </summary>
        protected virtual void FillForm()
        {
        }

        /// <summary>
        /// Invoked by the Default button; the base does nothing.
        /// </summary>
        protected virtual void SetToDefaults()
        {
        }

        #region Event Script functions
        /// <summary>
        /// Normalises the script box text and writes it back; for example " heating " becomes
        /// "heating.pte", while "a.txt" and an empty box stay as they are apart from trimming.
        /// </summary>
        protected string GetScriptName()
        {
            string scriptName = tbEventScript.Text.Trim();

            if (scriptName.Length > 0 && !scriptName.Contains("."))
            {
                scriptName += ".pte";
            }

            // Writing back only on change avoids a redundant TextChanged on the script box.
            if (tbEventScript.Text != scriptName)
                tbEventScript.Text = scriptName;

            return scriptName;
        }

        protected bool SaveScript()
        {
            string scriptFile = "";

            try
            {
                string script = "";
                bool modified = false;

                // The name is resolved against the root folder, and any result outside it, such as
                // from "..\x.pte", stops the save.
                scriptFile = Path.GetFullPath(PWApplication.EventScriptsRootFolder + GetScriptName());

                if (!scriptFile.StartsWith(PWApplication.EventScriptsRootFolder, StringComparison.CurrentCultureIgnoreCase))
                {
                    return false;
                }

                // A missing file counts as modified so it is created even if no handler text is
                // added.
                if (!File.Exists(scriptFile))
                {
                    modified = true;
                }
                else
                {
                    script = File.ReadAllText(scriptFile);
                }

                // Stored relative to the root folder, matching what the file picker puts in the
                // text box.
                _object.EventScriptFile = scriptFile.Substring(PWApplication.EventScriptsRootFolder.Length);

                string events = "";

                // Builds the active list with a leading comma, e.g. ",on,off"; SetEventScript
                // splits with RemoveEmptyEntries, so the empty first entry is dropped.
                foreach (PWCheckBox ck in _ckEventTypes)
                {
                    if (ck.Checked)
                    {
                        string eventType = ck.Tag.ToString();

                        // AddEventHandler reports whether it changed the script text; the file is
                        // rewritten only if any call did or the file is new.
                        modified |= PWCore.AddEventHandler(_object, ref script, eventType);

                        events += "," + eventType;
                    }
                }

                _object.EventTypes = events;

                if (modified)
                {
                    File.WriteAllText(scriptFile, script);
                }

                return true;
            }
            catch (IOException ex)
            {
                // File-system errors show the resolved script path; all failures return false so
                // Save keeps the dialog open.
                PWMessageBox.Show(this, _T("{An error occured}") + ": '" + scriptFile + "'" + "\n" + ex.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);

            }
            catch (Exception ex)
            {
                PWMessageBox.Show(this, _T("{An error occured}") + "\n" + ex.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            return false;
        }
        #endregion

        protected virtual bool Save()
        {
            // In partial-edit mode with an object and the scripting feature on, the event-script
            // state is saved and the ReadOnly check below is not reached.
            if (PartialEdit && _object != null && PWApplication.F_EventScripting && pnEventScript.Enabled)
            {
                _object.EventEnabled = ckEventScript.Checked;

                if (ckEventScript.Checked)
                {
                    // A failed script save makes Save return false, so btSave_Click leaves the
                    // dialog open.
                    if (!SaveScript()) return false;
                }

                return true;
            }

            if (ReadOnly) return false;

            return true;
        }

        /// <summary>
        /// Returning false from an override keeps the dialog open on Cancel.
        /// </summary>
        protected virtual bool Cancel()
        {
            return true;
        }

        #region Event handlers
        protected virtual void SettingsPopup_Load(object sender, EventArgs e)
        {
            if (this.DesignMode) return;

            Point parentPt = _parent.Location;

            // Centres on _parent: a parent at (100,100) sized 800x600 with this 386x463 dialog
            // gives (100+207, 100+68) = (307,168).
            Location = new Point(parentPt.X + (_parent.Size.Width - this.Size.Width) / 2, parentPt.Y + (_parent.Size.Height - this.Size.Height) / 2);

            if (_parent is SettingsPopup)
            {
                // A nested settings dialog is shifted 30 right and 10 down so the one beneath
                // stays visible.
                Location = new Point(Location.X + 30, Location.Y + 10);
            }

            #region Get EventType controls and place them in a list. Creation must be descending
            // The designer adds checkboxes 8,7,6,5 then 4,3,2,1, so collecting the second panel
            // first and reversing yields 1..8.
            foreach (Control c in pnEvenTypes2.Controls)
            {
                if (c.Name.StartsWith("ckEventType"))
                {
                    _ckEventTypes.Add(c as PWCheckBox);
                }
            }

            foreach (Control c in pnEventTypes.Controls)
            {
                if (c.Name.StartsWith("ckEventType"))
                {
                    _ckEventTypes.Add(c as PWCheckBox);
                }
            }

            _ckEventTypes.Reverse();
            #endregion

            // Subclasses override EnableEventScript to pass their object; the base passes null,
            // hiding the event-script panel.
            EnableEventScript();
       }

        private void SettingsPopup_VisibleChanged(object sender, EventArgs e)
        {
            if (this.DesignMode) return;

            if (Visible)
            {
                // The form is locked and a wait cursor shown until the first timer tick has run
                // FillForm.
                pnMain.Enabled = false;
                tmOpener.Start();

                Util.SetWaitCursor(true);
            }
        }

        private void btDefaults_Click(object sender, EventArgs e)
        {
            SetToDefaults();
        }

        private void btSave_Click(object sender, EventArgs e)
        {
            if (Save())
            {
                // DialogResult OK is what ShowSettings reports as saved.
                DialogResult = DialogResult.OK;
                Close();
            }
        }

        private void btCancel_Click(object sender, EventArgs e)
        {
            if (Cancel())
            {
                Close();
            }
        }

        private void tmOpener_Tick(object sender, EventArgs e)
        {
            if (this.DesignMode) return;

            // Stopped first so FillForm runs only once per showing.
            tmOpener.Stop();

            FillForm();

            pnMain.Enabled = true;
            Util.SetWaitCursor(false);
        }

        private int _settingDialogHeight = 0;
        private int _eventPanelHeight = 0;

        private void ckEventScript_CheckedChanged(object sender, EventArgs e)
        {
            // On the first call, records the full panel height from the designer layout before any
            // shrinking, so the expanded size can be restored.
            if (_settingDialogHeight == 0)
            {
                _settingDialogHeight = Height;
                _eventPanelHeight = pnEventScript.Height;
            }

            pnEventScript.Visible = (_object != null && PWApplication.F_EventScripting);

            // Dialog height without the event panel, so the panel can be resized without changing
            // the rest of the form.
            int settingsDialogHeight = Height - pnEventScript.Height;

            gbEventScript.Enabled = PartialEdit && ckEventScript.Checked;
            gbEventScript.Visible = ckEventScript.Checked;

            // Hidden panel: 0; shown but unchecked: the checkbox bottom (3+17 = 20); checked: the
            // recorded full height (113). With a 463 high dialog and a 113 panel, unchecking gives
            // 463-113+20 = 370.
            int eventPanelHeight = pnEventScript.Visible ? (ckEventScript.Checked) ? _eventPanelHeight : ckEventScript.Top + ckEventScript.Height : 0;

            pnEventScript.Height = eventPanelHeight;
            Height = settingsDialogHeight + eventPanelHeight;

            btSave.Enabled = PartialEdit;
        }
        #endregion

        public virtual void EnableEventScript()
        {
            SetEventScript(null);
        }

        #region EventScript methods
        public void SetEventScript(PWClassObject obj)
        {
            _object = obj;

            if (obj != null && PWApplication.F_EventScripting)
            {
                int sum = 0;
                
                // Each entry is split on '='; the part before it becomes the checkbox tag and the
                // part after it the label.
                List<string> eventTypes = PWCore.GetEventTypes(obj); // format: eventType1=Name1,eventType2=Name2,...

                if (eventTypes != null && eventTypes.Count > 0)
                {
                    // The stored file name is shown, then normalised through GetScriptName and
                    // stored back on the object.
                    tbEventScript.Text = _object.EventScriptFile;
                    _object.EventScriptFile = GetScriptName();

                    List<string> activeEventTypes = new List<string>(_object.EventTypes.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries));

                    // At most eight types can be shown; any further entries get no checkbox, and
                    // unused checkboxes stay hidden.
                    for (int i = 0; i < _ckEventTypes.Count && i < eventTypes.Count; i++)
                    {
                        string[] et = eventTypes[i].Split(new char[] { '=' });
                        PWCheckBox ck = _ckEventTypes[i];
                        ck.Visible = true;
                        ck.Tag = et[0];
                        // For example EventTypes ",on" with entries "on=Switched on" and
                        // "off=Switched off" checks only the first box.
                        ck.Checked = activeEventTypes.Contains(et[0]);
                        ck.Text = et[1];

                        sum++;
                    }
                }

                // Without any event types the feature cannot be turned on.
                if (sum == 0)
                {
                    ckEventScript.Enabled = false;
                }
            }

            if (_object != null)
            {
                ckEventScript.Checked = _object.EventEnabled;

                // Setting Checked raises CheckedChanged only when the value changes, and the box
                // starts unchecked, so the layout handler is called explicitly when it stays
                // false.
                if (!_object.EventEnabled) ckEventScript_CheckedChanged(null, null);
            }
            else
            {
                _object = null;

                ckEventScript.Checked = false;
                ckEventScript_CheckedChanged(null, null);
            }
            // Outside partial-edit mode the whole event-script area is disabled.
            pnEventScript.Enabled = pnEventTypes.Enabled = pnEvenTypes2.Enabled = PartialEdit;
        }

        private void btSelectEventScript_Click(object sender, EventArgs e)
        {
            try
            {
                Valnelix.Util.PWFile.CreatePath(PWApplication.EventScriptsRootFolder);
            }
            catch (IOException ex)
            {
                // If preparing the root folder throws an IOException, the folder path and error
                // are shown and no file dialog opens.
                PWMessageBox.Show(this, _T("{An error occured}") + ": '" + PWApplication.EventScriptsRootFolder + "'" + "\n" + ex.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            ofSelectScript.DefaultExt = ".pte";
            ofSelectScript.Filter = _T("{Script files (*.pte)|*.pte}");
            ofSelectScript.CheckPathExists = true;
            ofSelectScript.CheckFileExists = true;
            ofSelectScript.InitialDirectory = PWApplication.EventScriptsRootFolder;
            ofSelectScript.Title = _T("{Select script}");

            // Only files under the root folder are taken, stored as a path relative to it.
            if (ofSelectScript.ShowDialog(this) == DialogResult.OK && ofSelectScript.FileName.StartsWith(PWApplication.EventScriptsRootFolder, StringComparison.CurrentCultureIgnoreCase))
            {
                tbEventScript.Text = ofSelectScript.FileName.Substring(PWApplication.EventScriptsRootFolder.Length);
            }
        }

        private void ofSelectScript_FileOk(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancelling FileOk keeps the file dialog open, so a file outside the root folder
            // cannot be confirmed.
            if (!ofSelectScript.FileName.ToLower().StartsWith(PWApplication.EventScriptsRootFolder.ToLower()))
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Save script before calling test dialog, because changes are saved to file.
        /// </summary>
        private void btEventScriptTest_Click(object sender, EventArgs e)
        {
            SaveScript();

            // Receives the object whose EventScriptFile and EventTypes SaveScript has just
            // updated.
            EventScriptTestPopup.ShowSettings(this, _object);
        }

        public string CurrentSelectedScript
        {
            get
            {
                // Reading this property also normalises the text box through GetScriptName.
                return GetScriptName();
            }
        }

        private void tbEventScript_TextChanged(object sender, EventArgs e)
        {
            // Edit is available only while the box holds a non-blank name.
            btEventScriptTest.Enabled = (tbEventScript.Text.Trim().Length > 0);
        }
        #endregion
    }
}
