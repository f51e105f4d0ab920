/*
 * Builds a context menu for a control by copying chosen items from a source menu, whose items are
 * named "mi" plus a ContextMenuItem member name. The copied items can then be enabled, shown, read
 * back, relabelled, checked or given a title, all by those names. Template builds a menu holding
 * every standard item in a fixed order. SetContextMenu copies the items whose flags are set,
 * attaches the new menu to the control, then calls EnableItems with the same flags. SetTitle puts
 * a bold label at index 0, and mn_Paint draws the shared image behind that label on menus built by
 * SetContextMenu.
 */
using System.Windows.Forms;
using System.Drawing;
using Valnelix.UI.Forms;

namespace Valnelix.UI
{
    public static class PWMenu
    {
        /// <summary>
        /// Each member is a separate bit, so several can be combined with | and tested with &amp;;
        /// 512 is not used.
        /// </summary>
        public enum ContextMenuItem
        {
            None = 0,
            New = 1,
            Edit = 2,
            Delete = 4,
            Properties = 8,
            Copy = 16,
            Paste = 32,
            Custom_1 = 64,
            Custom_2 = 128,
            Custom_3 = 256,
            Enable = 1024,
            Disable = 2048,
            Duplicate = 4096
        }

        /// <summary>
        /// Shared by every menu mn_Paint draws on; it is loaded by Init or by the first SetTitle
        /// that inserts a label.
        /// </summary>
        private static Image _backgroundimage;
        /// <summary>
        /// Built at most once and then reused by every caller of Template.
        /// </summary>
        private static ContextMenuStrip _template;

        /// <summary>
        /// Prepares the title band image and the template of the standard items for the
        /// application's menus.
        /// </summary>
        public static void Init(PWForm mainform)
        {
            // Loads the image only if it is not set yet, so calling Init again keeps the image
            // already held.
            if (_backgroundimage == null)
                _backgroundimage = Images.blue_background;
            // Reading the getter forces the template to be built now; the value assigned back is
            // the same cached object.
            _template = Template;
        }

        /// <summary>
        /// Template with every standard item (miNew, miEdit, ...), in menu order, for the lists
        /// that build their own context menu from it.
        /// </summary>
        public static ContextMenuStrip Template
        {
            get
            {
                // The template is built on the first read only; later reads return the same
                // instance, so changes made to it are seen by every later caller.
                if (_template == null)
                {
                    _template = new ContextMenuStrip();
                    // A "-" entry becomes a separator. Any other entry, for example "Custom_1",
                    // becomes an item named "miCustom_1" with text "{Custom 1}": only the text has
                    // the underscore replaced, because the lookups elsewhere use the name with the
                    // underscore.
                    foreach (string item in new string[] { "New", "Edit", "Duplicate", "Delete", "-", "Copy", "Paste", "-",
                        "Custom_1", "Custom_2", "Custom_3", "-", "Enable", "Disable", "-", "Properties" })
                    {
                        if (item == "-")
                            _template.Items.Add(new ToolStripSeparator());
                        else
                            _template.Items.Add(new ToolStripMenuItem("{" + item.Replace('_', ' ') + "}", null, null, "mi" + item));
                    }
                }
                return _template;
            }
        }

        #region Set menus      -------------------------------------------------------------------------
        /// <summary>
        /// Replace menu items with copy of exting items from cmpanel
        /// hdlr is triggered when any item is clicked
        /// items are added to context menu if corresponding item is not None in items
        /// </summary>
        /// <param name="cmpanel"></param>
        /// <param name="ctrl"></param>
        /// <param name="hdlr"></param>
        /// <param name="items"></param>
        public static void SetContextMenu(ContextMenuStrip cmpanel, Control ctrl, ToolStripItemClickedEventHandler hdlr, ContextMenuItem items)
        {
            // Passes no Opening handler, so nothing can cancel the menu before it opens.
            SetContextMenu(cmpanel, ctrl, null, hdlr, items);
        }

        /// <summary>
        /// Replace menu items with copy of exting items from cmpanel
        /// hdlr is triggered when any item is clicked
        /// items are added to context menu if corresponding item is not None in items
        /// </summary>
        /// <param name="cmpanel"></param>
        /// <param name="ctrl"></param>
        /// <param name="cancel"></param>
        /// <param name="hdlr"></param>
        /// <param name="items"></param>
        public static void SetContextMenu(ContextMenuStrip cmpanel, Control ctrl, System.ComponentModel.CancelEventHandler cancel,  ToolStripItemClickedEventHandler hdlr, ContextMenuItem items)
        {
            // Tracks whether the last copied item was a separator, so runs of separators collapse.
            // Skipped items do not reset it. For example, with flags New only and the template as
            // source, the result is New then one separator, and that separator is removed at the
            // end.
            bool lastsep = false;
            ContextMenuStrip menu = new ContextMenuStrip();
            if (hdlr != null) menu.ItemClicked += hdlr;            
            // Every menu built here gets the painter, but it draws only once SetTitle has added a
            // label.
            menu.Paint += new PaintEventHandler(mn_Paint);

            // Lets the caller cancel the menu before it opens.
            if (cancel != null)
                menu.Opening += cancel; 

            bool nsep;
            ToolStripItem itm;
            foreach (ToolStripItem eitem in cmpanel.Items)
            {
                // A separator in the source is copied unless the previously copied item was also a
                // separator.
                nsep = eitem is ToolStripSeparator;
                if (nsep)
                {
                    if (lastsep) continue;
                    itm = new ToolStripSeparator();
                }
                else
                {
                    // Only ToolStripMenuItems whose name matches a set flag are copied. Labels
                    // such as miTitle, and items with other names, are skipped.
                    if (eitem is ToolStripMenuItem &&
                        ((eitem.Name == "miNew" && (items & ContextMenuItem.New) != 0) ||
                        (eitem.Name == "miCustom_1" && (items & ContextMenuItem.Custom_1) != 0) ||
                        (eitem.Name == "miCustom_2" && (items & ContextMenuItem.Custom_2) != 0) ||
                        (eitem.Name == "miCustom_3" && (items & ContextMenuItem.Custom_3) != 0) ||
                        (eitem.Name == "miEdit" && (items & ContextMenuItem.Edit) != 0) ||
                        (eitem.Name == "miCopy" && (items & ContextMenuItem.Copy) != 0) ||
                        (eitem.Name == "miPaste" && (items & ContextMenuItem.Paste) != 0) ||
                        (eitem.Name == "miDelete" && (items & ContextMenuItem.Delete) != 0) ||
                        (eitem.Name == "miDuplicate" && (items & ContextMenuItem.Duplicate) != 0) ||
                            (eitem.Name == "miEnable" && (items & ContextMenuItem.Enable) != 0) ||
                            (eitem.Name == "miDisable" && (items & ContextMenuItem.Disable) != 0) ||
                            (eitem.Name == "miProperties" && (items & ContextMenuItem.Properties) != 0)))
                    {
                        // A new item is created, so the source menu is left unchanged. Only the
                        // shortcut and check state are carried over; clicks reach the caller
                        // through menu.ItemClicked, where the handler can tell the items apart by
                        // Name.
                        itm = new ToolStripMenuItem();
                        ((ToolStripMenuItem)itm).ShortcutKeys = ((ToolStripMenuItem)eitem).ShortcutKeys;
                        ((ToolStripMenuItem)itm).CheckState = ((ToolStripMenuItem)eitem).CheckState;
                    }
                    else continue;
                }
                // Updated only for items that were actually added; skipped items leave it as it
                // was.
                lastsep = nsep;

                itm.Name = eitem.Name;
                itm.Size = eitem.Size;
                // The text is translated each time a menu is built from the source.
                itm.Text = PWTranslator._T(eitem.Text);

                menu.Items.Add(itm);
            }
            // Drops a trailing separator, but only when the menu has more than one item; a leading
            // separator is kept.
            if (menu.Items.Count > 1 && menu.Items[menu.Items.Count - 1] is ToolStripSeparator) menu.Items.RemoveAt(menu.Items.Count - 1);

            // Replaces whatever menu the control had before.
            ctrl.ContextMenuStrip = menu;
            // Applies the same flags, so the copied items start enabled or visible. This also sets
            // whether the Enable/Disable group and the item just before it are shown.
            EnableItems(ctrl, items);
        }

        private static void mn_Paint(object sender, PaintEventArgs e)
        {
            // Title band height is top padding twice plus bottom padding plus the label height.
            // With padding 2 and 2 and a label 16 high, that is 2+2+16+2=22, and the image is
            // stretched over the full width and 22 pixels.
            ContextMenuStrip mn = sender as ContextMenuStrip;
            // Menus without a title label at index 0 keep their default painting; SetTitle puts
            // the label there.
            if (!(mn.Items[0] is ToolStripLabel)) return;
            ToolStripLabel label = (mn.Items[0] as ToolStripLabel);

            int y = mn.Padding.Top + mn.Padding.Bottom + label.Height + mn.Padding.Top;

            e.Graphics.DrawImage(_backgroundimage, new Rectangle(0, 0, mn.Size.Width, y));
        }

        #endregion

        #region Items on/off   -------------------------------------------------------------------------

        /// <summary>
        /// This method gets the menu items enabled for this control
        /// </summary>
        /// <param name="ctrl"></param>
        /// <returns></returns>
        public static ContextMenuItem GetEnabledItems(Control ctrl)
        {
            // Copy, Paste, Enable and Disable are read from Visible and the other items from
            // Enabled, matching the way EnableItems sets them. Missing items add no flag, and a
            // control with no menu gives None.
            ContextMenuItem menu = ContextMenuItem.None;
            ContextMenuStrip cmpanel = ctrl.ContextMenuStrip;

            if (cmpanel != null)
            {
                if (cmpanel.Items.ContainsKey("miNew") && cmpanel.Items["miNew"].Enabled)
                    menu |= ContextMenuItem.New;
                if (cmpanel.Items.ContainsKey("miCustom_1") && cmpanel.Items["miCustom_1"].Enabled)
                    menu |= ContextMenuItem.Custom_1;
                if (cmpanel.Items.ContainsKey("miCustom_2") && cmpanel.Items["miCustom_2"].Enabled)
                    menu |= ContextMenuItem.Custom_2;
                if (cmpanel.Items.ContainsKey("miCustom_3") && cmpanel.Items["miCustom_3"].Enabled)
                    menu |= ContextMenuItem.Custom_3;
                if (cmpanel.Items.ContainsKey("miEdit") && cmpanel.Items["miEdit"].Enabled)
                    menu |= ContextMenuItem.Edit;
                if (cmpanel.Items.ContainsKey("miCopy") && cmpanel.Items["miCopy"].Visible)
                    menu |= ContextMenuItem.Copy;
                if (cmpanel.Items.ContainsKey("miPaste") && cmpanel.Items["miPaste"].Visible)
                    menu |= ContextMenuItem.Paste;
                if (cmpanel.Items.ContainsKey("miDelete") && cmpanel.Items["miDelete"].Enabled)
                    menu |= ContextMenuItem.Delete;
                if (cmpanel.Items.ContainsKey("miDuplicate") && cmpanel.Items["miDuplicate"].Enabled)
                    menu |= ContextMenuItem.Duplicate;
                if (cmpanel.Items.ContainsKey("miEnable") && cmpanel.Items["miEnable"].Visible)
                    menu |= ContextMenuItem.Enable;
                if (cmpanel.Items.ContainsKey("miDisable") && cmpanel.Items["miDisable"].Visible)
                    menu |= ContextMenuItem.Disable;
                if (cmpanel.Items.ContainsKey("miProperties") && cmpanel.Items["miProperties"].Enabled)
                    menu |= ContextMenuItem.Properties;
            }
            return menu;
        }

        /// <summary>
        /// This method enables the items based on the items parameter
        /// </summary>
        /// <param name="ctrl"></param>
        /// <param name="items"></param>
        public static void EnableItems(Control ctrl, ContextMenuItem items)
        {
            // With no menu on the control nothing changes. Items absent from the menu are skipped,
            // so flags for them have no effect.
            ContextMenuStrip cmpanel = ctrl.ContextMenuStrip;

            if (cmpanel == null) return;
            if (cmpanel.Items.ContainsKey("miNew"))
                cmpanel.Items["miNew"].Enabled = (items & ContextMenuItem.New) != 0;
            if (cmpanel.Items.ContainsKey("miCustom_1"))
                cmpanel.Items["miCustom_1"].Enabled = (items & ContextMenuItem.Custom_1) != 0;
            if (cmpanel.Items.ContainsKey("miCustom_2"))
                cmpanel.Items["miCustom_2"].Enabled = (items & ContextMenuItem.Custom_2) != 0;
            if (cmpanel.Items.ContainsKey("miCustom_3"))
                cmpanel.Items["miCustom_3"].Enabled = (items & ContextMenuItem.Custom_3) != 0;
            if (cmpanel.Items.ContainsKey("miEdit"))
                cmpanel.Items["miEdit"].Enabled = (items & ContextMenuItem.Edit) != 0;
            // Copy and Paste are hidden rather than disabled when their flag is clear.
            if (cmpanel.Items.ContainsKey("miCopy"))
                cmpanel.Items["miCopy"].Visible = (items & ContextMenuItem.Copy) != 0;
            if (cmpanel.Items.ContainsKey("miPaste"))
                cmpanel.Items["miPaste"].Visible = (items & ContextMenuItem.Paste) != 0;
            if (cmpanel.Items.ContainsKey("miDelete"))
                cmpanel.Items["miDelete"].Enabled = (items & ContextMenuItem.Delete) != 0;
            if (cmpanel.Items.ContainsKey("miDuplicate"))
                cmpanel.Items["miDuplicate"].Enabled = (items & ContextMenuItem.Duplicate) != 0;
            // Enable and Disable are handled only when both items are present. They are shown or
            // hidden, not disabled.
            if (cmpanel.Items.ContainsKey("miEnable") && cmpanel.Items.ContainsKey("miDisable"))
            {
                cmpanel.Items["miEnable"].Visible = (items & ContextMenuItem.Enable) != 0;
                cmpanel.Items["miDisable"].Visible = (items & ContextMenuItem.Disable) != 0;
                // The item just before miEnable is the separator in the template's order. It is
                // shown only when at least one of Enable or Disable is visible, so an empty group
                // leaves no stray separator.
                cmpanel.Items[cmpanel.Items.IndexOfKey("miEnable") - 1].Visible = cmpanel.Items["miEnable"].Visible || cmpanel.Items["miDisable"].Visible;
            }
            if (cmpanel.Items.ContainsKey("miProperties"))
                cmpanel.Items["miProperties"].Enabled = (items & ContextMenuItem.Properties) != 0;
        }

        #endregion
        #region Custom items   -------------------------------------------------------------------------
        /// <summary>
        /// Allows us to specify a title and shortcut 
        /// </summary>
        /// <param name="mn"></param>
        /// <param name="itm"></param>
        /// <param name="title"></param>
        /// <param name="shortcut"></param>
        public static void SetCustomItem(ContextMenuStrip mn, ContextMenuItem itm, string title, Keys shortcut)
        {
            // itm must be a single member. Custom_2 gives "miCustom_2". A combined value's
            // ToString is a comma-separated list that matches no item, and so does None, so the
            // menu is left unchanged.
            string itemname = "mi" + itm.ToString();
            if (mn.Items.ContainsKey(itemname))
            {
                ToolStripMenuItem citem = (ToolStripMenuItem)mn.Items[itemname];
                // The title is used as given; unlike SetTitle, it does not go through the
                // translator.
                citem.Text = title;
                citem.ShortcutKeys = shortcut;
            }

        }

        public static void SetItemCheckState(ContextMenuStrip mn, ContextMenuItem itm, System.Windows.Forms.CheckState state)
        {
            // Same naming rule as SetCustomItem. A null menu or a missing item leaves everything
            // unchanged.
            string itemname = "mi" + itm.ToString();
            if (mn != null && mn.Items.ContainsKey(itemname))
            {
                ToolStripMenuItem citem = (ToolStripMenuItem)mn.Items[itemname];
                citem.CheckState = state;
            }
        }

        public static void SetItemCheckState(Control ctrl, ContextMenuItem itm, System.Windows.Forms.CheckState state)
        {
            // A control with no context menu passes null, which the overload above ignores.
            SetItemCheckState(ctrl.ContextMenuStrip, itm, state);
        }
        #endregion

        /// <summary>
        /// Add a title to the menu using the Control's font
        /// </summary>
        /// <param name="ctrl"></param>
        /// <param name="title"></param>
        public static void SetTitle(Control ctrl, string title)
        {
            ContextMenuStrip mn = ctrl.ContextMenuStrip;
            // Nothing happens until a menu has been attached, for example by SetContextMenu.
            if (mn == null) return;

            // The first call inserts the label; later calls only change its text, keeping the font
            // and colour set here.
            if (!mn.Items.ContainsKey("miTitle"))
            {
                // The image is loaded here because, once the label exists, mn_Paint draws it
                // behind the title.
                if (_backgroundimage == null)
                {
                    _backgroundimage = Images.blue_background;
                }
                ToolStripItem itm = new ToolStripLabel(PWTranslator._T(title), null, false, null, "miTitle");
                // The bold font is based on the control's font, and the white text is meant to sit
                // over the painted band.
                itm.Font = new Font(ctrl.Font, FontStyle.Bold);
                itm.ForeColor = Color.White;
                // It must be at index 0, because mn_Paint looks for the label only in the first
                // position.
                mn.Items.Insert(0, itm);
            }
            else
            {
                ToolStripItem itm = mn.Items["miTitle"];
                itm.Text = PWTranslator._T(title);
            }
        }
    }
}
