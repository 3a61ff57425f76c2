using System;

namespace Gartelix.Common
{
    /// <summary>
    /// A NAS found on the network, handed to the remote server to check whether it is known.
    /// </summary>
    [Serializable]
    public class NASDetectionInformation
    {
        private string mIP;

        public string IP
        {
            get { return mIP; }
            set { mIP = value; }
        }
    }
}
