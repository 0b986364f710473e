// Stand-in for the Krypton toolkit's context menu (ComponentFactory.Krypton.Toolkit). The menu is
// shown as a Windows Forms ContextMenuStrip at the mouse position: an item group is its items
// between separators, an item is a menu item (with its image and sub-items), a heading is a
// disabled bold item.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ComponentFactory.Krypton.Toolkit
{
    public abstract class KryptonContextMenuItemBase : Component
    {
        internal abstract void AddTo(ToolStripItemCollection target);

        internal static void AddAll(List<KryptonContextMenuItemBase> items, ToolStripItemCollection target)
        {
            foreach (KryptonContextMenuItemBase item in items)
            {
                item.AddTo(target);
            }
        }
    }

    public class KryptonContextMenu : Component
    {
        private ContextMenuStrip strip;

        public List<KryptonContextMenuItemBase> Items { get; } = new List<KryptonContextMenuItemBase>();

        public object Tag { get; set; }

        /// <summary>
        /// Shows the menu at the mouse position. The caller is the control the menu belongs to.
        /// </summary>
        public bool Show(object caller)
        {
            strip?.Dispose();
            strip = new ContextMenuStrip();
            KryptonContextMenuItemBase.AddAll(Items, strip.Items);
            strip.Show(Cursor.Position);
            return true;
        }
    }

    public class KryptonContextMenuItems : KryptonContextMenuItemBase
    {
        public List<KryptonContextMenuItemBase> Items { get; } = new List<KryptonContextMenuItemBase>();

        internal override void AddTo(ToolStripItemCollection target)
        {
            if (target.Count > 0)
            {
                target.Add(new ToolStripSeparator());
            }
            AddAll(Items, target);
        }
    }

    public class KryptonContextMenuItem : KryptonContextMenuItemBase
    {
        public List<KryptonContextMenuItemBase> Items { get; } = new List<KryptonContextMenuItemBase>();

        public string Text { get; set; }

        public Image Image { get; set; }

        public bool Visible { get; set; } = true;

        public bool SplitSubMenu { get; set; }

        public event EventHandler Click;

        internal override void AddTo(ToolStripItemCollection target)
        {
            ToolStripMenuItem menuitem = new ToolStripMenuItem(Text, Image);
            menuitem.Available = Visible;
            menuitem.Click += (sender, e) => Click?.Invoke(this, e);
            AddAll(Items, menuitem.DropDownItems);
            target.Add(menuitem);
        }
    }

    public class KryptonContextMenuHeading : KryptonContextMenuItemBase
    {
        public string ExtraText { get; set; }

        internal override void AddTo(ToolStripItemCollection target)
        {
            ToolStripMenuItem heading = new ToolStripMenuItem(ExtraText) { Enabled = false };
            heading.Font = new Font(heading.Font, FontStyle.Bold);
            target.Add(heading);
        }
    }
}
