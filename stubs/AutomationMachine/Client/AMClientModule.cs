// Stand-in for the maker's AMClient PowerShell module: answers the two scripts the program runs,
// from the machine's cache (HKLM "Software\Automation Machine" LocalPath, EnvironmentId and
// CollectionId); the cache's groups stand in for the directory.
namespace AutomationMachine.Client
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Management.Automation;
    using System.Text.RegularExpressions;
    using AutomationMachine.Data;

    internal class AMClientModule : ModuleStandIn
    {
        public override bool TryInvoke(string script, IDictionary<string, object> parameters, out IEnumerable<object> output)
        {
            output = null;
            if (Regex.IsMatch(script, @"^\s*Get-AMCollection\s+-Current\s*$", RegexOptions.IgnoreCase))
            {
                // The collection whose id is the machine's CollectionId; nothing when not found.
                Guid collectionId;
                Guid.TryParse(Registry.GetValue("CollectionId"), out collectionId);
                output = ReadCache().Collections.Where(c => c.Id == collectionId).Take(1).ToList();
                return true;
            }

            if (script.IndexOf("get-amdirectoryentry", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                // The group script: is the current user a member of $groupName in the directory.
                object groupName;
                parameters.TryGetValue("groupName", out groupName);
                List<string> members;
                bool isMember = ReadCache().Groups.TryGetValue(groupName as string ?? string.Empty, out members)
                    && members.Contains(System.Environment.UserName, StringComparer.OrdinalIgnoreCase);
                output = new object[] { isMember };
                return true;
            }

            return false;
        }

        private static Data.Environment ReadCache()
        {
            string environmentId = Registry.GetAMEnvironment();
            if (string.IsNullOrEmpty(environmentId))
            {
                throw new InvalidOperationException("Automation Machine is not initialized: no EnvironmentId.");
            }

            return new DataReader(Path.Combine(Registry.GetLocalPath(), @"Cache\CurrentCache"), new Guid(environmentId)).Environment;
        }
    }
}
