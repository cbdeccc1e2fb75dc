/*
 * Installs packages for the current user by asking a WCF service to run each package's plugins,
 * and reports per-package status. The constructor loads the local cache through DataReader and
 * resolves the current collection and its event map; it refuses to run unless that map is the one
 * with StatefullVdiEventMapId. It then stores the plugin id lists for the user-triggered and logon
 * events. Install walks PackageIds, runs each user-triggered plugin through WcfServiceClient, and
 * reads the result back from per-plugin tracking values in HKLM through GetPackageStatus and
 * GetServiceError. A RunOnce entry relaunches the executable with the pending ids and is removed
 * unless a reboot stopped the run. PackageIds must be set before Install is called.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Reflection;
using System.Security.Principal;
using System.ServiceModel;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using AutomationMachine.AppStore.AppStoreServiceReference;
using AutomationMachine.AppStore.Properties;
using AutomationMachine.Data;
using Microsoft.Win32;
using Environment = System.Environment;
using Registry = Microsoft.Win32.Registry;
using Task = System.Threading.Tasks.Task;

namespace AutomationMachine.AppStore.Data
{
    internal class AppStoreDataManager
    {
        private const string RegistryKeyWindowsCurrentVersion = @"Software\Microsoft\Windows\CurrentVersion";
        private const string RegistryKeyRunOnceSubkey = "RunOnce";
        /// <summary>
        /// Same path as the first two constants joined. AddApplicationToStartupRegistry opens it in
        /// two steps so it can create RunOnce; RemoveApplicationFromStartupRegistry opens it in one
        /// step and does nothing if it is absent.
        /// </summary>
        private const string RegistryKeyRunOnce = "Software\\Microsoft\\Windows\\CurrentVersion\\RunOnce";
        private const string RegistryKeyNameAppStore = "Automation Machine App Store";
        /// <summary>
        /// Holds one subkey per package, named with Guid.ToString(), and under it one subkey per
        /// plugin with Status and ServiceError values. GetPackageStatus and GetServiceError read it
        /// under LocalMachine, while ResetPackageRegistry deletes under CurrentUser.
        /// </summary>
        private const string RegistryKeyTracking = "Software\\Automation Machine\\Tracking";
        private const string RegistryValueServiceError = "ServiceError";

        private readonly DataReader _dataReader;
        private readonly Collection _collection;
        private readonly EventMap _eventMap;
        /// <summary>
        /// User-triggered plugin ids followed by logon plugin ids; GetServiceError reads only the
        /// plugin subkeys listed here.
        /// </summary>
        private List<Guid> _eventMapPlugins;
        /// <summary>
        /// Install runs these plugins in this order, and GetPackageStatus counts them to decide
        /// when a package is done.
        /// </summary>
        private List<Guid> _userTriggeredEventPlugins;
        private List<Guid> _logonEventPlugins;

        /// <summary>
        /// Install returns false when this is null or empty. Packages are processed in list order,
        /// and the same ids are written into the RunOnce command line.
        /// </summary>
        internal List<Guid> PackageIds { get; set; }

        /// <summary>
        /// Install calls this with a package id after each change to that UIPackage's Status or
        /// ErrorMessage, so a handler should read those properties.
        /// </summary>
        internal delegate void UpdateStatus(Guid packageId);

        /// <summary>
        /// Each of these fixed ids is parsed again on every access. Guid equality compares values,
        /// so every fresh instance matches the cached ids.
        /// </summary>
        private Guid StatefullVdiEventMapId
        {
            get { return new Guid("117c19d5-b6ab-4289-9f72-6450a89ca6f1"); }
        }

        private Guid UserTriggeredEventId
        {
            get { return new Guid("4a11c95a-b762-416e-b9d1-ea0bf2b8d623"); }
        }

        private Guid LogonEventId
        {
            get { return new Guid("b890c586-3807-43be-8baf-e014f61134cf"); }
        }

        private Guid SecurityPluginId
        {
            get { return new Guid("896667bf-44d2-4d4d-aeb3-4ece60dfe264"); }
        }

        /// <summary>
        /// Throws when the environment id in the registry is empty, when no current collection is
        /// found, or when the collection's event map is missing or is not the stateful one.
        /// _collection must be set before GetCurrentEventMap, which reads it, and _eventMap must be
        /// set before the plugin lists are built from it.
        /// </summary>
        internal AppStoreDataManager()
        {
            string environmentIdString = AutomationMachine.Data.Registry.GetAMEnvironment();
            if (string.IsNullOrEmpty(environmentIdString))
            {
                throw new Exception(Resources.AppStore_AutomationMachineIsNotInitialized);
            }

            // new Guid throws a FormatException if the stored environment string is not in Guid
            // format.
            _dataReader = new DataReader(Path.Combine(AutomationMachine.Data.Registry.GetLocalPath(), @"Cache\CurrentCache"), new Guid(environmentIdString));

            _collection = GetCurrentCollection();
            if (_collection == null)
            {
                throw new Exception(Resources.AppStore_CouldNotGetCollection);
            }

            _eventMap = GetCurrentEventMap();
            EventMap statefulVdiEventMap = _dataReader.Environment.EventMap.FirstOrDefault(em => em.Id == StatefullVdiEventMapId);
            // This compares object identity, not ids. It passes only when both lookups return the
            // same EventMap instance. The error message names the map that was found, or "null".
            if (_eventMap == null || !ReferenceEquals(_eventMap, statefulVdiEventMap))
            {
                throw new Exception(string.Format(Resources.MainForm_AppStoreIsNotSupported, _eventMap != null ? _eventMap.Name : "null"));
            }

            // These variables are set at process scope only, so this process and any child it
            // starts see them, such as the PowerShell process Install launches. The user's
            // environment is not changed.
            System.Environment.SetEnvironmentVariable("am_context", "User", EnvironmentVariableTarget.Process);
            System.Environment.SetEnvironmentVariable("am_col_name", _collection.Name, EnvironmentVariableTarget.Process);
            System.Environment.SetEnvironmentVariable("am_col_id", _collection.Id.ToString(), EnvironmentVariableTarget.Process);
            System.Environment.SetEnvironmentVariable("am_col_type", _eventMap.Name, EnvironmentVariableTarget.Process);

            _eventMapPlugins = GetEventMapPluginsForStatus();
            _userTriggeredEventPlugins = GetEventMapPlugins(UserTriggeredEventId);
            _logonEventPlugins = GetEventMapPlugins(LogonEventId);
        }

        /// <summary>
        /// Keeps only the layers whose security group the current user's token belongs to. When
        /// AutoAddPrefix is set, the group is wrapped with the collection's prefix and suffix: for
        /// example "P_" + "Apps" + "_S" gives "P_Apps_S". Otherwise the group name is checked as it
        /// is. The prefix and suffix are read once, before the filter runs.
        /// </summary>
        public List<UserTargetedLayer> GetUserTargetedLayers()
        {
            string prefix = GetPrefix();
            string suffix = GetSuffix();
            return _dataReader.Environment.UserTargetedLayers.Where(utl => utl.AutoAddPrefix ? AutomationMachine.Data.Windows.IsCurrentUserInRole(prefix + utl.SecurityGroup + suffix) : AutomationMachine.Data.Windows.IsCurrentUserInRole(utl.SecurityGroup)).ToList();
        }

        /// <summary>
        /// Returns true only if some UIPackage in the list ends as LogOffNeeded. Ids with no
        /// matching UIPackage are skipped, but cancellation is still checked after them.
        /// </summary>
        internal async Task<bool> Install(List<UIPackage> packages, UpdateStatus updateStatus, CancellationTokenSource cancellationTokenSource)
        {
            if (PackageIds == null || PackageIds.Count == 0)
            {
                return false;
            }

            // The RunOnce entry is written before any work starts, so a reboot partway through
            // relaunches the app with the same ids. It stays in place only when a reboot is
            // needed.
            AddApplicationToStartupRegistry();
            bool isRebootNeeded = false;

            SecurityIdentifier currentUserSid = GetCurrentUserSecurityIdentifier();
            foreach (Guid packageId in PackageIds)
            {
                UIPackage package = packages.FirstOrDefault(p => p.Id == packageId);
                if (package != null)
                {
                    // Sets this package's name and category before its plugins run, so the
                    // PowerShell child started for logon events inherits them.
                    SetEnvironmentVariables(packageId);

                    // Only Installed is skipped. Packages in LogOffNeeded, Error or other states
                    // are run again.
                    if (GetPackageStatus(packageId) == UIPackageStatus.Installed)
                    {
                        continue;
                    }

                    // One client per package; it is opened lazily inside the plugin loop if the
                    // async reset call has not opened it, and closed once the plugins are done.
                    WcfServiceClient serviceClient = new WcfServiceClient();

                    package.Status = UIPackageStatus.Installing;
                    package.ErrorMessage = "";
                    updateStatus(packageId);

                    // Tracking is cleared before any plugin runs. The service's reset is awaited
                    // first, then the local method deletes the package's subtree under HKCU.
                    await serviceClient.ResetPackageRegistryAsync(packageId);
                    ResetPackageRegistry(packageId);

                    bool executeLogonEvents = false;

                    // Runs each user-triggered plugin once. The loop stops at the first Error or
                    // when the reboot flag appears.
                    foreach (Guid pluginId in _userTriggeredEventPlugins)
                    {
                        // When the security plugin is in the list, logon events are queued to run
                        // after the loop. This happens if the package has no primary group,
                        // including when the security plugin is disabled for it, or if the token
                        // already holds that group.
                        if (pluginId == SecurityPluginId)
                        {
                            string primaryGroup = GetPackagePrimaryGroupName(packageId);
                            if (string.IsNullOrEmpty(primaryGroup) || (!string.IsNullOrEmpty(primaryGroup) && AutomationMachine.Data.Windows.IsCurrentUserInRole(primaryGroup)))
                            {
                                executeLogonEvents = true;
                            }
                        }

                        if (serviceClient.State != CommunicationState.Opened)
                        {
                            serviceClient.Open();
                        }

                        // On an Error result, the message comes from the ServiceError values.
                        // Otherwise the status is read again from tracking, so a completed plugin
                        // can still show Installing. For example, with three plugins, after the
                        // first one completes GetPackageStatus counts one of three done.
                        PluginInvocationResult result = await serviceClient.InvokePackagePluginAsync(currentUserSid.Value, packageId, pluginId);
                        if (result.Status != PluginStatus.Error)
                        {
                            package.Status = GetPackageStatus(packageId);
                            updateStatus(packageId);
                        }
                        else
                        {
                            package.Status = UIPackageStatus.Error;
                            package.ErrorMessage = GetServiceError(packageId);
                            updateStatus(packageId);
                        }

                        // Also stops when tracking reports Error even though the service result
                        // was not Error.
                        if (package.Status == UIPackageStatus.Error)
                        {
                            break;
                        }

                        // Checked after every plugin. When the flag is set, the remaining plugins
                        // and all later packages are skipped, and the RunOnce entry is kept.
                        isRebootNeeded = IsRebootNeeded();
                        if (isRebootNeeded)
                        {
                            package.Status = UIPackageStatus.RebootNeeded;
                            updateStatus(packageId);
                            break;
                        }
                    }

                    serviceClient.Close();

                    if (isRebootNeeded)
                    {
                        break;
                    }

                    // Reports the package's final status once more, whichever way the plugin loop
                    // ended.
                    updateStatus(packageId);

                    // A failed package gets no logon events; the next package still installs.
                    if (executeLogonEvents && package.Status != UIPackageStatus.Error)
                    {
                        // Runs the Logon and then LogonAsync events in a hidden PowerShell process
                        // with $am_context set to 'user'. WaitForExit blocks the calling thread
                        // until that process ends. The status is then read again.
                        string arguments = String.Concat(
                            "import-module amclient;",
                            "$am_context = 'user';",
                            "Invoke-AMEvent -Name 'Logon';",
                            "Invoke-AMEvent -Name 'LogonAsync'"
                            );

                        using (Process process = Process.Start(new ProcessStartInfo
                        {
                            Arguments = arguments,
                            CreateNoWindow = true,
                            UseShellExecute = false,
                            FileName = Environment.ExpandEnvironmentVariables(@"%windir%\system32\windowspowershell\v1.0\powershell.exe")
                        }))
                        {
                            // Process.Start returns null when no new process was started; the code
                            // then skips the wait.
                            if (process != null)
                            {
                                process.WaitForExit();
                            }
                        }

                        package.Status = GetPackageStatus(packageId);
                        updateStatus(packageId);
                    }
                }

                // Cancellation is only checked between packages, so the current package always
                // runs to the end and the packages after it are skipped.
                if (cancellationTokenSource.IsCancellationRequested)
                {
                    RemoveApplicationFromStartupRegistry();
                    cancellationTokenSource.Cancel();
                    break;
                }
            }

            // On cancellation the entry was already removed. RemoveApplicationFromStartupRegistry
            // does nothing when the value is missing, so calling it again here is harmless.
            if (!isRebootNeeded)
            {
                RemoveApplicationFromStartupRegistry();
            }

            return packages.Any(p => p.Status == UIPackageStatus.LogOffNeeded);
        }

        /// <summary>
        /// Writes a value with the quoted executable path and a quoted, comma-joined id list.
        /// Aggregate adds a comma after every id and TrimEnd removes the last one, so two ids a and
        /// b give -PackageIds "a,b". This replaces any earlier value of the same name, and does
        /// nothing if the CurrentVersion key cannot be opened.
        /// </summary>
        private void AddApplicationToStartupRegistry()
        {
            using (RegistryKey currentVersionKey = Registry.CurrentUser.OpenSubKey(RegistryKeyWindowsCurrentVersion, true))
            {
                if (currentVersionKey != null)
                {
                    RegistryKey subKey = currentVersionKey.OpenSubKey(RegistryKeyRunOnceSubkey, true) ?? currentVersionKey.CreateSubKey(RegistryKeyRunOnceSubkey);
                    if (subKey != null)
                    {
                        string packageIdsString = PackageIds.Aggregate("", (current, packageId) => current + packageId + ",").TrimEnd(',');
                        subKey.SetValue(RegistryKeyNameAppStore, string.Format("\"{0}\" -PackageIds \"{1}\"", Assembly.GetExecutingAssembly().Location, packageIdsString));
                        Console.WriteLine(subKey);
                        subKey.Close();
                    }
                }
            }
        }

        private void RemoveApplicationFromStartupRegistry()
        {
            using (RegistryKey subKey = Registry.CurrentUser.OpenSubKey(RegistryKeyRunOnce, true))
            {
                if (subKey != null)
                {
                    // The value is looked up first because DeleteValue throws when the name does
                    // not exist.
                    string keyValue = subKey.GetValueNames().FirstOrDefault(value => String.Equals(value, RegistryKeyNameAppStore, StringComparison.OrdinalIgnoreCase));
                    if (keyValue != null)
                    {
                        subKey.DeleteValue(RegistryKeyNameAppStore);
                    }
                }
            }
        }

        /// <summary>
        /// Takes the first output object of "Get-AMCollection -Current" and casts its BaseObject to
        /// Collection. An exception, empty output or an object of another type gives null, and the
        /// constructor turns that into an exception.
        /// </summary>
        private Collection GetCurrentCollection()
        {
            Collection currentCollection = null;

            try
            {
                List<PSObject> output = AMPowerShell.Client.InvokeCommand("Get-AMCollection -Current");
                if (output != null)
                {
                    PSObject psObject = output.FirstOrDefault();
                    if (psObject != null)
                    {
                        currentCollection = psObject.BaseObject as Collection;
                    }
                }
            }
            catch (Exception)
            {
                currentCollection = null;
            }

            return currentCollection;
        }

        /// <summary>
        /// Returns null when there is no collection or when no cached event map has the
        /// collection's EventMapId.
        /// </summary>
        private EventMap GetCurrentEventMap()
        {
            EventMap environmentEventMap = null;
            if (_collection != null)
            {
                environmentEventMap = _dataReader.Environment.EventMap.FirstOrDefault(em => em.Id == _collection.EventMapId);
            }

            return environmentEventMap;
        }

        /// <summary>
        /// Called only after the constructor has confirmed _eventMap is not null. User-triggered
        /// plugins come first, then logon plugins.
        /// </summary>
        private List<Guid> GetEventMapPluginsForStatus()
        {
            List<Guid> eventPlugins = new List<Guid>();
            eventPlugins.AddRange(GetEventPlugins(_eventMap, UserTriggeredEventId));
            eventPlugins.AddRange(GetEventPlugins(_eventMap, LogonEventId));

            return eventPlugins;
        }

        /// <summary>
        /// Events are key/value pairs keyed by event id. This returns the plugin ids of the
        /// matching event, or null when no event map is given.
        /// </summary>
        private IEnumerable<Guid> GetEventPlugins(EventMap eventMap, Guid eventId)
        {
            if (eventMap != null)
            {
                return eventMap.Events.FirstOrDefault(e => e.Key == eventId).Value.Plugins;
            }

            return null;
        }

        /// <summary>
        /// Copies the ids into a new list, and returns an empty list when GetEventPlugins gives
        /// null.
        /// </summary>
        private List<Guid> GetEventMapPlugins(Guid eventId)
        {
            List<Guid> eventPlugins = new List<Guid>();
            if (GetEventPlugins(_eventMap, eventId) != null)
            {
                eventPlugins.AddRange(GetEventPlugins(_eventMap, eventId));
            }

            return eventPlugins;
        }

        /// <summary>
        /// Returns None when the package has no tracking key in HKLM. Plugins are checked in order.
        /// A missing subkey is neither counted nor a reason to stop. A ServiceError value or a
        /// "Failed" status sets Error and stops; "Processing" sets Installing and stops;
        /// "Completed" and "Disabled" count as done. When every plugin is counted, the result is
        /// LogOffNeeded or Installed. An Error or Installing set by a stop is never overwritten,
        /// because the plugin that stopped the loop was not counted. With an empty plugin list, any
        /// package key gives Installed or LogOffNeeded.
        /// </summary>
        public UIPackageStatus GetPackageStatus(Guid packageId)
        {
            UIPackageStatus packageStatus = UIPackageStatus.None;
            int eventPluginsDoneCount = 0;

            string registryKey = RegistryKeyTracking + "\\" + packageId;
            using (RegistryKey baseKey = Registry.LocalMachine.OpenSubKey(registryKey))
            {
                if (baseKey != null)
                {
                    string[] subKeyNames = baseKey.GetSubKeyNames();
                    foreach (Guid pluginId in _userTriggeredEventPlugins)
                    {
                        // Subkey names are compared exactly with the lowercase, hyphenated form
                        // from Guid.ToString().
                        if (subKeyNames.Contains(pluginId.ToString()))
                        {
                            using (RegistryKey subKey = baseKey.OpenSubKey(pluginId.ToString()))
                            {
                                if (subKey != null)
                                {
                                    // A service error takes precedence over any Status value on
                                    // the same plugin.
                                    if (!string.IsNullOrEmpty((string)subKey.GetValue(RegistryValueServiceError)))
                                    {
                                        packageStatus = UIPackageStatus.Error;
                                        break;
                                    }

                                    // A missing status or any other text leaves the plugin
                                    // uncounted and the loop continues. For example, with two
                                    // plugins where the first is Completed and the second has an
                                    // unknown status, the count is one of two and the result is
                                    // Installing.
                                    string status = (string)subKey.GetValue("Status");
                                    if (string.Equals("Completed", status, StringComparison.OrdinalIgnoreCase))
                                    {
                                        eventPluginsDoneCount++;
                                        continue;
                                    }
                                    if (string.Equals("Disabled", status, StringComparison.OrdinalIgnoreCase))
                                    {
                                        eventPluginsDoneCount++;
                                        continue;
                                    }
                                    if (string.Equals("Failed", status, StringComparison.OrdinalIgnoreCase))
                                    {
                                        packageStatus = UIPackageStatus.Error;
                                        break;
                                    }
                                    if (string.Equals("Processing", status, StringComparison.OrdinalIgnoreCase))
                                    {
                                        packageStatus = UIPackageStatus.Installing;
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    if (eventPluginsDoneCount == _userTriggeredEventPlugins.Count)
                    {
                        try
                        {
                            // If IsLogOffNeeded throws, for example when the script output is not
                            // a bool, the package is reported as Error.
                            packageStatus = IsLogOffNeeded(packageId) ? UIPackageStatus.LogOffNeeded : UIPackageStatus.Installed;
                        }
                        catch (Exception)
                        {
                            packageStatus = UIPackageStatus.Error;
                        }
                    }
                    else if (packageStatus == UIPackageStatus.None)
                    {
                        packageStatus = UIPackageStatus.Installing;
                    }
                }
            }

            return packageStatus;
        }

        /// <summary>
        /// Returns the user SID from the process token, or null only when GetCurrent returns null.
        /// </summary>
        private SecurityIdentifier GetCurrentUserSecurityIdentifier()
        {
            WindowsIdentity currentWindowsIdentity = WindowsIdentity.GetCurrent();
            if (currentWindowsIdentity != null)
            {
                return currentWindowsIdentity.User;
            }

            return null;
        }

        /// <summary>
        /// Returns true when the directory lists the user as a member of the package's primary
        /// group but the current logon token does not yet hold that group. A token's groups are
        /// fixed at logon, so the user must log on again. Returns false when there is no primary
        /// group or the script gives no output.
        /// </summary>
        private bool IsLogOffNeeded(Guid packageId)
        {
            bool isLogOffNeeded = false;

            string groupFullPath = GetPackagePrimaryGroupName(packageId);
            if (!string.IsNullOrEmpty(groupFullPath))
            {
                bool userIsInRole = AutomationMachine.Data.Windows.IsCurrentUserInRole(groupFullPath);
                string psScript =
@"param($groupName)
$groupPath = get-amldappath $groupName
if (![string]::IsNullOrEmpty($groupPath)) {
	$group = get-amdirectoryentry $groupPath
	if ($group -ne $null) {
		$group.member.contains((Get-AMLDAPPath $env:username).Replace(""LDAP://"","""").Replace(""WinNT://"",""""))
	}
	else {
		return $false
	}
}
else {
	return $false
}";

                PSCommand command = new PSCommand();
                command.AddScript(psScript);
                command.AddParameter("groupName", groupFullPath);

                List<PSObject> output = AMPowerShell.Client.InvokeCommand(command);
                if (output != null)
                {
                    PSObject psObject = output.FirstOrDefault();
                    if (psObject != null)
                    {
                        bool isMemberOfSecurityGroup = (bool)psObject.BaseObject;
                        if (!userIsInRole && isMemberOfSecurityGroup)
                        {
                            isLogOffNeeded = true;
                        }
                    }
                }
            }

            return isLogOffNeeded;
        }

        /// <summary>
        /// Sends a fixed message and expects the service to return it prefixed with "your message
        /// is ". Any exception, such as a missing endpoint configuration or an unreachable service,
        /// gives false.
        /// </summary>
        public bool TestConnection()
        {
            try
            {
                using (WcfServiceClient serviceClient = new WcfServiceClient())
                {
                    string resultMessage = serviceClient.TestFunction("AppStoreDataManagerTest");
                    return string.Equals(resultMessage, @"your message is AppStoreDataManagerTest");
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Calls the service method to update cache and returns the value of service's method.
        /// </summary>
        public bool UpdateAmCache()
        {
            // Errors from creating the client or from the call also give false, so the caller
            // cannot tell them apart from a false returned by the service.
            try
            {
                using (WcfServiceClient serviceClient = new WcfServiceClient())
                {
                    return serviceClient.UpdateAmCache();
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Calls the service method to update cache and returns the value of service's method.
        /// </summary>
        public async Task<bool> UpdateAmCacheAsync()
        {
            // The synchronous call runs on the thread pool, so the caller's thread is not blocked
            // while waiting on the service; TestConnectionAsync works the same way.
            return await Task.Run(() => UpdateAmCache());
        }

        public async Task<bool> TestConnectionAsync()
        {
            return await Task.Run(() => TestConnection());
        }

        /// <summary>
        /// Joins the ServiceError values of the package's plugin subkeys with one line per value,
        /// in registry enumeration order. Only subkeys whose names are lowercase Guids in
        /// _eventMapPlugins are read. The regex runs first because &amp;&amp; short-circuits, so
        /// new Guid never sees a name that is not a Guid. Returns an empty string when the key is
        /// missing or no plugin has an error.
        /// </summary>
        internal string GetServiceError(Guid packageId)
        {
            string result = string.Empty;
            string registryKey = RegistryKeyTracking + "\\" + packageId;
            using (RegistryKey baseKey = Registry.LocalMachine.OpenSubKey(registryKey))
            {
                if (baseKey != null)
                {
                    foreach (string subkeyName in baseKey.GetSubKeyNames().Where(name => Regex.IsMatch(name, "^[a-z0-9]{8}-[a-z0-9]{4}-[a-z0-9]{4}-[a-z0-9]{4}-[a-z0-9]{12}$") && _eventMapPlugins.Contains(new Guid(name))))
                    {
                        using (RegistryKey subKey = baseKey.OpenSubKey(subkeyName))
                        {
                            if (subKey != null)
                            {
                                string val = subKey.GetValue(RegistryValueServiceError) as string;
                                if (val != null)
                                {
                                    result += val;
                                    result += Environment.NewLine;
                                }
                            }
                        }
                    }
                }
            }

            // TrimEnd removes every trailing carriage-return and line-feed character, including
            // any at the end of the last value itself.
            return result.TrimEnd(Environment.NewLine.ToCharArray());
        }

        /// <summary>
        /// Returns null when the package is not in the cache or the security plugin is disabled for
        /// it. Otherwise it reads a package-scoped variable selected by two fixed Guids, expands
        /// it, and wraps it with the collection's prefix and suffix.
        /// </summary>
        private string GetPackagePrimaryGroupName(Guid packageId)
        {
            Package package = _dataReader.Environment.Packages.FirstOrDefault(p => p.Id == packageId);
            if (package == null)
            {
                return null;
            }

            // Runs before the value is expanded, so this package's am_pkg_name and am_pkg_cat are
            // set in the process at that point.
            SetEnvironmentVariables(packageId);
            if (!IsSecurityPluginEnabled(packageId))
            {
                return null;
            }

            string prefix = GetPrefix();
            string suffix = GetSuffix();
            string primaryGroupName = AutomationMachine.Data.Environment.ExpandEnvironmentVariables((string)_dataReader.Environment.GetVariable(new Guid("00000000-0000-0000-0000-000000000017"), new Guid("0008cfe0-532e-462f-99ba-4b5b16cf1754"), package).Value, false);
            string primaryGroup = prefix + primaryGroupName + suffix;
            return primaryGroup;
        }

        /// <summary>
        /// Reads a collection-scoped variable of the security plugin and expands it. Returns an
        /// empty string when the variable is absent.
        /// </summary>
        private string GetPrefix()
        {
            string prefix = string.Empty;
            IVariable prefixVariable = _dataReader.Environment.GetVariable(new Guid("00000000-0000-0000-0000-000000000014"), SecurityPluginId, _collection);
            if (prefixVariable != null)
            {
                prefix = AutomationMachine.Data.Environment.ExpandEnvironmentVariables((string)prefixVariable.Value, false);
            }

            return prefix;
        }

        /// <summary>
        /// Works the same way as GetPrefix, but uses a different variable id.
        /// </summary>
        private string GetSuffix()
        {
            string suffix = string.Empty;
            IVariable suffixVariable = _dataReader.Environment.GetVariable(new Guid("00000000-0000-0000-0000-000000000018"), SecurityPluginId, _collection);
            if (suffixVariable != null)
            {
                suffix = AutomationMachine.Data.Environment.ExpandEnvironmentVariables((string)suffixVariable.Value, false);
            }

            return suffix;
        }

        private bool IsSecurityPluginEnabled(Guid packageId)
        {
            return IsPluginEnabled(SecurityPluginId, packageId);
        }

        /// <summary>
        /// The collection-level variable must exist and be true. A package-level variable can then
        /// only turn the plugin off. Collection true with no package value gives true; collection
        /// true with package false gives false; collection absent or false gives false whatever the
        /// package says.
        /// </summary>
        private bool IsPluginEnabled(Guid pluginId, Guid packageId)
        {
            IVariable isPluginEnabled = _dataReader.Environment.GetVariables(_collection.Id, Guid.Empty, Guid.Empty, Guid.Empty, Guid.Empty).FirstOrDefault(v => (v.Id == new Guid("00000000-0000-0000-0000-000000000001")) && (v.ParentId == pluginId));
            if (isPluginEnabled != null && (bool)isPluginEnabled.Value)
            {
                IVariable isPluginEnabledPerPackage = _dataReader.Environment.GetVariables(_collection.Id, Guid.Empty, packageId, Guid.Empty, Guid.Empty).FirstOrDefault(v => (v.Id == new Guid("00000000-0000-0000-0000-000000000002")) && (v.ParentId == pluginId));
                if (isPluginEnabledPerPackage != null && !(bool)isPluginEnabledPerPackage.Value)
                {
                    return false;
                }
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Nothing changes for an id that is not in the cache, so the previous package's values
        /// stay set. An empty category string removes am_pkg_cat from the process.
        /// </summary>
        private void SetEnvironmentVariables(Guid packageId)
        {
            Package package = _dataReader.Environment.Packages.FirstOrDefault(p => p.Id == packageId);
            if (package != null)
            {
                Environment.SetEnvironmentVariable("am_pkg_name", package.Name, EnvironmentVariableTarget.Process);
                Environment.SetEnvironmentVariable("am_pkg_cat", package.PackageCategory == null ? string.Empty : package.PackageCategory.Name, EnvironmentVariableTarget.Process);
            }
        }

        /// <summary>
        /// Deletes the package's whole tracking subtree under HKCU. It does nothing when the
        /// tracking key or that package's subkey is missing.
        /// </summary>
        public void ResetPackageRegistry(Guid packageId)
        {
            using (RegistryKey baseKey = Registry.CurrentUser.OpenSubKey(RegistryKeyTracking, true))
            {
                if (baseKey != null && baseKey.GetSubKeyNames().Contains(packageId.ToString()))
                {
                    baseKey.DeleteSubKeyTree(packageId.ToString());
                }
            }
        }

        /// <summary>
        /// Returns true only when the HKLM value RebootNeeded is the string "True", compared
        /// case-insensitively. A missing key, a missing value or a value that is not a string gives
        /// false.
        /// </summary>
        public bool IsRebootNeeded()
        {
            using (RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(@"Software\Automation Machine"))
            {
                if (registryKey != null && string.Equals(registryKey.GetValue("RebootNeeded") as string, "True", StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
