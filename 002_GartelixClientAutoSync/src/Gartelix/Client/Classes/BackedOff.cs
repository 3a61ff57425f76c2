namespace Gartelix.Client.Classes
{
    /// <summary>Until when syncing backs off after the user's input (DateTime ticks; 0 = none).</summary>
    public class BackedOff
    {
        public static readonly BackedOff Instance = new BackedOff();

        private long mBackOffTime;

        public long BackOffTime
        {
            get { return mBackOffTime; }
            set { mBackOffTime = value; }
        }
    }
}
