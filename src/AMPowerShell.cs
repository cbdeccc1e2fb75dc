/*
 * Runs PowerShell through one process-wide runspace, created and opened once by the static
 * singleton with the AMClient module imported. The string overload wraps script text in a
 * PSCommand and forwards it to the PSCommand overload, which returns the pipeline output or throws
 * when anything reached the error stream.
 */
namespace AutomationMachine.AppStore
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Management.Automation;
    using System.Management.Automation.Runspaces;
    using System.Text;
    using AutomationMachine.PowerShellHost;

  
    class AMPowerShell
    {
        private Runspace _runspace;

        /// <summary>
        /// Eager static initialization opens the runspace on first use of the type, so a
        /// constructor failure surfaces as a TypeInitializationException.
        /// </summary>
        private static readonly AMPowerShell ClientInstance = new AMPowerShell();

        public static AMPowerShell Client=>ClientInstance;

        private AMPowerShell()
        {
            var iss = InitialSessionState.CreateDefault();
            iss.AuthorizationManager = new AuthorizationManager("AMPowerShellAppStoreClient");
            iss.ImportPSModule(new[] { "AMClient" });
            var host = new AMPSHost();
            this._runspace = RunspaceFactory.CreateRunspace(host, iss);
            this._runspace.Open();
        }


        public List<PSObject> InvokeCommand(PSCommand command)
        {
            // A new PowerShell instance per call is bound to the shared runspace, and disposed
            // after the call. An open runspace runs one pipeline at a time, so concurrent calls
            // can collide.
            using var powerShell = PowerShell.Create();
            powerShell.Runspace = this._runspace;

            powerShell.Commands = command;
            // Non-terminating errors do not throw here; they collect in Streams.Error, which is
            // checked next.
            List<PSObject> results = powerShell.Invoke().ToList();
            var errorStr = new StringBuilder();
            foreach (var error in powerShell.Streams.Error)
            {
                errorStr.AppendLine($"{error}");
            }

            // Output is discarded whenever any error was recorded; two errors yield a two-line
            // exception message.
            if (errorStr.Length > 0)
            {
                throw new System.Exception(errorStr.ToString());
            }

            return results;
        }

        public List<PSObject> InvokeCommand(string command)
        {
            var psc = new PSCommand();
            // The whole string is script text, so it may hold several statements or pipelines.
            psc.AddScript(command);
            return this.InvokeCommand(psc);
        }
    }
}
