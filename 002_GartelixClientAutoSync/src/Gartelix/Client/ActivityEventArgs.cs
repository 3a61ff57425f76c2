using System;

namespace Gartelix.Client
{
    /// <summary>The argument of ActivityEventHandler.</summary>
    public class ActivityEventArgs : EventArgs
    {
    }
}
