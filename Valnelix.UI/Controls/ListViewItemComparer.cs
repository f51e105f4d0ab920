/*
 * Sorts ListView rows by the text of one column, comparing it as a date-time, hexadecimal number,
 * decimal number or plain label depending on the column. SetSortColumn stores the column and the
 * direction in one signed field that Compare reads. Compare detects each column's value type from
 * the first pair of rows it sees and caches it in ColumnTypes. Values with no typed comparison
 * fall through to the inherited CompareLabels, and the result's sign is flipped for reversed
 * order.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Valnelix.Util;

namespace Valnelix.UI.Controls
{
    public class ListViewItemComparer : ObjectComparer
    {
        public ListViewItemComparer()
        {
            // initial sort = by column 0
            SetSortColumn(0);
        }

        /// <summary>
        /// Holds the column index plus one, negated when reversed, so the sign alone encodes the
        /// direction: column 0 ascending is 1 and descending is -1.
        /// </summary>
        int _sortcol;
        /// <summary>
        /// Captures the first run of digits and dots, so "12.5 W" yields "12.5".
        /// </summary>
        static Regex _numbersExpr = new Regex("([0-9.]+)", RegexOptions.Compiled);
        /// <summary>
        /// Cached value type per column index. Compare fills entries on first use and never clears
        /// them, so a caller can preset a type, including typeof(byte) for hexadecimal comparison,
        /// which detection never chooses.
        /// </summary>
        public Dictionary<int, Type> ColumnTypes = new Dictionary<int, Type>();

        /// <summary>
        /// While true, every pair compares equal.
        /// </summary>
        public bool Suspended { get; set; }

        public bool Reversed
        {
            get
            {
                return (_sortcol < 0);
            }
        }

        // set sort column, reversing order if it is the same
        public void SetSortColumn(int column)
        {
            // The shift by one lets column 0 carry a sign. After the constructor _sortcol is 1;
            // calling SetSortColumn(0) again gives -1, and SetSortColumn(2) then gives 3,
            // ascending.
            column++;
            if (Math.Abs(_sortcol) == Math.Abs(column))
                _sortcol = -_sortcol;
            else
                _sortcol = column;
        }

        public override int Compare(object x, object y)
        {
            if (Suspended)
                return 0;
            int column = Math.Abs(_sortcol) - 1;
            ListViewItem lsx = (ListViewItem)x;
            ListViewItem lsy = (ListViewItem)y;
            // Rows lacking the column compare equal, whatever the direction.
            if (column >= lsx.SubItems.Count || column >= lsy.SubItems.Count
                || column >= lsx.ListView.Columns.Count || column >= lsy.ListView.Columns.Count)
                return 0;
            string cx = lsx.SubItems[column].Text;
            string cy = lsy.SubItems[column].Text;
            int result = -2;
            Type t;
            // get data type from right alignment of column
            if (!ColumnTypes.TryGetValue(column, out t)) {
                // Detection looks only at the first value's shape. Length 10 with '-' at index 4,
                // length 16 with '-' at 4 and ':' at 13, or length 5 with ':' at 2 means
                // date-time; other right-aligned columns are numeric, and left or centered ones
                // are text.
                if (lsx.ListView.Columns[column].TextAlign == HorizontalAlignment.Right)
                    if ((cx.Length == 10 && cx[4] == '-') || (cx.Length == 16 && cx[4] == '-' && cx[13] == ':') || (cx.Length == 5 && cx[2] == ':'))
                        ColumnTypes[column] = t = typeof(DateTime);
                    else
                        ColumnTypes[column] = t = typeof(double);
                else
                    ColumnTypes[column] = t = typeof(string);
            }
            if (t == typeof(DateTime)) {
                // date, insert date to compare by time only
                if (cx.Length != cy.Length && cx.Length > 0 && cy.Length > 0) {
                    // A length-5 time-only value is prefixed with the first 11 characters of
                    // PWFormat.ISODateTimeString(DateTime.Now), so it compares as a time today
                    // against full date-times. The result stays -2, and the text comparison below
                    // decides.
                    string day = PWFormat.ISODateTimeString(DateTime.Now).Substring(0, 11);
                    if (cx.Length == 5)
                        cx = day + cx;
                    if (cy.Length == 5)
                        cy = day + cy;
                }
            }
            else if (t == typeof(byte)) {
                ulong uix, uiy;
                // hex number
                if (ulong.TryParse(cx, System.Globalization.NumberStyles.HexNumber, null, out uix) && ulong.TryParse(cy, System.Globalization.NumberStyles.HexNumber, null, out uiy))
                    result = (uix < uiy) ? -1 : (uix > uiy) ? 1 : 0;
            }
            else if (t == typeof(double)) {
                // extract numbers/decimals
                cx = cx.Replace(',', '.');
                cy = cy.Replace(',', '.');
                // A "k" anywhere multiplies the parsed number by 1000. For example, "1,5 kW"
                // becomes "1.5" and then 1500, so it sorts above "900 W".
                double mx = cx.Contains("k") ? 1000 : 1;
                double my = cy.Contains("k") ? 1000 : 1;
                Match m = _numbersExpr.Match(cx);
                if (m != null)
                    cx = m.Value;
                m = _numbersExpr.Match(cy);
                if (m != null)
                    cy = m.Value;
                double dx, dy;
                if (Double.TryParse(cx, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out dx)
                    && Double.TryParse(cy, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out dy)) {
                    dx *= mx;
                    dy *= my;
                    result = (dx < dy) ? -1 : (dx > dy) ? 1 : 0;
                }
                else {
                    // Fallback when decimal parsing fails; the multiplier is applied as an
                    // integer.
                    int ix, iy;
                    if (Int32.TryParse(cx, out ix) && Int32.TryParse(cy, out iy)) {
                        ix *= (int)mx;
                        iy *= (int)my;
                        result = (ix < iy) ? -1 : (ix > iy) ? 1 : 0;
                    }
                }
            }
            // call base class if no specialized sorting 
            if (result == -2)
                result = CompareLabels(cx, cy);
            // Negated for reversed order, including results from the label comparison.
            if (_sortcol >= 0)
                return result;
            else
                return -result;
        }
    }
}
