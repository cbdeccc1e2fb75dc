/*
 * Builds one throwaway test machine that all tests of the "AppStore" collection share. It consists
 * of a temp root holding a copy of the sample cache as the share and a local folder, an
 * AppStoreService.exe process run under mono on both, and the registry keys the tests touch. The
 * constructor snapshots three registry keys into restore actions and copies the cache. Before each
 * test, Reset rewrites the share cache, starts the service if needed and puts the registry into a
 * known state. Dispose does its work once only: it stops the service, runs the restore actions and
 * deletes the temp root. Parallel tests are turned off for the assembly because every test shares
 * this one registry, port and folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AutomationMachine.AppStore.Tests
{
    /// <summary>
    /// The ids of the sample environment (stubs/Environment).
    /// </summary>
    internal static class Sample
    {
        /// <summary>
        /// Reset writes EnvironmentId and Desktops into HKLM, and the share cache file is named
        /// after EnvironmentId.
        /// </summary>
        public const string EnvironmentId = "d330905d-203c-437a-8d94-e45b29fa8c6c";
        public const string Desktops = "880a6b5d-2311-48ca-87fb-2a44266917e0";
        public const string Servers = "ed67b556-2b32-4f23-9edb-934aca68d9c8";
        public const string SecurityPlugin = "896667bf-44d2-4d4d-aeb3-4ece60dfe264";
        public const string SecondPlugin = "9984368c-6c11-4b69-a16e-db3de3133dfb";
        public const string LogonPlugin = "ed112955-29fc-44ed-b431-f4e52bb3ae20";
        public const string Editor = "8667d305-d4aa-459e-b976-ee1a0367ae74";
        public const string Calculator = "f2f36eba-e9f2-4ac9-9b72-59a288bd90bc";
        public const string Viewer = "71751505-ffc6-49da-8532-f4dfac1a0d12";
        public const string Archiver = "d94a2c7f-6fd8-48df-8461-346bed1ca460";
    }

    /// <summary>
    /// Test classes naming this collection in [Collection] share one TestEnvironment, which xunit
    /// builds before the first of them and disposes after the last.
    /// </summary>
    [CollectionDefinition("AppStore")]
    public class AppStoreCollection : ICollectionFixture<TestEnvironment>
    {
    }

    /// <summary>
    /// The machine of the tests: a copy of the sample environment as the share, a local folder, the
    /// AM App Store service stand-in serving both, and the registry the tests change, saved at the
    /// start and put back at the end.
    /// </summary>
    public sealed class TestEnvironment : IDisposable
    {
        internal const string AmKey = @"Software\Automation Machine";
        internal const string RunOnceKey = @"Software\Microsoft\Windows\CurrentVersion\RunOnce";
        internal const string RunOnceValue = "Automation Machine App Store";

        /// <summary>
        /// A new folder for each run, so runs do not share files; Dispose deletes it with all its
        /// contents.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "AppStore.Tests." + Guid.NewGuid().ToString("N"));
        private readonly string _bin = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// The constructor fills this in the order HKLM key, HKCU key, HKCU RunOnce, and Dispose
        /// runs the actions in that same order.
        /// </summary>
        private readonly List<Action> _restore = new List<Action>();
        private readonly string _cacheFile;
        /// <summary>
        /// The share cache file's text as first copied, so Reset can undo EditShareCache.
        /// </summary>
        private readonly string _cacheText;
        /// <summary>
        /// Collects both output streams of the service, appended from reader threads, and is shown
        /// in timeout messages.
        /// </summary>
        private readonly StringBuilder _serviceOutput = new StringBuilder();
        private Process _service;
        private bool _disposed;

        public TestEnvironment()
        {
            // Saved before anything here writes to the registry, so each snapshot holds the
            // machine's own state.
            _restore.Add(Save(Registry.LocalMachine, AmKey));
            _restore.Add(Save(Registry.CurrentUser, AmKey));
            _restore.Add(Save(Registry.CurrentUser, RunOnceKey));
            Share = Path.Combine(_root, "share");
            Local = Path.Combine(_root, "local");
            // Copies only the files directly inside Environment\Cache, not subfolders, and creates
            // share\Cache on the way; Local itself is first created by Reset's copy.
            CopyFiles(Path.Combine(_bin, "Environment", "Cache"), ShareCache);
            _cacheFile = Path.Combine(ShareCache, Sample.EnvironmentId + ".xml");
            _cacheText = File.ReadAllText(_cacheFile);
            // Also when the program ends the test host (its Environment.Exit).
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => Dispose();
            // Both handlers may fire, and xunit also calls Dispose; the _disposed flag turns every
            // call after the first into a no-op.
            AppDomain.CurrentDomain.DomainUnload += (sender, e) => Dispose();
        }

        internal string Share { get; }

        internal string Local { get; }

        private string ShareCache
        {
            get { return Path.Combine(Share, "Cache"); }
        }

        /// <summary>
        /// Before each test: the share and the machine's cache as in the sample, the service running,
        /// the machine set to the Desktops collection, no pending reboot, no tracking, no RunOnce entry.
        /// </summary>
        internal void Reset()
        {
            // Undoes a RemoveShareCache from the previous test; if neither Cache nor Cache.gone
            // exists, Directory.Move throws.
            if (!Directory.Exists(ShareCache))
            {
                Directory.Move(ShareCache + ".gone", ShareCache);
            }

            // The share is restored before the service starts and before the local copy below, so
            // the local cache matches the sample.
            File.WriteAllText(_cacheFile, _cacheText);
            StartService();
            // Overwrites files of the same name but leaves extra files an earlier test put in
            // CurrentCache.
            CopyFiles(ShareCache, Path.Combine(Local, "Cache", "CurrentCache"));
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(AmKey))
            {
                key.SetValue("EnvironmentId", Sample.EnvironmentId);
                key.SetValue("LocalPath", Local);
                key.SetValue("CollectionId", Sample.Desktops);
                // Passing false means a missing value or key is not an error.
                key.DeleteValue("RebootNeeded", false);
                key.DeleteSubKeyTree("Tracking", false);
            }

            // Only the HKCU Tracking tree goes; the HKCU Automation Machine key itself stays.
            Registry.CurrentUser.DeleteSubKeyTree(AmKey + @"\Tracking", false);
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RunOnceKey))
            {
                key.DeleteValue(RunOnceValue, false);
            }
        }

        /// <summary>
        /// Replaces every occurrence as plain text; with no match the file is written back
        /// unchanged, and Reset brings back the original text.
        /// </summary>
        internal void EditShareCache(string oldText, string newText)
        {
            File.WriteAllText(_cacheFile, File.ReadAllText(_cacheFile).Replace(oldText, newText));
        }

        internal void RemoveShareCache()
        {
            // Renamed rather than deleted so Reset can move it back; a second call before Reset
            // throws, because Cache no longer exists.
            Directory.Move(ShareCache, ShareCache + ".gone");
        }

        /// <summary>
        /// A value of HKLM "Software\Automation Machine"; null deletes it.
        /// </summary>
        internal static void SetMachineValue(string name, string value)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(AmKey))
            {
                if (value == null)
                {
                    key.DeleteValue(name, false);
                }
                else
                {
                    key.SetValue(name, value);
                }
            }
        }

        /// <summary>
        /// Writes the tracking of one plugin of a package: Tracking\{package}\{plugin}.
        /// </summary>
        internal static void Track(RegistryKey hive, string package, string plugin, string status, string serviceError = null)
        {
            // CreateSubKey creates every missing key of the path; a backslash inside package or
            // plugin makes deeper keys.
            using (RegistryKey key = hive.CreateSubKey(AmKey + @"\Tracking\" + package + @"\" + plugin))
            {
                key.SetValue("Status", status);
                if (serviceError != null)
                {
                    key.SetValue("ServiceError", serviceError);
                }
            }
        }

        /// <summary>
        /// True as soon as the package key exists, even with no plugin subkeys or values under it.
        /// </summary>
        internal static bool IsTracked(RegistryKey hive, string package)
        {
            using (RegistryKey key = hive.OpenSubKey(AmKey + @"\Tracking\" + package))
            {
                return key != null;
            }
        }

        internal void StartService()
        {
            // A running service is reused across tests, and one that has exited is replaced.
            if (_service != null && !_service.HasExited)
            {
                return;
            }

            // Another service on the port (the start script, say) would answer instead of ours.
            WaitForPort(false, "port 8733 to be free");
            string exe = Path.Combine(_bin, "AppStoreService.exe");
            // Share and local are quoted so that paths with spaces stay one argument each.
            _service = Process.Start(new ProcessStartInfo("mono", $"\"{exe}\" \"{Share}\" \"{Local}\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            });
            _service.OutputDataReceived += (sender, e) => _serviceOutput.AppendLine(e.Data);
            _service.ErrorDataReceived += (sender, e) => _serviceOutput.AppendLine(e.Data);
            // Reading starts after the handlers are attached, so no line arrives before there is a
            // handler to collect it.
            _service.BeginOutputReadLine();
            _service.BeginErrorReadLine();
            // Returns once a TCP connect to the port succeeds, or throws after 60 seconds with the
            // collected output.
            WaitForPort(true, "the service to answer");
        }

        internal void StopService()
        {
            if (_service != null)
            {
                if (!_service.HasExited)
                {
                    // Kill and then WaitForExit, so the process is gone before its handle is
                    // disposed.
                    _service.Kill();
                }

                _service.WaitForExit();
                _service.Dispose();
                _service = null;
                // Waits until connects fail, so a following StartService does not see the old
                // listener as still free or answering.
                WaitForPort(false, "the service to stop");
            }
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            // Set before the work, so a second call returns at once even if a later step throws.
            _disposed = true;
            StopService();
            // The registry is put back only after the service has stopped.
            _restore.ForEach(restore => restore());
            Directory.Delete(_root, true);
        }

        private void WaitForPort(bool answers, string what)
        {
            // The first check is immediate, then one check every 200 ms; a service that answers
            // after about 1 second takes about 5 sleeps.
            for (var timeout = Stopwatch.StartNew(); PortAnswers() != answers; Thread.Sleep(200))
            {
                if (timeout.Elapsed > TimeSpan.FromSeconds(60))
                {
                    throw new TimeoutException($"Timed out waiting for {what}. Service output: {_serviceOutput}");
                }
            }
        }

        private static bool PortAnswers()
        {
            try
            {
                using (var client = new TcpClient())
                {
                    // Connect succeeds only while something listens on the port; a refused
                    // connection raises SocketException, which gives false, and other exceptions
                    // pass through.
                    client.Connect("127.0.0.1", 8733);
                    return true;
                }
            }
            catch (SocketException)
            {
                return false;
            }
        }

        private static void CopyFiles(string source, string target)
        {
            Directory.CreateDirectory(target);
            foreach (string file in Directory.GetFiles(source))
            {
                File.Copy(file, Path.Combine(target, Path.GetFileName(file)), true);
            }
        }

        /// <summary>
        /// Returns what puts the key back: the first key of the path that is missing now is deleted,
        /// an existing key gets back its values and subkeys.
        /// </summary>
        private static Action Save(RegistryKey hive, string path)
        {
            // For "Software\Automation Machine" it checks "Software", then the full path; if only
            // the last is missing, the restore deletes that whole tree, including anything the
            // tests created there.
            string[] names = path.Split('\\');
            for (int i = 1; i <= names.Length; i++)
            {
                string keyPath = string.Join(@"\", names, 0, i);
                using (RegistryKey key = hive.OpenSubKey(keyPath))
                {
                    if (key == null)
                    {
                        // keyPath is declared inside the loop, so the lambda keeps the prefix of
                        // this iteration.
                        return () => hive.DeleteSubKeyTree(keyPath, false);
                    }
                }
            }

            // Only when every key of the path exists is its whole tree copied now, with all nested
            // subkeys.
            KeyCopy copy = Copy(hive.OpenSubKey(path));
            return () =>
            {
                using (RegistryKey key = hive.CreateSubKey(path))
                {
                    Paste(key, copy);
                }
            };
        }

        private static KeyCopy Copy(RegistryKey key)
        {
            // Takes ownership of the key and closes it, as the recursion does with each subkey it
            // opens.
            using (key)
            {
                var copy = new KeyCopy();
                foreach (string name in key.GetValueNames())
                {
                    // Keeps each value's kind, so a DWord or MultiString is written back as the
                    // same kind.
                    copy.Values[name] = Tuple.Create(key.GetValue(name), key.GetValueKind(name));
                }

                foreach (string name in key.GetSubKeyNames())
                {
                    copy.Keys[name] = Copy(key.OpenSubKey(name));
                }

                return copy;
            }
        }

        /// <summary>
        /// Writes only what differs, so that keys the tests did not change stay untouched.
        /// </summary>
        private static void Paste(RegistryKey key, KeyCopy copy)
        {
            // First, values that were not there when the snapshot was taken are deleted.
            foreach (string name in key.GetValueNames().Where(name => !copy.Values.ContainsKey(name)))
            {
                key.DeleteValue(name);
            }

            // Equals compares arrays by reference, so binary and multi-string values are always
            // rewritten, while strings and numbers are rewritten only when changed.
            foreach (var value in copy.Values.Where(value => !Equals(key.GetValue(value.Key), value.Value.Item1)))
            {
                key.SetValue(value.Key, value.Value.Item1, value.Value.Item2);
            }

            // Subkeys absent from the snapshot are deleted with their whole trees.
            foreach (string name in key.GetSubKeyNames().Where(name => !copy.Keys.ContainsKey(name)))
            {
                key.DeleteSubKeyTree(name);
            }

            // Each saved subkey is opened, or created if a test deleted it, and restored the same
            // way.
            foreach (var subKey in copy.Keys)
            {
                using (RegistryKey target = key.CreateSubKey(subKey.Key))
                {
                    Paste(target, subKey.Value);
                }
            }
        }

        private sealed class KeyCopy
        {
            /// <summary>
            /// Case-insensitive like registry names, so names differing only in case count as the
            /// same entry.
            /// </summary>
            public readonly Dictionary<string, Tuple<object, RegistryValueKind>> Values =
                new Dictionary<string, Tuple<object, RegistryValueKind>>(StringComparer.OrdinalIgnoreCase);

            public readonly Dictionary<string, KeyCopy> Keys = new Dictionary<string, KeyCopy>(StringComparer.OrdinalIgnoreCase);
        }
    }
}
