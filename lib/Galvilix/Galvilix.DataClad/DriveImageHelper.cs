using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Xml;

namespace Galvilix.DataClad
{
    /// <summary>
    /// Drive kind of a folder and the device pictures shown for it (plain placeholders).
    /// </summary>
    public class DriveImageHelper
    {
        private static DriveImageHelper mInstance;
        private Dictionary<string, Image> mImages = new Dictionary<string, Image>();

        public static DriveImageHelper Instance
        {
            get
            {
                if (mInstance == null)
                {
                    mInstance = new DriveImageHelper();
                }
                return mInstance;
            }
        }

        /// <summary>A UNC folder is a dedicated (network) drive, anything else a fixed disk.</summary>
        public MDriveType GetDriveType(string path)
        {
            return path != null && path.StartsWith(@"\\") ? MDriveType.DEDICATED_DRIVE : MDriveType.FIXED_DISK;
        }

        public Image GetDevice16x16Image(MDriveType type)
        {
            return Placeholder(type + "16", 16);
        }

        public Image GetImage(MDriveType type, bool connected)
        {
            return Placeholder(type.ToString() + connected, 48);
        }

        private Image Placeholder(string key, int size)
        {
            lock (mImages)
            {
                Image image;
                if (!mImages.TryGetValue(key, out image))
                {
                    image = new Bitmap(size, size);
                    mImages[key] = image;
                }
                return image;
            }
        }

        /// <summary>
        /// A drive's own picture from the image cache (Drive elements with Id and base64 On/Off
        /// attributes); off = false gives the "on" picture. Null when it is not cached.
        /// </summary>
        public Image GetEmbeddedImageFromCache(string cacheXmlPath, string driveId, bool off)
        {
            if (!File.Exists(cacheXmlPath))
            {
                return null;
            }
            XmlDocument doc = new XmlDocument();
            doc.Load(cacheXmlPath);
            foreach (XmlElement drive in doc.GetElementsByTagName("Drive"))
            {
                string data = drive.GetAttribute(off ? "Off" : "On");
                if (drive.GetAttribute("Id") == driveId && data.Length > 0)
                {
                    return Image.FromStream(new MemoryStream(Convert.FromBase64String(data)));
                }
            }
            return null;
        }
    }
}
