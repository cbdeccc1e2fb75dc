// Stand-in for Windows PowerShell's System.Management.Automation.Runspaces (Runspace,
// RunspaceFactory, InitialSessionState) and System.Management.Automation.Host.PSHost.
namespace System.Management.Automation.Runspaces
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Management.Automation.Host;
    using AutomationMachine.Client;

    public class Runspace
    {
        private readonly InitialSessionState _sessionState;

        internal Runspace(InitialSessionState sessionState)
        {
            _sessionState = sessionState;
        }

        /// <summary>
        /// The stand-ins of the imported modules: AMClient's, when it is imported.
        /// </summary>
        internal List<ModuleStandIn> Modules { get; } = new List<ModuleStandIn>();

        public void Open()
        {
            if (_sessionState.Modules.Contains("AMClient", StringComparer.OrdinalIgnoreCase))
            {
                Modules.Add(new AMClientModule());
            }
        }
    }

    public static class RunspaceFactory
    {
        public static Runspace CreateRunspace(PSHost host, InitialSessionState initialSessionState)
        {
            return new Runspace(initialSessionState);
        }
    }

    public class InitialSessionState
    {
        private InitialSessionState()
        {
        }

        public AuthorizationManager AuthorizationManager { get; set; }

        internal List<string> Modules { get; } = new List<string>();

        public static InitialSessionState CreateDefault()
        {
            return new InitialSessionState();
        }

        public void ImportPSModule(string[] name)
        {
            Modules.AddRange(name);
        }
    }
}

namespace System.Management.Automation.Host
{
    public abstract class PSHost
    {
    }
}
