// Stand-in for AutomationMachine.Data.Registry (the maker's AM library): the machine's AM settings
// under HKLM "Software\Automation Machine".
namespace AutomationMachine.Data
{
    using Microsoft.Win32;

    public static class Registry
    {
        private const string KeyName = @"Software\Automation Machine";

        public static string GetAMEnvironment()
        {
            return GetValue("EnvironmentId");
        }

        public static string GetLocalPath()
        {
            return GetValue("LocalPath");
        }

        /// <summary>
        /// Empty when unset.
        /// </summary>
        internal static string GetValue(string name)
        {
            using (RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(KeyName))
            {
                object value = key?.GetValue(name);
                return value != null ? value.ToString() : string.Empty;
            }
        }
    }
}
