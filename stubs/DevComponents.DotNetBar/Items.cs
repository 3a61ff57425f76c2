// Stand-in for DevComponents.DotNetBar BaseItem, ButtonItem and their SubItems (commercial control
// library, not served by any registry). In a Bar or a popup a ButtonItem shows through a
// ToolStripMenuItem it keeps in step; in an ExplorerBar the bar draws it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DevComponents.DotNetBar
{
    public class SubItemsCollection : IEnumerable
    {
        private List<BaseItem> mItems = new List<BaseItem>();
        private BaseItem mParentItem;
        private Control mContainer;

        internal SubItemsCollection(BaseItem parentItem, Control container)
        {
            mParentItem = parentItem;
            mContainer = container;
        }

        public int Count { get { return mItems.Count; } }
        public BaseItem this[string name] { get { return mItems.Find(i => i.Name == name); } }
        public IEnumerator GetEnumerator() { return mItems.GetEnumerator(); }

        public void Add(BaseItem item)
        {
            item.mParent = mParentItem;
            item.mContainer = mContainer;
            mItems.Add(item);
            if (mParentItem != null)
            {
                mParentItem.Changed();
            }
            else if (mContainer is Bar)
            {
                ((Bar)mContainer).SyncStrip();
            }
            else if (mContainer != null)
            {
                mContainer.Invalidate();
            }
        }

        public void AddRange(BaseItem[] items)
        {
            foreach (BaseItem item in items)
            {
                Add(item);
            }
        }
    }

    [ToolboxItem(false)]
    public class BaseItem : Component
    {
        internal BaseItem mParent;
        internal Control mContainer;
        internal DotNetBarManager mOwner;
        private string mText = "";
        private bool mVisible = true;
        private bool mEnabled = true;
        private SubItemsCollection mSubItems;

        public BaseItem()
        {
            mSubItems = new SubItemsCollection(this, null);
        }

        public string Name { get; set; }
        public string GlobalName { get; set; }
        public Cursor Cursor { get; set; }
        public SubItemsCollection SubItems { get { return mSubItems; } }
        public string Text { get { return mText; } set { mText = value; Changed(); } }
        public bool Visible { get { return mVisible; } set { mVisible = value; Changed(); } }
        public bool Enabled { get { return mEnabled; } set { mEnabled = value; Changed(); } }

        public event EventHandler Click;
        public event MouseEventHandler MouseDown;

        internal virtual void Changed()
        {
            Control c = ContainerControl;
            if (c != null)
            {
                c.Invalidate();
            }
        }

        private BaseItem Root
        {
            get
            {
                BaseItem i = this;
                while (i.mParent != null)
                {
                    i = i.mParent;
                }
                return i;
            }
        }

        internal Control ContainerControl { get { return Root.mContainer; } }

        /// <summary>The manager of the bar holding this item, or that registered its popup.</summary>
        internal DotNetBarManager Manager
        {
            get
            {
                BaseItem root = Root;
                DockSite site = root.mContainer == null ? null : root.mContainer.Parent as DockSite;
                return root.mOwner ?? (site == null ? null : site.Owner);
            }
        }

        internal void RaiseMouseDown(MouseEventArgs e)
        {
            if (MouseDown != null)
            {
                MouseDown(this, e);
            }
        }

        internal void RaiseClick()
        {
            if (Click != null)
            {
                Click(this, EventArgs.Empty);
            }
            DotNetBarManager m = Manager;
            if (m != null)
            {
                m.RaiseItemClick(this);
            }
        }
    }

    public class ButtonItem : BaseItem
    {
        private Image mImage;
        private bool mChecked;
        private ToolStripMenuItem mMirror;

        public ButtonItem() { }
        public ButtonItem(string name) { Name = name; }

        public eButtonStyle ButtonStyle { get; set; }
        public eButtonColor ColorTable { get; set; }
        public Color ForeColor { get; set; }
        public Color HotForeColor { get; set; }
        public int ImagePaddingHorizontal { get; set; }
        public ePopupSide PopupSide { get; set; }
        public eDotNetBarStyle Style { get; set; }
        public Image Image { get { return mImage; } set { mImage = value; Changed(); } }
        public bool Checked { get { return mChecked; } set { mChecked = value; Changed(); } }

        /// <summary>The menu item that shows this item in a menu bar or popup.</summary>
        internal ToolStripMenuItem Mirror
        {
            get
            {
                if (mMirror == null)
                {
                    mMirror = new ToolStripMenuItem();
                    mMirror.Click += delegate { RaiseClick(); };
                    mMirror.MouseDown += delegate(object s, MouseEventArgs e) { RaiseMouseDown(e); };
                    mMirror.DropDownOpening += delegate
                    {
                        DotNetBarManager m = Manager;
                        if (m != null && SubItems.Count > 0)
                        {
                            m.RaisePopupShowing(this);
                        }
                    };
                    UpdateMirror();
                }
                return mMirror;
            }
        }

        internal override void Changed()
        {
            if (mMirror != null)
            {
                UpdateMirror();
            }
            base.Changed();
        }

        private void UpdateMirror()
        {
            mMirror.Name = Name;
            mMirror.Text = Text;
            mMirror.Image = mImage;
            mMirror.Checked = mChecked;
            mMirror.Enabled = Enabled;
            mMirror.Available = Visible;
            if (mMirror.DropDownItems.Count != SubItems.Count)
            {
                mMirror.DropDownItems.Clear();
                foreach (BaseItem i in SubItems)
                {
                    mMirror.DropDownItems.Add(((ButtonItem)i).Mirror);
                }
            }
        }

        /// <summary>Shows the sub-items as a popup menu at a screen point.</summary>
        public void PopupMenu(Point screenPoint)
        {
            ContextMenuStrip menu = new ContextMenuStrip();
            foreach (BaseItem i in SubItems)
            {
                menu.Items.Add(((ButtonItem)i).Mirror);
            }
            DotNetBarManager m = Manager;
            if (m != null)
            {
                m.RaisePopupShowing(this);
            }
            menu.Show(screenPoint);
        }
    }
}
