using System.Globalization;
using System.IO;
using System.Xml;

namespace XMLSettings
{
    /// <summary>
    /// A settings file of sections holding named values:
    /// &lt;settings&gt;&lt;section name="Instance"&gt;&lt;setting name="LeftDriveType" value="1"/&gt;...
    /// The file is read on every call and written on every save; a missing file reads as empty
    /// and is created by the first save, in a folder that exists.
    /// </summary>
    public class Settings
    {
        private readonly string mFile;

        /// <param name="baseDir">Folder a relative file name is taken from; "" for the file as given.</param>
        public Settings(string baseDir, string file)
        {
            mFile = string.IsNullOrEmpty(baseDir) ? file : Path.Combine(baseDir, file);
        }

        public string GetSettingStr(string section, string key, string def)
        {
            XmlElement setting = Child(Child(Load().DocumentElement, "section", section), "setting", key);
            return setting == null ? def : setting.GetAttribute("value");
        }

        public int GetSettingInt(string section, string key, int def)
        {
            int value;
            return int.TryParse(GetSettingStr(section, key, null), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : def;
        }

        public void SaveSettingStr(string section, string key, string value)
        {
            XmlDocument doc = Load();
            XmlElement sec = Child(doc.DocumentElement, "section", section);
            if (sec == null)
            {
                sec = (XmlElement)doc.DocumentElement.AppendChild(doc.CreateElement("section"));
                sec.SetAttribute("name", section);
            }
            XmlElement setting = Child(sec, "setting", key);
            if (setting == null)
            {
                setting = (XmlElement)sec.AppendChild(doc.CreateElement("setting"));
                setting.SetAttribute("name", key);
            }
            setting.SetAttribute("value", (value != null) ? value : string.Empty);
            if (!Directory.Exists(Path.GetDirectoryName(Path.GetFullPath(mFile))))
            {
                // a removed plan's folder is not made again by a window that closes after it
                Galvilix.Utility.DBG.WARNING("Settings not saved, the folder is gone: " + mFile);
                return;
            }
            doc.Save(mFile);
        }

        /// <summary>
        /// Every setting of a section in file order: [i,0] name, [i,1] value.
        /// </summary>
        public string[,] GetSettingAll(string section)
        {
            XmlElement sec = Child(Load().DocumentElement, "section", section);
            if (sec == null)
            {
                return new string[0, 2];
            }
            XmlNodeList nodes = sec.GetElementsByTagName("setting");
            string[,] all = new string[nodes.Count, 2];
            for (int i = 0; i < nodes.Count; i++)
            {
                all[i, 0] = ((XmlElement)nodes[i]).GetAttribute("name");
                all[i, 1] = ((XmlElement)nodes[i]).GetAttribute("value");
            }
            return all;
        }

        private XmlDocument Load()
        {
            XmlDocument doc = new XmlDocument();
            if (File.Exists(mFile))
            {
                doc.Load(mFile);
            }
            else
            {
                doc.AppendChild(doc.CreateElement("settings"));
            }
            return doc;
        }

        // The child element with the given tag and name attribute, or null.
        private static XmlElement Child(XmlElement parent, string tag, string name)
        {
            if (parent != null)
            {
                foreach (XmlNode node in parent.ChildNodes)
                {
                    XmlElement e = node as XmlElement;
                    if (e != null && e.Name == tag && e.GetAttribute("name") == name)
                    {
                        return e;
                    }
                }
            }
            return null;
        }
    }
}
