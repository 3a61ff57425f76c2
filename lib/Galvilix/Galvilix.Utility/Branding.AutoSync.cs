using System.Drawing;
using System.Windows.Forms;
using DevComponents.DotNetBar;

namespace Galvilix.Utility
{
    /// <summary>
    /// The branding members of the AutoSync program: URLs ("URL.&lt;type&gt;"), e-mail ("Email.&lt;type&gt;"),
    /// switches ("Config.&lt;name&gt;" = True/False), icons ("Icon.&lt;type&gt;") and its controls.
    /// </summary>
    public partial class Branding
    {
        public enum URLType { TechSupportInfo, Feedback }
        public enum EmailType { ErrorReport }
        public enum IconType { Reduced, Main, LIGHT }
        public enum Config { ShowMenuIcons, VisibleAutoBackup, VisibleGartelixShare }

        /// <summary>Tray icon colours in IconAnimationState order: NotRunning, Idle, Pending, Error, Warning, Running.</summary>
        private static readonly Color[] mTrayColors = { Color.Gray, Color.Green, Color.Gold, Color.Red, Color.Orange, Color.RoyalBlue };

        public string GetName(URLType type)
        {
            return GetName("URL." + type);
        }

        public string GetName(EmailType type)
        {
            return GetName("Email." + type);
        }

        public bool GetValue(Config config, bool defaultValue)
        {
            bool value;
            return bool.TryParse(Value("Config." + config), out value) ? value : defaultValue;
        }

        /// <summary>
        /// The image the branding file names, or null. Without one, the tray strip is drawn: one
        /// 16x16 frame per tray state on a magenta ground, which the caller makes transparent.
        /// </summary>
        public Bitmap GetImage(ImageType type)
        {
            Bitmap img = (Bitmap)LoadImage("Image." + type);
            if (img != null || type != ImageType.SysTrayIcons)
            {
                return img;
            }
            img = new Bitmap(16 * mTrayColors.Length, 16);
            using (Graphics g = Graphics.FromImage(img))
            {
                g.Clear(Color.Magenta);
                for (int i = 0; i < mTrayColors.Length; i++)
                {
                    using (Brush b = new SolidBrush(mTrayColors[i]))
                    {
                        g.FillEllipse(b, i * 16 + 2, 2, 12, 12);
                    }
                    g.DrawEllipse(Pens.Black, i * 16 + 2, 2, 12, 12);
                }
            }
            return img;
        }

        /// <summary>The icon "Icon.&lt;type&gt;" names, else the product icon.</summary>
        public void SetWindowIcon(Form form, IconType type)
        {
            string file = Value("Icon." + type);
            if (file == null)
            {
                SetWindowIcon(form);
                return;
            }
            form.Icon = new Icon(ConfigManager.Instance.PathToConfig(file).Replace('\\', System.IO.Path.DirectorySeparatorChar));
        }

        public void SetImage(ButtonItem item, ImageType type)
        {
            Image img = GetImage(type);
            if (img != null)
            {
                item.Image = img;
            }
        }

        /// <summary>A button's image by its name: "Image.&lt;button name&gt;".</summary>
        public void SetImage(ButtonX button)
        {
            Image img = LoadImage("Image." + button.Name);
            if (img != null)
            {
                button.Image = img;
            }
        }

        public void SetAppLogo(PictureBox pic, ImageType type)
        {
            Image img = GetImage(type);
            if (img != null)
            {
                pic.Image = img;
            }
        }

        /// <summary>True when the colour is branded and applied.</summary>
        public bool SetBackColor(Control control, ColorType type)
        {
            Color c = GetColor(type);
            if (c == Color.Empty)
            {
                return false;
            }
            control.BackColor = c;
            return true;
        }

        public void SetTextColor(Control control, ColorType type)
        {
            Color c = GetColor(type);
            if (c != Color.Empty)
            {
                control.ForeColor = c;
            }
        }

        /// <summary>
        /// Colours the menu bars ("Color.MenuBar", "Color.MenuText") and, without icons, drops the
        /// images of all their items.
        /// </summary>
        public void SetMainMenuBar(DotNetBarManager manager, bool showIcons)
        {
            Color back = ParseColor("Color.MenuBar");
            Color text = ParseColor("Color.MenuText");
            foreach (Bar bar in manager.Bars)
            {
                if (back != Color.Empty)
                {
                    bar.ColorScheme.MenuBarBackground = bar.ColorScheme.MenuBarBackground2 = back;
                }
                if (text != Color.Empty)
                {
                    bar.ColorScheme.ItemText = text;
                }
                if (!showIcons)
                {
                    RemoveImages(bar.Items);
                }
                bar.Invalidate(true);
            }
        }

        private static void RemoveImages(SubItemsCollection items)
        {
            foreach (BaseItem item in items)
            {
                ButtonItem button = item as ButtonItem;
                if (button != null)
                {
                    button.Image = null;
                }
                RemoveImages(item.SubItems);
            }
        }

        /// <summary>Colours the group titles of an explorer bar ("Color.MenuBar", "Color.MenuText").</summary>
        public void SetExplorerBarMenu(ExplorerBar bar)
        {
            Color back = ParseColor("Color.MenuBar");
            Color text = ParseColor("Color.MenuText");
            foreach (BaseItem item in bar.Groups)
            {
                ExplorerBarGroupItem group = item as ExplorerBarGroupItem;
                if (group != null && back != Color.Empty)
                {
                    group.TitleStyle.BackColor = group.TitleStyle.BackColor2 = back;
                }
                if (group != null && text != Color.Empty)
                {
                    group.TitleStyle.TextColor = text;
                }
            }
            bar.Invalidate();
        }
    }
}
