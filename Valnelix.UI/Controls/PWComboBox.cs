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
        /// The items; setting binds the combo box to the list (null empties it). The list read back
        /// is live: an item added to it shows in the combo box.
        /// </summary>
        [Browsable(false), DefaultValue(null)]
        public IList<PWItem> Data
        {
            get { return _data; }
            set
            {
                string display = DisplayMember, valueMember = ValueMember;
                _data = value == null ? null : new BindingList<PWItem>(value);
                DataSource = null;
                if (_data != null)
                    DataSource = _data;
                DisplayMember = display;
                ValueMember = valueMember;
            }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new PWItem SelectedItem
        {
            get { return base.SelectedItem as PWItem; }
            set { base.SelectedItem = value; }
        }

        /// <summary>
        /// The selected item's key (DataValue), null when none is selected. Setting selects the
        /// first item with that key (null too); a key that no item has clears the selection.
        /// </summary>
        [Browsable(false), DefaultValue(null)]
        public new object SelectedValue
        {
            get
            {
                PWItem item = SelectedItem as PWItem;
                return item == null ? null : item.DataValue;
            }
            set
            {
                int index = -1;
                for (int i = 0; i < Items.Count && index < 0; i++)
                    if (Items[i] is PWItem && Equals(((PWItem)Items[i]).DataValue, value))
                        index = i;
                SelectedIndex = index;
            }
        }

        private bool _binding;

        /// <summary>
        /// A new item list selects its first item without raising SelectedIndexChanged, so that a
        /// handler that reloads the list does not call itself again.
        /// </summary>
        protected override void OnDataSourceChanged(System.EventArgs e)
        {
            _binding = true;
            try
            {
                base.OnDataSourceChanged(e);
            }
            finally
            {
                _binding = false;
            }
        }

        protected override void OnSelectedIndexChanged(System.EventArgs e)
        {
            if (!_binding)
                base.OnSelectedIndexChanged(e);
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
