using System.IO;
using Galvilix.Utility;

namespace Gartelix.Client.Classes
{
    /// <summary>
    /// Until when syncing backs off after the user's input (DateTime ticks; 0 = none). The engine
    /// service reads it from the file "BackedOff" in the product data folder.
    /// </summary>
    public class BackedOff
    {
        public static readonly BackedOff Instance = new BackedOff();

        private long mBackOffTime;

        public long BackOffTime
        {
            get { return mBackOffTime; }
            set
            {
                mBackOffTime = value;
                File.WriteAllText(ConfigManager.Instance.AppDataPath("BackedOff"), value.ToString());
            }
        }
    }
}
