// Stand-in for AutomationMachine.Data.Windows (the maker's AM library): group checks of the current
// user's logon token. On Mono, WindowsPrincipal.IsInRole checks the user's Unix groups.
namespace AutomationMachine.Data
{
    using System;
    using System.Security.Principal;

    public static class Windows
    {
        public static bool IsCurrentUserInRole(string group)
        {
            try
            {
                return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(group);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
