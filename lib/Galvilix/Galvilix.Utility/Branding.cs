using System;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using DevComponents.DotNetBar;

namespace Galvilix.Utility
{
    /// <summary>
    /// Names, font, icon, images and colours of the product, read from the plain branding file
    /// "branding.ini" (Key=Value lines) in the install folder. A key that the file does not hold
    /// leaves the control as the designer made it.
    /// </summary>
    public partial class Branding
    {
        public enum NameType { Application, ProductOnly, Instance, BMU, Company, Corporarion, Product, SHORT, SHORT_DESCRIPTION, RIGHTS, AutoSync, Client, AutoBackup, AutoBackupPro, GartelixShare }
        public enum ImageType { BannerGraphic, CobrandedSolFooterBackground, SysTrayIcons, ClientLogo, PERSONAL_DISPLAY_LOGO, SMALL_LOGO, TopBarUp, Logo, CornerUp, RightBarAutoBackup, RightBarGartelixShare, TransferIconLeft, TransferIconRight }
        public enum ColorType
        {
            HelpLabel, LabelBackground, LabelText, SplitBar, FolderListBackground, SelectTextBox, FreeTrialExpiredButtonText, ListBackground,
            ListText, PlanNameGradient1, PlanNameGradient2, PlanNameText, WarningColor, NormalColor, FileSummaryTextColor
        }

        public const string BrandingFile = "branding.ini";

        private static Branding mInstance;
        private Dictionary<string, string> mValues = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public static Branding Instance
        {
            get
            {
                if (mInstance == null)
                {
                    mInstance = new Branding(ConfigManager.Instance.PathToConfig(BrandingFile));
                }
                return mInstance;
            }
        }

        private Branding(string path)
        {
            foreach (string line in File.ReadAllLines(path))
            {
                int eq = line.IndexOf('=');
                if (eq > 0 && !line.TrimStart().StartsWith("#"))
                {
                    mValues[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
                }
            }
        }

        /// <summary>
        /// The per-user product data folder (it holds "instances"): the user's application data
        /// folder followed by the "SubDir" setting, as the launcher's ConfigurationInfo builds it.
        /// </summary>
        public static string GetProductDataPath()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + ConfigurationManager.AppSettings["SubDir"];
        }

        /// <summary>
        /// The value of a key of the branding file, or null.
        /// </summary>
        protected string Value(string key)
        {
            string v;
            return mValues.TryGetValue(key, out v) && v.Length > 0 ? v : null;
        }

        protected Image LoadImage(string key)
        {
            string file = Value(key);
            if (file == null)
            {
                return null;
            }
            using (Image img = Image.FromFile(ConfigManager.Instance.PathToConfig(file).Replace('\\', Path.DirectorySeparatorChar)))
            {
                return new Bitmap(img);
            }
        }

        protected Color ParseColor(string key)
        {
            string v = Value(key);
            return v == null ? Color.Empty : ColorTranslator.FromHtml(v);
        }

        public string GetName(NameType type)
        {
            return GetName("Name." + type);
        }

        /// <summary>
        /// A name by its key in the branding file ("Name.Company", ...).
        /// </summary>
        internal string GetName(string key)
        {
            string v = Value(key);
            return (v != null) ? v : string.Empty;
        }

        public Color GetColor(ColorType type)
        {
            return ParseColor("Color." + type);
        }

        public void SetFont(Control control)
        {
            string v = Value("Font");
            if (v != null)
            {
                string[] parts = v.Split(',');
                control.Font = new Font(parts[0].Trim(), parts.Length > 1 ? float.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture) : control.Font.Size);
            }
        }

        public void SetWindowName(Form form, NameType type)
        {
            form.Text = GetName(type);
        }

        public void SetWindowIcon(Form form)
        {
            string file = Value("Icon");
            if (file != null)
            {
                form.Icon = new Icon(ConfigManager.Instance.PathToConfig(file).Replace('\\', Path.DirectorySeparatorChar));
            }
        }

        /// <summary>
        /// Applies the branded window background; true when an image background is used.
        /// </summary>
        public bool SetWindowBackground(Form form)
        {
            Image img = LoadImage("Image.WindowBackground");
            if (img == null)
            {
                return false;
            }
            form.BackgroundImage = img;
            return true;
        }

        /// <summary>
        /// A panel gets the image as its background, a picture box as its image.
        /// </summary>
        public void SetImage(Control control, ImageType type)
        {
            Image img = LoadImage("Image." + type);
            if (img == null)
            {
                return;
            }
            PictureBox pic = control as PictureBox;
            if (pic != null)
            {
                pic.Image = img;
            }
            else
            {
                control.BackgroundImage = img;
            }
        }

        public void SetAppLogo(PictureBox pic)
        {
            Image img = LoadImage("Image.AppLogo");
            if (img != null)
            {
                pic.Image = img;
            }
        }

        public void SetPanelImage(PanelEx panel)
        {
            Image img = LoadImage("Image.Panel");
            if (img != null)
            {
                panel.Style.BackgroundImage = img;
            }
        }

        public void SetButton(Button button)
        {
            Color back = ParseColor("Color.ButtonBack");
            Color text = ParseColor("Color.ButtonText");
            if (back != Color.Empty)
            {
                button.BackColor = back;
            }
            if (text != Color.Empty)
            {
                button.ForeColor = text;
            }
        }

        public void SetRegularTextColor(Control control)
        {
            Color c = ParseColor("Color.RegularText");
            if (c != Color.Empty)
            {
                control.ForeColor = c;
            }
        }
    }
}
