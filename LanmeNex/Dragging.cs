using System.Drawing;
using System.Windows.Forms;

namespace LanmeNex
{
    /// <summary>
    /// Drag and drop of tree nodes and list items between the wizard's tree and list: the dragged
    /// node or item travels as the drag data under its own type.
    /// </summary>
    public static class Dragging
    {
        public static DragDropEffects Start(TreeNode node)
        {
            return node.TreeView.DoDragDrop(node, DragDropEffects.Move);
        }

        public static DragDropEffects Start(ListViewItem item)
        {
            return item.ListView.DoDragDrop(item, DragDropEffects.Move);
        }

        public static TreeNode GetDraggedNode(DragEventArgs e)
        {
            return e.Data.GetData(typeof(TreeNode)) as TreeNode;
        }

        public static ListViewItem GetDraggedItem(DragEventArgs e)
        {
            return e.Data.GetData(typeof(ListViewItem)) as ListViewItem;
        }

        /// <summary>The node under the mouse (the event gives screen coordinates).</summary>
        public static TreeNode GetTargetNode(TreeView tree, DragEventArgs e)
        {
            return tree.GetNodeAt(tree.PointToClient(new Point(e.X, e.Y)));
        }
    }
}
