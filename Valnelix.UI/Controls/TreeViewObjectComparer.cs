/*
 * Orders tree nodes: roots by Name when DoNotSortRoot is set, and nodes whose tags are both
 * PWClassObject by ObjectComparer. All others are ordered by their Text.
 */
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using Valnelix.Dal;

namespace Valnelix.UI.Controls
{
	public class TreeViewObjectComparer : ObjectComparer, IComparer<TreeNode>
	{
        public bool DoNotSortRoot { set; get; }
        
        /// <summary>
        /// Casting throws InvalidCastException for anything but TreeNode.
        /// </summary>
        public override int Compare(object x, object y)
        {
            return Compare((TreeNode)x, (TreeNode)y);
        }

        #region IComparer<TreeNode> Members

        public int Compare(TreeNode x, TreeNode y)
        {
            // Applies only when both nodes are roots. A root compared with a child uses the rules
            // below.
            if (DoNotSortRoot && x.Level == 0 && y.Level == 0)
            {
                return x.Name.CompareTo(y.Name);
            }

            if (x.Tag is PWClassObject && y.Tag is PWClassObject)
            {
                return ObjectComparer.Compare(x.Tag as PWClassObject, y.Tag as PWClassObject, false);
            }
            return base.Compare(x.Text, y.Text);
        }

        #endregion
    }
}
