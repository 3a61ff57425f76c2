// Stand-in for DevComponents.DotNetBar DotNetBarManager, DockSite, Bar and ColorScheme (commercial
// control library, not served by any registry). A Bar is a MenuStrip of its ButtonItems drawn with
// its ColorScheme; a DockSite stacks its bars and takes their height; the manager finds the bars in
// its dock sites and raises ItemClick and PopupShowing for them (no bar here closes or auto-hides,
// so BarClosing and AutoHideDisplay are never raised).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace DevComponents.DotNetBar
{
    public class ColorScheme
    {
        public Color BarBackground, BarBackground2, BarCaptionBackground, BarCaptionBackground2,
            BarCaptionInactiveText, BarCaptionText, BarDockedBorder, BarFloatingBorder, BarPopupBackground,
            BarPopupBorder, BarStripeColor, CustomizeBackground, CustomizeBackground2, CustomizeText,
            DockSiteBackColor, DockSiteBackColor2, ExplorerBarBackground, ExplorerBarBackground2,
            ItemBackground, ItemBackground2, ItemCheckedBackground, ItemCheckedBackground2, ItemCheckedBorder,
            ItemCheckedText, ItemDisabledText, ItemExpandedBackground, ItemExpandedBackground2,
            ItemExpandedBorder, ItemExpandedShadow, ItemExpandedText, ItemHotBackground, ItemHotBackground2,
            ItemHotBorder, ItemHotText, ItemPressedBackground, ItemPressedBackground2, ItemPressedBorder,
            ItemPressedText, ItemSeparator, ItemSeparatorShade, ItemText, MenuBackground, MenuBackground2,
            MenuBarBackground, MenuBarBackground2, MenuBorder, MenuSide, MenuSide2, PanelBackground,
            PanelBackground2;
        public int ItemBackgroundGradientAngle = 90;

        internal static Color Or(Color c, Color fallback) { return c.IsEmpty ? fallback : c; }
    }

    /// <summary>The menu colours of a ColorScheme, with the system's where the scheme has none.</summary>
    internal class SchemeColorTable : ProfessionalColorTable
    {
        private ColorScheme mS;
        public SchemeColorTable(ColorScheme s) { mS = s; }
        public override Color MenuStripGradientBegin { get { return ColorScheme.Or(mS.MenuBarBackground, base.MenuStripGradientBegin); } }
        public override Color MenuStripGradientEnd { get { return ColorScheme.Or(mS.MenuBarBackground2, base.MenuStripGradientEnd); } }
        public override Color ToolStripDropDownBackground { get { return ColorScheme.Or(mS.MenuBackground2, base.ToolStripDropDownBackground); } }
        public override Color MenuBorder { get { return ColorScheme.Or(mS.MenuBorder, base.MenuBorder); } }
        public override Color MenuItemBorder { get { return ColorScheme.Or(mS.ItemHotBorder, base.MenuItemBorder); } }
        public override Color MenuItemSelected { get { return ColorScheme.Or(mS.ItemHotBackground, base.MenuItemSelected); } }
        public override Color MenuItemSelectedGradientBegin { get { return ColorScheme.Or(mS.ItemHotBackground, base.MenuItemSelectedGradientBegin); } }
        public override Color MenuItemSelectedGradientEnd { get { return ColorScheme.Or(mS.ItemHotBackground2, base.MenuItemSelectedGradientEnd); } }
        public override Color MenuItemPressedGradientBegin { get { return ColorScheme.Or(mS.ItemPressedBackground, base.MenuItemPressedGradientBegin); } }
        public override Color MenuItemPressedGradientEnd { get { return ColorScheme.Or(mS.ItemPressedBackground2, base.MenuItemPressedGradientEnd); } }
        public override Color ImageMarginGradientBegin { get { return ColorScheme.Or(mS.MenuSide, base.ImageMarginGradientBegin); } }
        public override Color ImageMarginGradientMiddle { get { return ColorScheme.Or(mS.MenuSide, base.ImageMarginGradientMiddle); } }
        public override Color ImageMarginGradientEnd { get { return ColorScheme.Or(mS.MenuSide2, base.ImageMarginGradientEnd); } }
        public override Color CheckBackground { get { return ColorScheme.Or(mS.ItemCheckedBackground, base.CheckBackground); } }
        public override Color SeparatorDark { get { return ColorScheme.Or(mS.ItemSeparator, base.SeparatorDark); } }
    }

    internal class SchemeRenderer : ToolStripProfessionalRenderer
    {
        private ColorScheme mS;
        public SchemeRenderer(ColorScheme s) : base(new SchemeColorTable(s)) { mS = s; }

        protected override void OnRenderItemText(ToolStripItemTextRenderEventArgs e)
        {
            Color c = !e.Item.Enabled ? mS.ItemDisabledText : e.Item.Selected ? mS.ItemHotText : mS.ItemText;
            e.TextColor = ColorScheme.Or(c, e.TextColor);
            base.OnRenderItemText(e);
        }
    }

    public class Bar : Control, ISupportInitialize
    {
        private MenuStrip mStrip = new MenuStrip();
        private SubItemsCollection mItems;
        private ColorScheme mColorScheme = new ColorScheme();

        public Bar()
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            mItems = new SubItemsCollection(null, this);
            mStrip.Dock = DockStyle.Fill;
            mStrip.Renderer = new SchemeRenderer(mColorScheme);
            Controls.Add(mStrip);
        }

        public SubItemsCollection Items { get { return mItems; } }
        public ColorScheme ColorScheme { get { return mColorScheme; } }
        public eBorderType DockedBorderStyle { get; set; }
        public eDockSide DockSide { get; set; }
        public bool MenuBar { get; set; }
        public bool Stretch { get; set; }
        public eDotNetBarStyle Style { get; set; }
        public bool TabNavigation { get; set; }
        public eDockSide AutoHideSide { get { return eDockSide.None; } }

        public void BeginInit() { }
        public void EndInit() { SyncStrip(); }

        // Visible reads false until the form shows; this is the bar's own flag.
        internal bool Shown = true;

        protected override void SetVisibleCore(bool value)
        {
            Shown = value;
            base.SetVisibleCore(value);
        }

        internal void SyncStrip()
        {
            mStrip.Items.Clear();
            foreach (BaseItem i in mItems)
            {
                mStrip.Items.Add(((ButtonItem)i).Mirror);
            }
            if (Parent != null)
            {
                Parent.PerformLayout();
            }
        }

        protected override void OnFontChanged(EventArgs e)
        {
            mStrip.Font = Font;
            base.OnFontChanged(e);
        }

        public override Size GetPreferredSize(Size proposedSize)
        {
            return mStrip.GetPreferredSize(proposedSize);
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            if (Parent != null)
            {
                Parent.PerformLayout();
            }
        }
    }

    public class DocumentDockContainer { }

    public class DockSite : Control
    {
        internal DotNetBarManager Owner;

        public DockSite()
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.ResizeRedraw, true);
            BackColorGradientAngle = 90;
        }

        public Color BackColor2 { get; set; }
        public int BackColorGradientAngle { get; set; }
        public DocumentDockContainer DocumentDockContainer { get; set; }

        /// <summary>Stacks the visible docked bars and sizes the site to them.</summary>
        protected override void OnLayout(LayoutEventArgs e)
        {
            bool vertical = Dock == DockStyle.Left || Dock == DockStyle.Right;
            int size = 0;
            foreach (Control c in Controls)
            {
                Bar bar = c as Bar;
                if (bar == null || !bar.Shown)
                {
                    continue;
                }
                Size pref = bar.GetPreferredSize(Size.Empty);
                bar.Dock = vertical ? DockStyle.Left : DockStyle.Top;
                if (vertical)
                {
                    bar.Width = pref.Width;
                }
                else
                {
                    bar.Height = pref.Height;
                }
                size += vertical ? pref.Width : pref.Height;
            }
            if (vertical)
            {
                Width = size;
            }
            else if (Dock == DockStyle.Top || Dock == DockStyle.Bottom)
            {
                Height = size;
            }
            base.OnLayout(e);
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            base.OnPaintBackground(e);
            if (BackColor2.A > 0 && Width > 0 && Height > 0)
            {
                using (LinearGradientBrush b = new LinearGradientBrush(ClientRectangle, BackColor, BackColor2, BackColorGradientAngle))
                {
                    e.Graphics.FillRectangle(b, ClientRectangle);
                }
            }
        }
    }

    public class AutoHideDisplayEventArgs : EventArgs
    {
        public Rectangle DisplayRectangle;
    }

    public class BarClosingEventArgs : CancelEventArgs { }

    public class DotNetBarManager : Component
    {
        public delegate void AutoHideDisplayEventHandler(object sender, AutoHideDisplayEventArgs e);
        public delegate void BarClosingEventHandler(object sender, BarClosingEventArgs e);

        private DockSite[] mSites = new DockSite[8];
        private List<eShortcut> mShortcuts = new List<eShortcut>();

        public DotNetBarManager(IContainer container)
        {
            container.Add(this);
        }

        public event AutoHideDisplayEventHandler AutoHideDisplay;
        public event BarClosingEventHandler BarClosing;
        public event EventHandler ContainerLoadControl;
        public event EventHandler ItemClick;
        public event EventHandler PopupShowing;

        /// <summary>Shortcuts passed on to the focused control (no item here takes a shortcut).</summary>
        public List<eShortcut> AutoDispatchShortcuts { get { return mShortcuts; } }
        /// <summary>
        /// DefinitionName is only stored in this stub and nothing reads it, unlike DotNetBar, where
        /// the manager loads its bars from the definition of that name.
        /// </summary>
        public string DefinitionName { get; set; }
        public string LicenseKey { get; set; }
        public eMenuDropShadow MenuDropShadow { get; set; }
        public Form ParentForm { get; set; }
        public eDotNetBarStyle Style { get; set; }
        public DockSite TopDockSite { get { return mSites[0]; } set { SetSite(0, value); } }
        public DockSite BottomDockSite { get { return mSites[1]; } set { SetSite(1, value); } }
        public DockSite LeftDockSite { get { return mSites[2]; } set { SetSite(2, value); } }
        public DockSite RightDockSite { get { return mSites[3]; } set { SetSite(3, value); } }
        public DockSite ToolbarTopDockSite { get { return mSites[4]; } set { SetSite(4, value); } }
        public DockSite ToolbarBottomDockSite { get { return mSites[5]; } set { SetSite(5, value); } }
        public DockSite ToolbarLeftDockSite { get { return mSites[6]; } set { SetSite(6, value); } }
        public DockSite ToolbarRightDockSite { get { return mSites[7]; } set { SetSite(7, value); } }

        private void SetSite(int index, DockSite site)
        {
            mSites[index] = site;
            if (site != null)
            {
                site.Owner = this;
                if (site.Dock == DockStyle.None)
                {
                    site.Dock = new DockStyle[] { DockStyle.Top, DockStyle.Bottom, DockStyle.Left, DockStyle.Right }[index % 4];
                }
            }
        }

        /// <summary>The bars docked in the manager's dock sites.</summary>
        public List<Bar> Bars
        {
            get
            {
                List<Bar> bars = new List<Bar>();
                foreach (DockSite site in mSites)
                {
                    if (site != null)
                    {
                        foreach (Control c in site.Controls)
                        {
                            if (c is Bar)
                            {
                                bars.Add((Bar)c);
                            }
                        }
                    }
                }
                return bars;
            }
        }

        /// <summary>The bars come from the designer; no definition file is named to load.</summary>
        public void ForceDefinitionLoad() { }

        public BaseItem GetItem(string name)
        {
            foreach (Bar bar in Bars)
            {
                BaseItem found = Find(bar.Items, name);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        private static BaseItem Find(SubItemsCollection items, string name)
        {
            foreach (BaseItem i in items)
            {
                BaseItem found = i.Name == name ? i : Find(i.SubItems, name);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>Makes the manager raise ItemClick and PopupShowing for a popup made in code.</summary>
        public void RegisterPopup(ButtonItem popup)
        {
            popup.mOwner = this;
        }

        internal void RaiseItemClick(BaseItem item)
        {
            if (ItemClick != null)
            {
                ItemClick(item, EventArgs.Empty);
            }
        }

        internal void RaisePopupShowing(BaseItem item)
        {
            if (PopupShowing != null)
            {
                PopupShowing(item, EventArgs.Empty);
            }
        }
    }
}
