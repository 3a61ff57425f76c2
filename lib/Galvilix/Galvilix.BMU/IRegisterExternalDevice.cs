using Galvilix.Utility;

namespace Galvilix.BMU
{
    /// <summary>A product key that comes with an OEM drive.</summary>
    public interface IRegisterExternalDevice
    {
        string GetProductKey();
    }

    /// <summary>
    /// The OEM drive's registration. No drive here carries a product key, so it gives none and
    /// registering through a drive never passes the licence check.
    /// </summary>
    public class WDRegisterExternalDevice : IRegisterExternalDevice
    {
        private string mOEM;

        public WDRegisterExternalDevice(Branding.NameType nameType, bool displayShieldPrompt, string oem)
        {
            mOEM = oem;
        }

        public string GetProductKey()
        {
            DBG.INFO("WDRegisterExternalDevice::GetProductKey() - no key on the " + mOEM + " drive");
            return string.Empty;
        }
    }
}
