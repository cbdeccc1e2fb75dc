/*
 * Checks AppStoreDataManager against registry state that TestEnvironment writes: machine values
 * such as EnvironmentId, CollectionId and RebootNeeded, and tracking entries keyed by package and
 * plugin under LocalMachine or CurrentUser. Most tests write that state first and then build a new
 * manager. One test queries the same manager before and after a change, to show that the value is
 * read on every call. The last test calls AMPowerShell.Client directly to check how PowerShell
 * error records are reported.
 */
using System;
using System.Linq;
using System.Management.Automation;
using AutomationMachine.AppStore.Data;
using Microsoft.Win32;
using Xunit;

namespace AutomationMachine.AppStore.Tests
{
    /// <summary>
    /// The collection shares one TestEnvironment among all classes marked with it and runs those
    /// classes one after another, so their writes to the same registry keys and service do not
    /// overlap.
    /// </summary>
    [Collection("AppStore")]
    public class AppStoreDataManagerTests
    {
        private readonly TestEnvironment _environment;

        /// <summary>
        /// xUnit builds a new instance for every test, so Reset runs before each one and undoes
        /// what the previous test wrote.
        /// </summary>
        public AppStoreDataManagerTests(TestEnvironment environment)
        {
            _environment = environment;
            environment.Reset();
        }

        [Theory]
        [InlineData(null, Sample.Desktops, "Automation Machine is not initialized.")]
        [InlineData(Sample.EnvironmentId, "0b1c2d3e-4f50-4617-8293-a4b5c6d7e8f9", "Could not get Collection")]
        [InlineData(Sample.EnvironmentId, Sample.Servers, "Application Store is not supported")]
        public void StartRefusesAMachineWithoutASupportedCollection(string environmentId, string collectionId, string message)
        {
            TestEnvironment.SetMachineValue("EnvironmentId", environmentId);
            TestEnvironment.SetMachineValue("CollectionId", collectionId);

            // Assert.Throws<Exception> matches the exact type only, so the constructor must throw
            // a plain Exception; a derived type would fail these cases.
            Exception exception = Assert.Throws<Exception>(() => new AppStoreDataManager());

            Assert.Contains(message, exception.Message);
        }

        [Fact]
        public void ShowsTheLayersWhoseGroupTheUserIsIn()
        {
            // Office: "root" as written; Tools: "oo" with the collection's prefix "r" and suffix "t";
            // Finance: a group root is not in.
            var layers = new AppStoreDataManager().GetUserTargetedLayers();

            Assert.Equal(new[] { "Office", "Tools" }, layers.Select(layer => layer.Name));
        }

        /// <summary>
        /// The rows show that both plugins must be done (Completed or Disabled) for Installed. The
        /// security plugin alone, or Processing, gives Installing, and Failed or an error text
        /// gives Error. Editor with the same tracking that makes Calculator Installed gives
        /// LogOffNeeded, so the result depends on the package too.
        /// </summary>
        [Theory]
        [InlineData(Sample.Calculator, null, null, null, "None")]
        [InlineData(Sample.Calculator, "Completed", null, null, "Installing")]
        [InlineData(Sample.Calculator, "Completed", "Disabled", null, "Installed")]
        [InlineData(Sample.Calculator, "Completed", "Completed", "Access denied", "Error")]
        [InlineData(Sample.Calculator, "Completed", "Failed", null, "Error")]
        [InlineData(Sample.Calculator, "Processing", null, null, "Installing")]
        [InlineData(Sample.Editor, "Completed", "Completed", null, "LogOffNeeded")]
        public void PackageStatusFollowsTheTrackingOfTheUserTriggeredPlugins(string package, string securityStatus, string secondStatus,
            string secondError, string status)
        {
            // A null status writes no tracking entry at all, so the first row tests a package that
            // was never tracked.
            if (securityStatus != null)
            {
                TestEnvironment.Track(Registry.LocalMachine, package, Sample.SecurityPlugin, securityStatus);
            }

            if (secondStatus != null)
            {
                TestEnvironment.Track(Registry.LocalMachine, package, Sample.SecondPlugin, secondStatus, secondError);
            }

            Assert.Equal(status, new AppStoreDataManager().GetPackageStatus(new Guid(package)).ToString());
        }

        [Fact]
        public void ServiceErrorJoinsTheErrorsOfThePluginsOfTheStatusList()
        {
            // Besides the two failed plugins, the tracking holds a Completed plugin without an
            // error, a plugin id outside the status list, and a subkey whose name is not an id;
            // only the first two errors may appear.
            TestEnvironment.Track(Registry.LocalMachine, Sample.Editor, Sample.SecurityPlugin, "Failed", "Access denied");
            TestEnvironment.Track(Registry.LocalMachine, Sample.Editor, Sample.SecondPlugin, "Completed");
            TestEnvironment.Track(Registry.LocalMachine, Sample.Editor, Sample.LogonPlugin, "Failed", "Disk full");
            TestEnvironment.Track(Registry.LocalMachine, Sample.Editor, "0b1c2d3e-4f50-4617-8293-a4b5c6d7e8f9", "Failed", "Other plugin");
            TestEnvironment.Track(Registry.LocalMachine, Sample.Editor, "Notes", "Failed", "Not a plugin");

            string error = new AppStoreDataManager().GetServiceError(new Guid(Sample.Editor));

            // The order of the subkeys is the file system's.
            Assert.Equal(new[] { "Access denied", "Disk full" }, error.Split(new[] { Environment.NewLine }, StringSplitOptions.None).OrderBy(line => line));
        }

        [Fact]
        public void RebootIsNeededWhileTheMachineFlagIsTrue()
        {
            // One manager is queried three times, so the flag must be read on every call; "true"
            // and "False" show that the value is compared without regard to case.
            var manager = new AppStoreDataManager();

            Assert.False(manager.IsRebootNeeded());
            TestEnvironment.SetMachineValue("RebootNeeded", "true");
            Assert.True(manager.IsRebootNeeded());
            TestEnvironment.SetMachineValue("RebootNeeded", "False");
            Assert.False(manager.IsRebootNeeded());
        }

        [Fact]
        public void ResetClearsOnlyTheUsersTrackingOfThePackage()
        {
            // Of the three entries, only the user's Editor entry matches both the hive and the
            // package given to the reset; the other two must survive it.
            TestEnvironment.Track(Registry.CurrentUser, Sample.Editor, Sample.SecurityPlugin, "Completed");
            TestEnvironment.Track(Registry.CurrentUser, Sample.Calculator, Sample.SecurityPlugin, "Completed");
            TestEnvironment.Track(Registry.LocalMachine, Sample.Editor, Sample.SecurityPlugin, "Completed");

            new AppStoreDataManager().ResetPackageRegistry(new Guid(Sample.Editor));

            Assert.False(TestEnvironment.IsTracked(Registry.CurrentUser, Sample.Editor));
            Assert.True(TestEnvironment.IsTracked(Registry.CurrentUser, Sample.Calculator));
            Assert.True(TestEnvironment.IsTracked(Registry.LocalMachine, Sample.Editor));
        }

        [Fact]
        public void ServiceCallsSucceedOnlyWhileTheServiceRuns()
        {
            var manager = new AppStoreDataManager();

            // The manager is built while the service runs; after StopService both calls must
            // report false rather than throw.
            Assert.True(manager.TestConnection());
            Assert.True(manager.UpdateAmCache());
            _environment.StopService();
            Assert.False(manager.TestConnection());
            Assert.False(manager.UpdateAmCache());
        }

        [Fact]
        public void PowerShellErrorRecordsBecomeOneException()
        {
            // The first script answers; the error records of the others still fail the call.
            var command = new PSCommand().AddScript("Get-AMCollection -Current").AddScript("Get-Nothing").AddScript("Remove-Nothing -Force");

            Exception exception = Assert.Throws<Exception>(() => AMPowerShell.Client.InvokeCommand(command));

            // The message has one line per error record, in script order; the first script answers
            // without a record, so exactly two lines remain.
            string[] lines = exception.Message.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(2, lines.Length);
            Assert.Contains("'Get-Nothing'", lines[0]);
            Assert.Contains("'Remove-Nothing'", lines[1]);
        }
    }
}
