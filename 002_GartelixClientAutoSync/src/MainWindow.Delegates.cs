/*
 * Declares four delegate signatures: two parameterless, one taking a string, and one event-handler
 * shape with ActivityEventArgs.
 */
namespace Gartelix.Client.AutoSync
{
    using System.Windows.Forms;

    #region Delegates
    public delegate void DelegateUpdateStatus();
    public delegate void DelegateUpdateString(string s);
    public delegate void ActivityEventHandler(object sender, ActivityEventArgs args);
    public delegate void DelegateLaunchWizard();
    #endregion
}
