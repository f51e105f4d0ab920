/*
 * A user control that edits one personal-info field, loaded by name through PWPersonalInfo. The
 * constructor loads or creates the record, settles its type, and sets the width and title.
 * RefreshText then shows the child control that matches the type: a checkbox for "B", only the
 * label for "I", a combo box for "S" and a text box for anything else. Save reads the visible
 * control back into the record's value, rejects empty required values and malformed required email
 * addresses, and stores the record. Translated titles are cached in a static dictionary that the
 * first instance loads.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Valnelix.Util;
using Valnelix.Dal;
using Valnelix.Core;
using System.Text.RegularExpressions;


namespace ValdeTor.Controls
{
    public partial class PersonalInfoTextBox : Valnelix.UI.Controls.PWUserControl
    {

        /// <summary>
        /// Titles from the "PersInfo" translation list, loaded by the first constructor call and
        /// reused by every later instance.
        /// </summary>
        static Dictionary<string, string> _titles;
        PWPersonalInfo _pi;
        string _name;

        public Label Label
        {
            get { return label1; }
        }
        public CheckBox CheckBox
        {
            get { return ulCheck; }
        }
        public TextBox TextBox
        {
            get { return ulText; }
        }
        public Valnelix.UI.Controls.PWComboBox ListBox
        {
            get { return ulSelection; }
        }

        /// <summary>
        /// "I" and "B" fields get the full width passed in and all other types get half, so 400
        /// gives 200.
        /// </summary>
        public PersonalInfoTextBox(string name, int width)
        {
            _name = name;
            InitializeComponent();
            AutoSize = true;
            if (_titles == null)
            {
                _titles = PWTranslate.GetListByForm("PersInfo");
            }
            _pi = PWPersonalInfo.GetByName(name);
            // An Id of 0 means no record exists under this name. New names ending in "_text"
            // become type "I" and are not stored; other new names become "T" and are stored.
            if (_pi.Id == 0)
            {
                _pi.Type = name.EndsWith("_text") ? "I" : "T";
                _pi.Name = name;
                _pi.Required = false;
                if (_pi.Type != "I")
                {
                    _pi.Store();
                }
            }
            else if (name.EndsWith("_text"))
            {
                // An existing record whose name ends in "_text" is forced to type "I" and not
                // required, then stored again.
                _pi.Type = "I";
                _pi.Required = false;
                _pi.Store();
            }
            Width = (_pi.Type == "I" || _pi.Type == "B") ? width : width / 2;
            // A translated title loses its first three characters, and literal "\n" sequences
            // become line breaks; without a translation the raw name is used.
            _pi.Title = _titles.ContainsKey(name) ? _titles[name].Substring(3).Replace("\\n", "\n") : name;
            // For a new "I" record, which was never stored, this Id stays 0.
            Tag = _pi.Id;
            RefreshText();
        }
        public PWPersonalInfo Info
        {
            get { return _pi; }
        }
        public string Type
        {
            get { return _pi.Type; }
        }
        public new string Name
        {
            get { return _pi.Name; }
            set { base.Name = value; }
        }
        public string Title
        {
            get { return _pi.Title; }
        }
        public override string Text
        {
            get { return ulText.Text; }
            set { ulText.Text = value; }
        }
        public int XmlOrder
        {
            get { return _pi.XmlOrder; }
        }
        public bool Required
        {
            // "I" and "B" fields are never required, whatever the record says, so they can never
            // fail the empty check in Save.
            get { return _pi.Type != "I" &&_pi.Type != "B" && _pi.Required; }
            set { _pi.Required = value; }
        }

        /// <summary>
        /// Lays out the control by type, adds the visible input to the tab order, and sizes the
        /// height to the lower edge of the label or the input.
        /// </summary>
        void RefreshText()
        {
            label1.Text = Required ? Title + " " + Valnelix.UI.PWTranslator._T("{(mandatory)}") : Title;
            int height = 0;
            switch (_pi.Type)
            {
                case "B":
                    ulCheck.Visible = true;
                    ulCheck.Left = -1;
                    label1.Left = ulCheck.Width;
                    // An empty or unparsable stored value leaves the box unchecked.
                    ulCheck.Checked = bool.TryParse(_pi.Value, out bool result) ? result : false;
                    label1.MaximumSize = new System.Drawing.Size(Width - ulCheck.Width, 200);
                    // Moves the label down 4 pixels from its current position, so each call adds
                    // another 4.
                    label1.Top += 4;
                    height = Math.Max(0, ulCheck.Top + ulCheck.Height);
                    ulCheck.BringToFront();
                    GetTabOrder().AddToTabOrder(ulCheck);
                    break;
                case "I":
                    label1.Top += 4;
                    label1.MaximumSize = new System.Drawing.Size(Width, 200);
                    height = label1.Top + label1.Height;
                    break;
                case "S":
                    ulSelection.Visible = true;
                    // Country values are stored as "Key:Title". An empty value, or one without
                    // ':', is replaced by PWTranslate.LocalCountry before matching.
                    if (Name.EndsWith("Country"))
                    {
                        if(_pi.Value == "" || _pi.Value.IndexOf(':') < 0)
                        {
                            _pi.Value = PWTranslate.LocalCountry;
                        }
                        // The list is keyed by the country's display value, so the drop-down is
                        // sorted by that text; a repeated value would make Add throw.
                        SortedList<string, PWItem> list = new SortedList<string,PWItem>();
                        PWItem select = null;
                        foreach (KeyValuePair<string, string> kvp in PWTranslate.CountryList)
                        {
                            PWItem item = new PWItem(kvp.Key, kvp.Value);
                            // An item matches if the whole stored value equals its display value
                            // or the part before ':' equals its key; "XX:Sample" matches key "XX".
                            if(_pi.Value == kvp.Value || _pi.Value.Split(':')[0] == kvp.Key)
                            {
                                select = item;
                            }
                            list.Add(kvp.Value,item);
                        }
                        ulSelection.Data = new List<PWItem>(list.Values);
                        ulSelection.SelectedItem = select;
                        ulSelection.DropDownStyle = ComboBoxStyle.DropDownList;
                    }
                    height = Math.Max(0, ulSelection.Top + ulSelection.Height);
                    GetTabOrder().AddToTabOrder(ulSelection);
                    break;
                default:
                    ulText.Visible = true;
                    ulText.Text = _pi.Value;
                    height = Math.Max(0, ulText.Top + ulText.Height);
                    GetTabOrder().AddToTabOrder(ulText);
                    break;
            }
            Height = Math.Max(height, label1.Top + label1.Height);
            AutoSize = true;
        }

        /// <summary>
        /// Returns false without storing anything when validation fails. "I" fields return true at
        /// once and are never written.
        /// </summary>
        public bool Save()
        {
            string newValue;
            switch (_pi.Type)
            {
                case "B":
                    newValue = ulCheck.Checked.ToString();
                    break;
                case "S":
                    if(Name.EndsWith("Country"))
                    {
                        // A country field saves "Key:Title", or LocalCountry when nothing is
                        // selected; other selections save only the key, or "" when none is chosen.
                        newValue = ulSelection.SelectedItem == null ? PWTranslate.LocalCountry : ((PWItem)ulSelection.SelectedItem).Key + ":" + ((PWItem)ulSelection.SelectedItem).Title;
                    }
                    else
                    {
                        newValue = ulSelection.SelectedItem == null ? "" : ((PWItem)ulSelection.SelectedItem).Key.ToString();
                    }
                    break;
                case "I":
                    return true;
                default:
                    newValue = ulText.Text;
                    // The email pattern applies only to required fields and is case-insensitive.
                    // It needs a local part, '@', one or more dot-ended labels and a final 2–4
                    // letter part.
                    if (Name.Contains("EmailAddress") && Required && !Regex.IsMatch(newValue, @"^[A-Z0-9._%+-]+@(?:[A-Z0-9-]+\.)+[A-Z]{2,4}$", RegexOptions.IgnoreCase))
                    {
                        return false;
                    }
                    break;
            }
            // A value of only whitespace counts as empty for a required field.
            if (newValue.Trim().Length == 0 && Required)
            {
                return false;
            }
            _pi.Value = newValue;
            _pi.Store();
            return true;
        }

        private void ulCheck_CheckedChanged(object sender, EventArgs e)
        {
            // The parent is cast to PersonalInfoPanel, so a parent of any other type makes this
            // throw.
            if (Parent != null) ((PersonalInfoPanel)Parent).Check_CheckedChanged(this, e);
        }

        private void label1_Click(object sender, EventArgs e)
        {
            // A label click toggles a "B" checkbox or focuses the input of a "T" or "S" field; any
            // other type ignores it.
            switch (_pi.Type)
            {
                case "B":
                    ulCheck.Checked = !ulCheck.Checked;
                    break;
                case "T":
                    ulText.Focus();
                    break;
                case "S":
                    ulSelection.Focus();
                    break;
            }
        }
    }
}
