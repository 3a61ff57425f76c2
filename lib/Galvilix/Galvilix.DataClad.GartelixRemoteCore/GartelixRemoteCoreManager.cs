using Galvilix.Utility;

namespace Galvilix.DataClad.GartelixRemoteCore
{
    /// <summary>
    /// The link to the drive vendor's remote core; it holds which product name the core uses.
    /// </summary>
    public class GartelixRemoteCoreManager
    {
        private static GartelixRemoteCoreManager mInstance;
        private Branding.NameType mNameType;

        public static GartelixRemoteCoreManager Instance
        {
            get
            {
                if (mInstance == null)
                {
                    mInstance = new GartelixRemoteCoreManager();
                }
                return mInstance;
            }
        }

        public Branding.NameType NameType
        {
            get { return mNameType; }
            set { mNameType = value; }
        }
    }
}
