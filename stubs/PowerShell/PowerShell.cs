// Stand-in for Windows PowerShell's System.Management.Automation, which does not run on Mono. There
// is no script language: each script goes to the stand-ins of the modules the runspace imported.
namespace System.Management.Automation
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Management.Automation.Runspaces;
    using System.Text.RegularExpressions;

    public class PowerShell : IDisposable
    {
        private PowerShell()
        {
        }

        /// <summary>
        /// Without a runspace no module is imported.
        /// </summary>
        public Runspace Runspace { get; set; }

        public PSCommand Commands { get; set; }

        public PSDataStreams Streams { get; } = new PSDataStreams();

        public static PowerShell Create()
        {
            return new PowerShell();
        }

        /// <summary>
        /// Runs each script with the first imported module that knows it. A script that no module
        /// knows, or that fails, adds an error record to Streams.Error.
        /// </summary>
        public Collection<PSObject> Invoke()
        {
            var results = new Collection<PSObject>();
            foreach (PSCommand.Script script in Commands.Scripts)
            {
                try
                {
                    IEnumerable<object> output = null;
                    if (Runspace?.Modules.FirstOrDefault(m => m.TryInvoke(script.Text, script.Parameters, out output)) == null)
                    {
                        // The first Verb-Noun word names the command, else the first word.
                        Match verbNoun = Regex.Match(script.Text, @"\b[A-Za-z]+-[A-Za-z]\w*");
                        string name = verbNoun.Success ? verbNoun.Value : script.Text.Trim().Split()[0];
                        throw new InvalidOperationException($"The term '{name}' is not recognized as the name of a cmdlet, function, script file, or operable program.");
                    }

                    foreach (object item in output)
                    {
                        results.Add(new PSObject(item));
                    }
                }
                catch (Exception exception)
                {
                    Streams.Error.Add(new ErrorRecord(exception));
                }
            }

            return results;
        }

        /// <summary>
        /// Holds nothing to release: the runspace is the caller's and stays open.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class PSCommand
    {
        internal List<Script> Scripts { get; } = new List<Script>();

        public PSCommand AddScript(string script)
        {
            Scripts.Add(new Script { Text = script });
            return this;
        }

        /// <summary>
        /// Adds the parameter to the last script added.
        /// </summary>
        public PSCommand AddParameter(string parameterName, object value)
        {
            Scripts.Last().Parameters[parameterName] = value;
            return this;
        }

        internal class Script
        {
            public string Text { get; set; }

            public Dictionary<string, object> Parameters { get; } = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        }
    }

    public class PSObject
    {
        public PSObject(object obj)
        {
            BaseObject = obj;
        }

        public object BaseObject { get; }
    }

    public class PSDataStreams
    {
        public Collection<ErrorRecord> Error { get; } = new Collection<ErrorRecord>();
    }

    public class ErrorRecord
    {
        internal ErrorRecord(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; }

        public override string ToString()
        {
            return Exception.Message;
        }
    }

    public class AuthorizationManager
    {
        public AuthorizationManager(string shellId)
        {
        }
    }

    /// <summary>
    /// A PowerShell module's stand-in, which the runspace imports by the module's name.
    /// </summary>
    internal abstract class ModuleStandIn
    {
        /// <summary>
        /// Runs the script; false when the module has no such command. Throws when it fails.
        /// </summary>
        public abstract bool TryInvoke(string script, IDictionary<string, object> parameters, out IEnumerable<object> output);
    }
}
