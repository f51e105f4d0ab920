using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Valnelix.Util;

namespace Valnelix.UI.Controls
{
    /// <summary>
    /// Combo box bound to a list of PWItem: the items show their Title and SelectedValue is their
    /// key (DataValue).
    /// </summary>
    public class PWComboBox : ComboBox
    {
        private IList<PWItem> _data;

        public PWComboBox()
        {
            DisplayMember = "Title";
            ValueMember = "DataValue";
        }

        /// <summary>
        /// The items; setting binds the combo box to the list (null empties it).
        /// </summary>
        [Browsable(false), DefaultValue(null)]
        public IList<PWItem> Data
        {
            get { return _data; }
            set
            {
                string display = DisplayMember, valueMember = ValueMember;
                _data = value;
                DataSource = null;
                if (value != null)
                    DataSource = value;
                DisplayMember = display;
                ValueMember = valueMember;
            }
        }

        /// <summary>
        /// The key of the selected item, also for items added one by one (Items.Add).
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new object SelectedValue
        {
            get { return _data == null && SelectedItem is PWItem ? ((PWItem)SelectedItem).DataValue : base.SelectedValue; }
            set { base.SelectedValue = value; }
        }

        /// <summary>
        /// Items from key/title pairs, e.g. PWTranslate.TranslateList.
        /// </summary>
        public void SetItems(IDictionary<string, string> items)
        {
            List<PWItem> list = new List<PWItem>(items.Count);
            foreach (KeyValuePair<string, string> kv in items)
                list.Add(new PWItem(kv.Key, kv.Value));
            Data = list;
        }

        /// <summary>
        /// Items whose key and title are the same text.
        /// </summary>
        public void SetItems(IEnumerable<string> items)
        {
            List<PWItem> list = new List<PWItem>();
            foreach (string s in items)
                list.Add(new PWItem(s, s));
            Data = list;
        }
    }
}
