using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Valnelix.Core;
using Valnelix.Dal;
using Valnelix.UI.Controls;

namespace Valnelix.UI.Popups
{
    public partial class SenseSettingsPopup : ModuleSettingsPopup
    {
        /// <summary>
        /// Shared by all instances; the constructor captures them once from the designer images,
        /// then they are swapped between buttons to show the switch action.
        /// </summary>
        private static Image _imLampOn;
        private static Image _imLampOff;
        /// <summary>
        /// Re-entry guard: while true, both Update methods return at once, so value changes they
        /// cause do not start another update.
        /// </summary>
        private bool _isUpdating;
        private bool _onOnRise = true;

        static SenseSettingsPopup()
        {
        }

        public SenseSettingsPopup(List<PWModule> mods) : base(mods)
        {
            InitializeComponent();

            // lamp images
            if (_imLampOn == null)
            {
                // The designer gives btLampLo the off image and btLampHi the on image, so these
                // two become the off and on images.
                _imLampOff = btLampLo.Image;
                _imLampOn = btLampHi.Image;
            }

            // setup the select of measurement frequency
            cbSenseMeasuringInterval.SetItems(PWTranslate.TranslateList("{off|5|15|30|60}"));

            cbSenseBoundaryType.SetItems(PWTranslate.TranslateList("{none|temperature|humidity}"));
            cbSenseTriggerType.SetItems(PWTranslate.TranslateList("{none|temperature|humidity}"));

            // squize form to size of basic on/off advanced box is open
            Height -= pnSenseSimpleSettings.Height;

            // have to handle tabOrder custom
            TabOrder tabOrder = GetTabOrder();
            tabOrder.AddToTabOrder(
                tbType, tbName, tbFirmware, btEraseLog, tbNetwork,
                cbRoom, btRoom,
                cbSenseMeasuringInterval, ckAdvanced, cbSenseBoundaryType,
                trSenseBoundaryMax, tbSenseBoundaryMax, btAdvancedLampHi,
                btAdvancedLampLo, trSenseBoundaryMin, tbSenseBoundaryMin,
                cbSenseTriggerType, btLampLo, trSenseSimpleBoundary, tbSenseSimpleBoundary,
                btLampHi, cbSedMaintenanceInterval, cbSedMaintenanceDuration, btDefaults, btSave, btCancel);
        }


        #region init form with values

        protected override void FillForm()
        {
            base.FillForm();
            PWModule mod;

            mod = _modules[0];

            // "off" must match the first item of the interval list set in the constructor, and
            // Save checks for the same string.
            cbSenseMeasuringInterval.SelectedValue = mod.LoggingDisabled ? "off" : mod.GetLogInterval().ToString();
            imSenseMeasuringInterval.SetToDefault(mod.LogInterval < 0);

            ckAdvanced.Checked = mod.SenseUseAdvancedBoundary;
            pnSenseAdvancedSettings.Visible = ckAdvanced.Checked;
            pnSenseSimpleSettings.Visible = !ckAdvanced.Checked;

            // prepare data for advanced boundary settings
            cbSenseBoundaryType.SelectedValue = mod.GetSenseBoundaryType();
            // UpdateBoundaries returns early while the form is not yet Visible, so during the
            // first FillForm the advanced sliders may keep their designer values until a later
            // call runs.
            UpdateBoundaries(
                mod.GetSenseBoundaryType(),
                mod.GetSenseBoundaryAction(),
                mod.GetSenseBoundaryMin(),
                mod.GetSenseBoundaryMax(),
                mod.SenseBoundaryMin < 0,
                mod.SenseBoundaryMax < 0);
            imSenseBoundaryType.SetToDefault((mod.SenseBoundaryType.Length == 0));
            imSenseTriggerType.SetToDefault((mod.SenseBoundaryType.Length == 0));

            // prepare data for simple boundary settings
            cbSenseTriggerType.SelectedValue = mod.GetSenseBoundaryType();
            // The single _onOnRise flag drives both simple and advanced modes, so toggling a lamp
            // in one mode also flips the action saved for the other. Any stored action other than
            // "off", including an empty one, counts as switch-on-on-rise.
            _onOnRise = mod.SenseBoundaryAction != "off";   // default to on rise of switch
            UpdateSimpleBoundaries(
                cbSenseTriggerType.SelectedValue,
                _onOnRise,
                mod.GetSenseBoundaryMin(),
                mod.GetSenseBoundaryMin()); // ensure both values much equal else the controller try to move the slider to max value if max boundary differs
        }

        #endregion

        #region private methods

        private void UpdateBoundaries(object tpe, object actn, int min, int max, bool minisdef, bool maxisdef)
        {
            // sanity check
            if (!Visible || _isUpdating)
            {
                return;
            }

            // update component while making sure the vents are not activated
            _isUpdating = true;

            string type = tpe != null ? tpe.ToString() : "none";
            // A set type with no action blanks the type, which then falls through to the "none"
            // branch below and disables the advanced boundary panel.
            if (type != "none" && actn == null)
            {
                type = "";
            }

            // setup the boundaries ranges
            if (type.StartsWith("tem"))
            {
                trSenseBoundaryMin.Minimum = SenseMinimalTemperatureBoundary;
                trSenseBoundaryMin.Maximum = 60;
                trSenseBoundaryMax.Minimum = SenseMinimalTemperatureBoundary;
                trSenseBoundaryMax.Maximum = 60;
                // Maximum and Minimum are set before Value because TrackBar rejects a Value
                // outside its current range; clamping keeps stored -1 defaults inside the range.
                // For example, min = -1 with humidity gives 5.
                trSenseBoundaryMin.Value = Math.Min(trSenseBoundaryMin.Maximum, Math.Max(trSenseBoundaryMin.Minimum, min));
                // The lower clamp uses the Min slider's Minimum; both sliders are given the same
                // Minimum just above, so the result is the same as clamping against the Max
                // slider.
                trSenseBoundaryMax.Value = Math.Min(trSenseBoundaryMax.Maximum, Math.Max(trSenseBoundaryMin.Minimum, max));
                lbUnit.Text = _T("{T, °C}");
            }
            else if (type.StartsWith("hum"))
            {
                trSenseBoundaryMin.Minimum = 5;
                trSenseBoundaryMin.Maximum = 95;
                trSenseBoundaryMax.Minimum = 5;
                trSenseBoundaryMax.Maximum = 95;
                trSenseBoundaryMin.Value = Math.Min(trSenseBoundaryMin.Maximum, Math.Max(trSenseBoundaryMin.Minimum, min));
                trSenseBoundaryMax.Value = Math.Min(trSenseBoundaryMax.Maximum, Math.Max(trSenseBoundaryMin.Minimum, max));
                lbUnit.Text = _T("{RH, %}");
            }
            else
            {
                // Only Minimum is reset here; Maximum keeps whatever the previous type set, either
                // 60, 95, or the designer value of 100.
                trSenseBoundaryMin.Minimum = 0;
                trSenseBoundaryMin.Value = trSenseBoundaryMin.Minimum;
                trSenseBoundaryMax.Minimum = 0;
                trSenseBoundaryMax.Value = trSenseBoundaryMax.Minimum;
            }
            pnSenseAdvancedBoudaries.Enabled = (type.StartsWith("tem") || type.StartsWith("hum")); // enable number oly on tem/hum, not on boundary type none

            bool ison = (actn != null && actn.ToString() == "on");
            btAdvancedLampLo.Image = ison ? _imLampOff : _imLampOn;
            btAdvancedLampHi.Image = ison ? _imLampOn : _imLampOff;

            tbSenseBoundaryMax.Text = trSenseBoundaryMax.Value.ToString();
            tbSenseBoundaryMin.Text = trSenseBoundaryMin.Value.ToString();
            _isUpdating = false;
        }

        public int SenseMinimalTemperatureBoundary { get; set; }

        private void UpdateSimpleBoundaries(object type, bool switchon, int min, int max)
        {
            if (type == null)
            {
                type = "none";
            }
            UpdateSimpleBoundaries(type.ToString(), switchon, min, max);
        }

        private void UpdateSimpleBoundaries(string type, bool switchon, int min, int max)
        {
            // sanity check
            if (_isUpdating)
            {
                return;
            }

            // update component while making sure the vents are not activated
            _isUpdating = true;

            // set the range
            if (type.StartsWith("tem") && trSenseSimpleBoundary.Maximum != 60)
            {
                // optimized for temperature
                lbBounderyValue.Text = _T("{T, °C}");
                pnSenseSimpleBaundaries.Enabled = true;
                trSenseSimpleBoundary.Minimum = SenseMinimalTemperatureBoundary;
                trSenseSimpleBoundary.Maximum = 60;
            }
            else if (type.StartsWith("hum") && trSenseSimpleBoundary.Maximum != 95)
            {
                // optimized for humidity
                lbBounderyValue.Text = _T("{RH, %}");
                pnSenseSimpleBaundaries.Enabled = true;
                trSenseSimpleBoundary.Minimum = 5;
                trSenseSimpleBoundary.Maximum = 95;
            }
            else if (type == "none")
            {
                // optimixed for none
                lbBounderyValue.Text = "";
                pnSenseSimpleBaundaries.Enabled = false;
                trSenseSimpleBoundary.Minimum = 0;
                trSenseSimpleBoundary.Value = trSenseSimpleBoundary.Minimum;
            }
            // This overrides the Enabled values set in each branch, so the panel ends up enabled
            // only for temperature or humidity, even when a branch above was skipped.
            pnSenseSimpleBaundaries.Enabled = (type.StartsWith("tem") || type.StartsWith("hum")); // enable number oly on tem/hum, not on boundary type none
            // In simple mode only min is used to place the slider; max is accepted but ignored.
            if (min < trSenseSimpleBoundary.Minimum)
            {
                trSenseSimpleBoundary.Value = trSenseSimpleBoundary.Minimum;
            }
            else if (min > trSenseSimpleBoundary.Maximum)
            {
                trSenseSimpleBoundary.Value = trSenseSimpleBoundary.Maximum;
            }
            else
            {
                trSenseSimpleBoundary.Value = min;
            }
            tbSenseSimpleBoundary.Text = trSenseSimpleBoundary.Value.ToString();

            // set the lamps state
            btLampLo.Image = switchon ? _imLampOff : _imLampOn;
            btLampHi.Image = switchon ? _imLampOn : _imLampOff;

            _isUpdating = false;
        }

        /// <summary>
        /// The boundaries are passed as -1, the same value Save writes for "not custom", so they
        /// clamp to each slider's Minimum.
        /// </summary>
        protected override void SetToDefaults()
        {
            base.SetToDefaults();

            cbSenseMeasuringInterval.SelectedValue = PWModule.SenseDefaultLogInterval.ToString();

            // prepare data for advanced boundary settings
            cbSenseBoundaryType.SelectedValue = PWModule.SenseDefaultBoundaryType;
            UpdateBoundaries(
                PWModule.SenseDefaultBoundaryType,
                PWModule.SenseDefaultBoundaryAction,
                -1,
                -1,
                true,
                true);

            // prepare data for simple boundary settings
            cbSenseTriggerType.SelectedValue = PWModule.SenseDefaultBoundaryType;
            _onOnRise = true;   // default to on rise of switch
            UpdateSimpleBoundaries(
                PWModule.SenseDefaultBoundaryType,
                (PWModule.SenseDefaultBoundaryAction == "on"),
                -1,
                -1); // ensure both values much equal else the controller try to move the slider to max value if max boundary differs

            imSenseMeasuringInterval.SetToDefault(true);
            imSenseBoundaryType.SetToDefault(true);
            imSenseTriggerType.SetToDefault(true);
            imSenseSimpleBoundary.SetToDefault(true);
        }

        protected override bool Save()
        {
            // handle the wakeup time
            if (!base.Save())
            {
                return false;
            }

            PWModule mod = _modules[0];

            // use simple or advanced bounderies
            mod.SenseUseAdvancedBoundary = ckAdvanced.Checked;

            // log interval
            if (cbSenseMeasuringInterval.SelectedValue.ToString() == "off")
            {
                mod.LoggingDisabled = true;
            }
            else
            {
                // An interval is saved only if the user changed it; otherwise -1 is stored, which
                // FillForm treats as default.
                mod.LogInterval = imSenseMeasuringInterval.IsCustom && int.TryParse(cbSenseMeasuringInterval.SelectedValue.ToString(), out int val) ? val : -1;
            }

            // advanced setting
            if (mod.SenseUseAdvancedBoundary)
            {
                // When the type marker still shows default, an empty type and -1 bounds are
                // stored, regardless of what the controls show.
                mod.SenseBoundaryType = imSenseBoundaryType.IsCustom ? cbSenseBoundaryType.SelectedValue.ToString() : "";
                mod.SenseBoundaryAction = _onOnRise ? "on" : "off";
                mod.SenseBoundaryMin = imSenseBoundaryType.IsCustom ? trSenseBoundaryMin.Value : -1;
                mod.SenseBoundaryMax = imSenseBoundaryType.IsCustom ? trSenseBoundaryMax.Value : -1;
            }
            else
            {
                mod.SenseBoundaryType = imSenseTriggerType.IsCustom ? cbSenseTriggerType.SelectedValue.ToString() : "";
                mod.SenseBoundaryAction = _onOnRise ? "on" : "off";
                // The simple threshold is stored as both min and max. A disabled panel, used for
                // type none, stores -1.
                mod.SenseBoundaryMin = mod.SenseBoundaryMax = pnSenseSimpleBaundaries.Enabled ? trSenseSimpleBoundary.Value : -1;
            }

            // store
            mod.Store();
            // Store runs before CorrectTrigger so the trigger is rebuilt from the saved values.
            mod.Refresh();

            // update triggers
            PWTrigger.CorrectTrigger(mod);

            return true;
        }
        #endregion

        #region private events

        /// <summary>
        /// Interval was acknowledged. Toggle off/on on basic/advanced parts
        /// </summary>
        private void cbSenseMeasuringInterval_SelectedIndexChanged(object sender, EventArgs e)
        {
            imSenseMeasuringInterval.SetToDefault(false);
            pnSenseAdvancedSettings.Enabled = pnSenseSimpleSettings.Enabled =
                cbSenseMeasuringInterval.SelectedValue != null && cbSenseMeasuringInterval.SelectedValue.ToString() != "off";
        }

        /// <summary>
        /// Advanced boudary based on type of value
        /// </summary>
        private void cbSenseBoundaryType_SelectedIndexChanged(object sender, EventArgs e)
        {
            imSenseBoundaryType.SetToDefault(false);
            var selected = cbSenseBoundaryType.SelectedValue != null ? cbSenseBoundaryType.SelectedValue.ToString() : "";
            pnSenseAdvancedBoudaries.Enabled = selected.StartsWith("tem") || selected.StartsWith("hum"); // enable number oly on tem/hum, not on boundary type none

            UpdateBoundaries(
                cbSenseBoundaryType.SelectedValue,
                _onOnRise ? "on" : "off",
                trSenseBoundaryMin.Value,
                trSenseBoundaryMax.Value,
                false,
                false);
        }

        /// <summary>
        /// Advanced boundary based on action taken
        /// </summary>
        private void cbSenseBoundaryAction_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateBoundaries(
                cbSenseBoundaryType.SelectedValue,
                _onOnRise ? "on" : "off",
                trSenseBoundaryMin.Value,
                trSenseBoundaryMax.Value,
                false,
                false);
        }

        /// <summary>
        /// The event is triggered when the user leaves tbSenseBoundaryMin.
        /// Copies the entered value to the slider.
        /// </summary>
        private void tbSenseBoundaryMin_Leave(object sender, EventArgs e)
        {
            // check for changes
            int value;
            if (tbSenseBoundaryMin.Text != trSenseBoundaryMin.Value.ToString() && int.TryParse(tbSenseBoundaryMin.Text, out value))
            {
                trSenseBoundaryMin.Value = Math.Min(trSenseBoundaryMin.Maximum, Math.Max(trSenseBoundaryMin.Minimum, value));
            }
        }

        /// <summary>
        /// Sense boundary min changed (by user or by comunication)
        /// </summary>
        private void trSenseBoundaryMin_ValueChanged(object sender, EventArgs e)
        {
            // Only user drags on a focused slider enforce min <= max; changes made by code return
            // here.
            if (!trSenseBoundaryMin.Focused)
            {
                return;
            }
            // Pushes the other bound so the lower limit never passes the upper. For example,
            // dragging min to 30 while max is 25 moves max to 30 too.
            if (trSenseBoundaryMin.Value > trSenseBoundaryMax.Value)
            {
                trSenseBoundaryMax.Value = trSenseBoundaryMin.Value;
                tbSenseBoundaryMax.Text = trSenseBoundaryMin.Value.ToString();
            }

            tbSenseBoundaryMin.Text = trSenseBoundaryMin.Value.ToString();
        }

        /// <summary>
        /// Sense boundary max changed (by user or by comunication)
        /// </summary>
        private void trSenseBoundaryMax_ValueChanged(object sender, EventArgs e)
        {
            if (!trSenseBoundaryMax.Focused)
            {
                return;
            }
            // Mirror of the min handler: pulling max below min drags min down with it.
            if (trSenseBoundaryMax.Value < trSenseBoundaryMin.Value)
            {
                trSenseBoundaryMin.Value = trSenseBoundaryMax.Value;
                tbSenseBoundaryMin.Text = trSenseBoundaryMax.Value.ToString();
            }

            tbSenseBoundaryMax.Text = trSenseBoundaryMax.Value.ToString();
        }

        /// <summary>
        /// The event is triggered when the user leaves tbSenseBoundaryMax.
        /// Copies the entered value to the slider.
        /// </summary>
        private void tbSenseBoundaryMax_Leave(object sender, EventArgs e)
        {
            // check for changes
            int value;
            if (tbSenseBoundaryMax.Text != trSenseBoundaryMax.Value.ToString() && int.TryParse(tbSenseBoundaryMax.Text, out value))
            {
                trSenseBoundaryMax.Value = Math.Min(trSenseBoundaryMax.Maximum, Math.Max(trSenseBoundaryMax.Minimum, value));
            }
        }

        /// <summary>
        /// Event is triggered when clicking on chaeck box for simple/advanced settings. If shuuld toggle panel
        /// on/off and update binding to simple/advanced settings.
        /// </summary>
        private void ckAdvanced_CheckedChanged(object sender, EventArgs e)
        {
            // check we have clicked (and not changed state via code)
            if (!ckAdvanced.Focused)
            {
                return;
            }

            // normal toggle stuff
            pnSenseAdvancedSettings.Visible = ckAdvanced.Checked;
            pnSenseSimpleSettings.Visible = !pnSenseAdvancedSettings.Visible;

            // copy simple to advanced settings if changing from simple -> advanced and vice versa
            if (ckAdvanced.Checked)
            {
                UpdateBoundaries(
                    cbSenseBoundaryType.SelectedValue,
                    _onOnRise ? "on" : "off",
                    trSenseBoundaryMin.Value,
                    trSenseBoundaryMax.Value,
                    !imSenseSimpleBoundary.IsCustom,
                    !imSenseSimpleBoundary.IsCustom);
                cbSenseBoundaryType.SelectedValue = cbSenseTriggerType.SelectedValue;
                // Entering advanced mode starts with a band of zero width at the simple threshold,
                // so lower and upper limits are equal.
                trSenseBoundaryMin.Value = trSenseBoundaryMax.Value = trSenseSimpleBoundary.Value;
                tbSenseBoundaryMax.Text = trSenseBoundaryMax.Value.ToString();
                tbSenseBoundaryMin.Text = trSenseBoundaryMin.Value.ToString();
                imSenseBoundaryType.SetToDefault(!imSenseTriggerType.IsCustom);
            }
            else
            {
                UpdateSimpleBoundaries(
                    cbSenseTriggerType.SelectedValue,
                    _onOnRise,
                    trSenseSimpleBoundary.Value,
                    trSenseSimpleBoundary.Value);

                cbSenseTriggerType.SelectedValue = cbSenseBoundaryType.SelectedValue;
                // Leaving advanced mode keeps only the lower limit as the single threshold.
                trSenseSimpleBoundary.Value = trSenseBoundaryMin.Value;
                imSenseTriggerType.SetToDefault(!imSenseBoundaryType.IsCustom);
            }
        }

        /// <summary>
        /// Lo lamp clicked. Toggle the switching action
        /// </summary>
        private void btLampLo_Click(object sender, EventArgs e)
        {
            _onOnRise = !_onOnRise;
            UpdateSimpleBoundaries(
                cbSenseTriggerType.SelectedValue,
                _onOnRise,
                trSenseSimpleBoundary.Value,
                trSenseSimpleBoundary.Value);
        }

        /// <summary>
        /// Hi lamp clicked. Toggle the switching action
        /// </summary>
        private void btLampHi_Click(object sender, EventArgs e)
        {
            _onOnRise = !_onOnRise;
            UpdateSimpleBoundaries(
                cbSenseTriggerType.SelectedValue,
                _onOnRise,
                trSenseSimpleBoundary.Value,
                trSenseSimpleBoundary.Value);
        }

        /// <summary>
        /// Type of value to monitor changed
        /// </summary>
        private void cbSenseTriggerType_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateSimpleBoundaries(
                cbSenseTriggerType.SelectedValue,
                _onOnRise,
                trSenseSimpleBoundary.Value,
                trSenseSimpleBoundary.Value);
            imSenseTriggerType.SetToDefault(false);
        }

        /// <summary>
        /// trSenseSimpleBoundary_ValueChanged - Slider, simple boundery action settings changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void trSenseSimpleBoundary_ValueChanged(object sender, EventArgs e)
        {
            tbSenseSimpleBoundary.Text = trSenseSimpleBoundary.Value.ToString();
            imSenseSimpleBoundary.SetToDefault(false);
        }

        /// <summary>
        /// Event is thriggered if tbSenseSimpleBoundary doesn't have input focus and the user exit the control.
        /// Validate that the value has been entered correctly..
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbSenseSimpleBoundary_Leave(object sender, EventArgs e)
        {
            // sanity check
            int value;
            if (tbSenseSimpleBoundary.Text == trSenseSimpleBoundary.Value.ToString() || !int.TryParse(tbSenseSimpleBoundary.Text, out value))
            {
                return;
            }

            // update values from user reflecting consle version
            trSenseSimpleBoundary.Value = Math.Min(trSenseSimpleBoundary.Maximum, Math.Max(trSenseSimpleBoundary.Minimum, value));
            UpdateSimpleBoundaries(
                cbSenseTriggerType.SelectedValue,
                _onOnRise,
                trSenseSimpleBoundary.Value,
                trSenseSimpleBoundary.Value);
            imSenseTriggerType.SetToDefault(false);
            imSenseSimpleBoundary.SetToDefault(false);
        }

        /// <summary>
        /// Advanced lo lamp clicked. Toggle the switching action
        /// </summary>
        private void btAdvancedLampLo_Click(object sender, EventArgs e)
        {
            _onOnRise = !_onOnRise;
            UpdateBoundaries(
                cbSenseBoundaryType.SelectedValue,
                _onOnRise ? "on" : "off",
                trSenseBoundaryMin.Value,
                trSenseBoundaryMax.Value,
                !imSenseSimpleBoundary.IsCustom,
                !imSenseSimpleBoundary.IsCustom);
        }

        /// <summary>
        /// Advanced hi lamp clicked. Toggle the switching action
        /// </summary>
        private void btAdvancedLampHi_Click(object sender, EventArgs e)
        {
            _onOnRise = !_onOnRise;
            UpdateBoundaries(
                cbSenseBoundaryType.SelectedValue,
                _onOnRise ? "on" : "off",
                trSenseBoundaryMin.Value,
                trSenseBoundaryMax.Value,
                !imSenseSimpleBoundary.IsCustom,
                !imSenseSimpleBoundary.IsCustom);
        }
        #endregion
   }
}
