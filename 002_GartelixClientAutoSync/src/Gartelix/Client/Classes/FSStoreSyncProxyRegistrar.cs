using System;
using Galvilix.DataClad.Providers;
using Microsoft.Samples.Runtime.Remoting.Channels.Pipe;

namespace Gartelix.Client.Classes
{
    /// <summary>
    /// Registers the remoting channel over which the client reaches the engine service and takes
    /// its callbacks; a channel that cannot be opened is a PipeIOException.
    /// </summary>
    public class FSStoreSyncProxyRegistrar : IDisposable
    {
        public FSStoreSyncProxyRegistrar()
        {
            try
            {
                EngineConnection.RegisterChannel();
            }
            catch (System.Net.Sockets.SocketException e)
            {
                throw new PipeIOException("Cannot open the engine channel: " + e.Message, e);
            }
        }

        // The channel serves the whole process (the engine's callbacks arrive on it).
        public void Dispose()
        {
        }
    }
}
