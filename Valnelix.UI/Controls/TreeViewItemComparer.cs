using System;
using System.Collections;
using System.Windows.Forms;

namespace Valnelix.UI.Controls
{
    /// <summary>
    /// This class implements the IComparer interface. It is used to sort all the tags within the 
    /// tree view at every change, so the tree view will be always properly sorted.
    /// </summary>
    public class TreeViewItemComparer : IComparer
    {
       
        public TreeView TreeView { get; set; }

        /// <summary>
        /// The standard constructor.
        /// </summary>
        
        public TreeViewItemComparer() { }

        /// <summary>
        /// In this method the comparison between the two nodes is decided. 
        /// </summary>
        /// <param name="x"> The first one of the two nodes which needs the comparison done.</param>
        /// <param name="y"> The second one of the two nodes which needs the comparison done.</param>
        /// <returns> This method returns an "int" type value.
        /// <para> If the returned value is 0, it means that the two nodes keep their order </para>
        /// <para> relative to each other.</para> 
        /// ° If the returned value is negative, it means that the first node should be before  
        /// the second one.
        /// ° If the returned value is positive, it means that the first node should be placed after
        /// the second one. 
        /// </returns>
        
        public virtual int Compare(object x, object y)
        {
            // Both arguments must be TreeNode instances. Other types make the cast throw, and null
            // makes the Parent access throw.
            TreeNode nodeX = (TreeNode)x;
            TreeNode nodeY = (TreeNode)y;

            // If these are the top level nodes, do not compare the values
            if (nodeX.Parent == null || nodeY.Parent == null)
                return 0;

            // Compare the labels, but recognising also numbers (with decimal point or comma) at the end
            return CompareLabels(nodeX.Text, nodeY.Text);      
        }                     

        protected static int CompareLabels(string txt1, string txt2)
        {
            // -2 is a sentinel for no numeric result. The numeric branch only yields -1, 0 or 1,
            // so -2 can only remain when that branch did not decide.
            int result = -2;
            // Start of the last word. With no space, LastIndexOf gives -1, so p is 0 and the whole
            // label is checked as a number.
            int p1 = txt1.LastIndexOf(' ') + 1;
            int p2 = txt2.LastIndexOf(' ') + 1;
            // Do not look for numbers if the parts before the last space are different
            if (p1 == p2 && p1 < txt1.Length && p2 < txt2.Length && char.IsDigit(txt1[p1]) && char.IsDigit(txt2[p2]) && txt1.Substring(0, p1) == txt2.Substring(0, p2)) {
                // Numbers as strings, substitute a comma with a dot (cannot retrieve the decimal separator in this context)
                string s1 = txt1.Substring(p1).Replace(',', '.');
                string s2 = txt2.Substring(p2).Replace(',', '.');
                double d1, d2;
                if (double.TryParse(s1, out d1) && double.TryParse(s2, out d2)) {
                    // This gives numeric order. For "Sensor 9" against "Sensor 10", 9 < 10 gives
                    // -1, where a plain string comparison would put "Sensor 10" first.
                    result = d1 < d2 ? -1 : d1 > d2 ? 1 : 0;
                }
            }
            // If the comparison of 2 numbers gave no result, compare the full strings
            if (result == -2) {
                // Also reached when a trailing word starts with a digit but does not parse, such
                // as "10abc".
                result = String.Compare(txt1, txt2);
            }
            return result;
        }

    }

}
