using System;
using System.ComponentModel;
using System.Windows.Forms;
using Valnelix.Dal;

namespace Valnelix.UI.Controls
{
    /// <summary>
    /// List view of named items that may stand for a class object: an item keeps its object, its
    /// Name is the object's id and its Tag the item type ("module", "tariff", ...). A click on a
    /// column header sorts by that column, a second click reverses the order.
    /// </summary>
    public class PWListView : ListView
    {
        /// <summary>
        /// Item that carries the object it stands for.
        /// </summary>
        protected class ObjectItem : ListViewItem
        {
            public PWClassObject Object;

            public ObjectItem(string text, string imageKey) : base(text, imageKey)
            {
            }
        }

        protected readonly ListViewItemComparer _comparer = new ListViewItemComparer();
        private int _sortColumn;

        public PWListView()
        {
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint, true);
            ListViewItemSorter = _comparer;
        }

        /// <summary>
        /// Type given to items added without one.
        /// </summary>
        [Category("Data"), DefaultValue(null), Description("Type of the items")]
        public string ItemType { get; set; }

        [Category("Behavior"), DefaultValue(0), Description("Column the items are sorted by")]
        public int SortColumn
        {
            get { return _sortColumn; }
            set
            {
                if (value == _sortColumn)
                    return;
                _sortColumn = value;
                _comparer.SetSortColumn(value);
            }
        }

        /// <summary>
        /// How a column's text is compared when sorting: typeof(double), typeof(DateTime),
        /// typeof(byte) for hexadecimal numbers, typeof(string).
        /// </summary>
        public void SetColumnType(int column, Type type)
        {
            _comparer.ColumnTypes[column] = type;
        }

        public void SupendSorting()
        {
            _comparer.Suspended = true;
        }

        public void ResumeSorting()
        {
            _comparer.Suspended = false;
            Sort();
        }

        public ListViewItem AddItem(PWClassObject obj, string type, string name, string imageKey)
        {
            ObjectItem lvi = new ObjectItem(name, imageKey);
            lvi.Object = obj;
            lvi.Name = obj != null ? obj.Id.ToString() : name;
            lvi.Tag = type ?? ItemType;
            Items.Add(lvi);
            return lvi;
        }

        public ListViewItem GetItem(int id)
        {
            string key = id.ToString();
            foreach (ListViewItem lvi in Items)
                if (lvi.Name == key)
                    return lvi;
            return null;
        }

        public ListViewItem GetItem(PWClassObject obj)
        {
            if (obj == null)
                return null;
            foreach (ListViewItem lvi in Items)
            {
                PWClassObject o = GetObject(lvi);
                if (o == obj || (o != null && o.GetType() == obj.GetType() && o.Id == obj.Id && o.Id > 0))
                    return lvi;
            }
            return null;
        }

        public PWClassObject GetObject(ListViewItem lvi)
        {
            ObjectItem item = lvi as ObjectItem;
            return item != null ? item.Object : lvi != null ? lvi.Tag as PWClassObject : null;
        }

        protected override void OnColumnClick(ColumnClickEventArgs e)
        {
            _sortColumn = e.Column;
            _comparer.SetSortColumn(e.Column);
            Sort();
            base.OnColumnClick(e);
        }
    }
}

namespace Valnelix.UI
{
    public static class ColumnHeaderCollectionExtensions
    {
        /// <summary>
        /// Adds a column with a key (the Util.Set...Column name), a title, a width and an
        /// alignment.
        /// </summary>
        public static ColumnHeader Add(this ListView.ColumnHeaderCollection columns, string key, string text, int width, HorizontalAlignment textAlign)
        {
            return columns.Add(key, text, width, textAlign, -1);
        }
    }
}
