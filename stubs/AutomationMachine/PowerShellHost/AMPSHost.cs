// Stand-in for AutomationMachine.PowerShellHost.AMPSHost (the maker's PowerShell host), the host
// of AM's runspaces.
namespace AutomationMachine.PowerShellHost
{
    using System.Management.Automation.Host;

    public class AMPSHost : PSHost
    {
    }
}
