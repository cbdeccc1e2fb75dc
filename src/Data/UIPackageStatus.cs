/*
 * Status values that Install and GetPackageStatus assign to a UIPackage.
 */
namespace AutomationMachine.AppStore.Data
{
    internal enum UIPackageStatus
    {
        None,
        Queued,
        Installing,
        Installed,
        Error,
        LogOffNeeded,
        RebootNeeded
    }
}
