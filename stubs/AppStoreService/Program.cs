// Stands in for the AM App Store service (the machine-side server that runs package plugins):
// a plain console program that copies the environment's cache, writes the machine's AM settings
// and serves the service contract over BasicHttpBinding, without running any real plugin.
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Threading;
using AutomationMachine.Data;
using Microsoft.Win32;
using Registry = Microsoft.Win32.Registry;

namespace AutomationMachine.AppStoreService
{
    /// <summary>
    /// Main resolves the share and local paths into the static Share and Local fields, which
    /// CopyCache and Initialize both read, so both fields must be set before either method runs.
    /// Initialize takes the first XML file in the copied cache, ordered by path, as the
    /// environment. InvokePackagePlugin marks each call Completed under the package and plugin's
    /// Tracking subkey, and ResetPackageRegistry deletes the package's whole subtree, so the two
    /// calls share that registry state.
    /// </summary>
    [DataContract(Name = "PluginStatus", Namespace = "http://schemas.datacontract.org/2004/07/AppStoreService")]
    public enum PluginStatus
    {
        [EnumMember]
        Unknown = 0,

        [EnumMember]
        Disabled = 1,

        [EnumMember]
        Processing = 2,

        [EnumMember]
        Completed = 3,

        [EnumMember]
        Error = 4,
    }

    [DataContract(Name = "PluginInvocationResult", Namespace = "http://schemas.datacontract.org/2004/07/AppStoreService")]
    public class PluginInvocationResult
    {
        [DataMember]
        public PluginStatus Status { get; set; }
    }

    [ServiceContract(Namespace = "Service", Name = "IWcfService")]
    public interface IWcfService
    {
        [OperationContract]
        PluginInvocationResult InvokePackagePlugin(string userName, Guid packageId, Guid pluginId);

        [OperationContract]
        string TestFunction(string testMsg);

        [OperationContract]
        void ResetPackageRegistry(Guid packageId);

        [OperationContract]
        bool UpdateAmCache();
    }

    public class WcfService : IWcfService
    {
        private const string AmKey = @"Software\Automation Machine";
        private const string TrackingKey = AmKey + @"\Tracking";

        internal static string Share;
        internal static string Local;

        public PluginInvocationResult InvokePackagePlugin(string userName, Guid packageId, Guid pluginId)
        {
            Console.WriteLine("InvokePackagePlugin {0} {1} {2}", userName, packageId, pluginId);
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(TrackingKey + @"\" + packageId + @"\" + pluginId))
            {
                key.SetValue("Status", "Completed");
            }

            return new PluginInvocationResult { Status = PluginStatus.Completed };
        }

        public string TestFunction(string testMsg)
        {
            return "your message is " + testMsg;
        }

        public void ResetPackageRegistry(Guid packageId)
        {
            Console.WriteLine("ResetPackageRegistry {0}", packageId);
            Registry.LocalMachine.DeleteSubKeyTree(TrackingKey + @"\" + packageId, false);
        }

        public bool UpdateAmCache()
        {
            try
            {
                CopyCache();
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine("UpdateAmCache failed: {0}", e.Message);
                return false;
            }
        }

        /// <summary>
        /// Copies the files of {share}/Cache to {local}/Cache/CurrentCache and returns the target
        /// folder.
        /// </summary>
        internal static string CopyCache()
        {
            string source = Path.Combine(Share, "Cache");
            string target = Path.Combine(Local, "Cache", "CurrentCache");
            Directory.CreateDirectory(target);
            foreach (string file in Directory.GetFiles(source))
            {
                File.Copy(file, Path.Combine(target, Path.GetFileName(file)), true);
            }

            return target;
        }

        /// <summary>
        /// Writes EnvironmentId, LocalPath and CollectionId (the named collection, else the first)
        /// to the machine's AM key.
        /// </summary>
        internal static void Initialize(string cachePath, string collectionName)
        {
            string cacheFile = Directory.GetFiles(cachePath, "*.xml").OrderBy(f => f).FirstOrDefault();
            if (cacheFile == null)
            {
                throw new FileNotFoundException("No cache file in " + cachePath);
            }

            // A cache file whose name is not a GUID throws here, and Main reports the message and
            // exits with 1.
            Guid environmentId = new Guid(Path.GetFileNameWithoutExtension(cacheFile));
            DataReader reader = new DataReader(cachePath, environmentId);
            Collection collection = reader.Environment.Collections.FirstOrDefault(c => c.Name == collectionName)
                ?? reader.Environment.Collections.FirstOrDefault();

            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(AmKey))
            {
                key.SetValue("EnvironmentId", environmentId.ToString());
                key.SetValue("LocalPath", Local);
                key.SetValue("CollectionId", collection != null ? collection.Id.ToString() : string.Empty);
            }

            Console.WriteLine("Environment {0}, collection {1}", environmentId, collection != null ? collection.Name : "(none)");
        }
    }

    internal static class Program
    {
        private const string Address = "http://localhost:8733/AppStoreService";

        private static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("Usage: AppStoreService.exe <share> <local> [collection name]");
                return 2;
            }

            try
            {
                WcfService.Share = Path.GetFullPath(args[0]);
                WcfService.Local = Path.GetFullPath(args[1]);
                WcfService.Initialize(WcfService.CopyCache(), args.Length > 2 ? args[2] : null);

                using (ServiceHost host = new ServiceHost(typeof(WcfService), new Uri(Address)))
                {
                    host.AddServiceEndpoint(typeof(IWcfService), new BasicHttpBinding(), "");
                    host.Open();
                    Console.WriteLine("AppStoreService listening at {0}", Address);
                    // Serves until the process is stopped (Ctrl+C, kill); there is nothing to clean up.
                    Thread.Sleep(Timeout.Infinite);
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("AppStoreService: {0}", e.Message);
                return 1;
            }

            return 0;
        }
    }
}
