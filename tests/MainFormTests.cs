/*
 * Runs the whole program as a user would, through RunningProgram, which starts Main on its own UI
 * thread and returns once the list is loaded and the start-up cache update is done. Every read or
 * change of the form goes through Read or Do, so it runs on that thread. The form's private
 * controls (listViewPackages, labelStatus, buttonStart, textBoxFilter, refreshControl) are reached
 * by reflection under those names. Registry tracking, machine values and the share's cache are set
 * through TestEnvironment, either before start or while the program runs, to test the reload and
 * the status poll.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AutomationMachine.AppStore.Data;
using Microsoft.Win32;
using Telerik.WinControls.Data;
using Telerik.WinControls.Enumerations;
using Xunit;
using static AutomationMachine.AppStore.Tests.RunningProgram;

namespace AutomationMachine.AppStore.Tests
{
    /// <summary>
    /// The program as a user starts it. No test may open a message box: the service runs, and in
    /// install mode a reboot stays pending until the window is closed, so Install never starts.
    /// </summary>
    [Collection("AppStore")]
    public class MainFormTests
    {
        private readonly TestEnvironment _environment;

        public MainFormTests(TestEnvironment environment)
        {
            _environment = environment;
            environment.Reset();
        }

        [Fact]
        public void StartListsTheUsersPackagesFromTheUpdatedCache()
        {
            // The share's cache differs from the machine's: the list shows the share's once started.
            _environment.EditShareCache("Packs files into archives.", "Packs and unpacks archives.");
            // Only the second plugin is tracked, as Failed with a text; the list must show
            // Calculator as Error and carry that text as its ErrorMessage.
            TestEnvironment.Track(Registry.LocalMachine, Sample.Calculator, Sample.SecondPlugin, "Failed", "Access denied");

            using (var program = new RunningProgram())
            {
                var packages = program.Packages();
                // Packages reads the items in list order, so this also fixes the order in which
                // the list shows them.
                Assert.Equal(new[] { "Editor", "Calculator", "Viewer", "Archiver" }, packages.Select(package => package.Name));
                Assert.Equal("Packs and unpacks archives.", packages[3].Description);
                Assert.Equal(new[] { "None", "Error" }, packages.Take(2).Select(package => package.Status.ToString()));
                Assert.Equal("Access denied", packages[1].ErrorMessage);
                // One grouping by layer, also after the reload that follows the cache update.
                Assert.Equal(new[] { "UserTargetedLayerName" }, program.Read(form => PackageList(form).GroupDescriptors.Select(group => group.GroupNames[0].PropertyName).ToList()));
            }
        }

        [Fact]
        public void InstallModeWaitsForAPendingRebootWithTheRequestedPackagesChecked()
        {
            // Archiver and Editor get both plugins Completed, which makes Archiver Installed and
            // Editor LogOffNeeded; Calculator and Viewer stay untracked and so are None.
            TestEnvironment.SetMachineValue("RebootNeeded", "True");
            foreach (string plugin in new[] { Sample.SecurityPlugin, Sample.SecondPlugin })
            {
                TestEnvironment.Track(Registry.LocalMachine, Sample.Archiver, plugin, "Completed");
                TestEnvironment.Track(Registry.LocalMachine, Sample.Editor, plugin, "Completed");
            }

            // Archiver is installed and Editor needs a log-off: neither is checked.
            using (var program = new RunningProgram("-PackageIds", string.Join(",", Sample.Calculator, Sample.Viewer, Sample.Archiver, Sample.Editor)))
            {
                program.WaitFor(form => StatusText(form).StartsWith("Waiting ..."), "the install to wait for the reboot");
                // CheckedIds sorts by Guid, so the expected ids are sorted the same way and the
                // order given on the command line does not matter.
                Assert.Equal(new[] { Sample.Calculator, Sample.Viewer }.Select(id => new Guid(id)).OrderBy(id => id), program.CheckedIds());
                // Nothing queued: the install has not started.
                Assert.Equal(new[] { "LogOffNeeded", "None", "None", "Installed" }, program.Packages().Select(package => package.Status.ToString()));
            }
        }

        [Fact]
        public void RunOnceEntryResumesTheInstallWithItsPackages()
        {
            TestEnvironment.SetMachineValue("RebootNeeded", "True");
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(TestEnvironment.RunOnceKey))
            {
                // The entry holds a command line: the quoted path of AppStore.exe in the test's
                // base directory, then -PackageIds with Viewer and Editor. The program itself is
                // then started without arguments.
                key.SetValue(TestEnvironment.RunOnceValue, $"\"{Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AppStore.exe")}\" -PackageIds \"{Sample.Viewer},{Sample.Editor}\"");
            }

            using (var program = new RunningProgram())
            {
                program.WaitFor(form => StatusText(form).StartsWith("Waiting ..."), "the install to wait for the reboot");
                // Both ids from the entry come out checked, so the packages were taken from it and
                // not from the command line, which is empty.
                Assert.Equal(new[] { Sample.Viewer, Sample.Editor }.Select(id => new Guid(id)).OrderBy(id => id), program.CheckedIds());
            }
        }

        [Fact]
        public void FilterBoxFiltersByNameDescriptionOrLayerAndEmptyShowsAll()
        {
            using (var program = new RunningProgram())
            {
                // The whole lambda runs in one call on the UI thread, so the text changes are
                // handled before the descriptors are read; the anonymous object carries the values
                // back to the test thread.
                var filter = program.Read(form =>
                {
                    var textBox = Field<Control>(form, "textBoxFilter");
                    textBox.Text = "T";
                    // Typing "T" and then "tool" must leave three descriptors, not six, so each
                    // change replaces the previous filter.
                    textBox.Text = "tool";
                    var filters = PackageList(form).FilterDescriptors;
                    return new
                    {
                        PackageList(form).EnableFiltering,
                        filters.LogicalOperator,
                        Descriptors = filters.Select(descriptor => $"{descriptor.PropertyName} {descriptor.Operator} {descriptor.Value}").ToList(),
                    };
                });
                Assert.True(filter.EnableFiltering);
                Assert.Equal(FilterLogicalOperator.Or, filter.LogicalOperator);
                Assert.Equal(new[] { "Name Contains tool", "Description Contains tool", "UserTargetedLayerName Contains tool" }, filter.Descriptors);

                program.Do(form => Field<Control>(form, "textBoxFilter").Text = "");
                // Empty text must both switch filtering off and leave no descriptors behind.
                Assert.False(program.Read(form => PackageList(form).EnableFiltering || PackageList(form).FilterDescriptors.Count > 0));
            }
        }

        [Fact]
        public void CheckingPackagesUpdatesTheLabelAndStart()
        {
            using (var program = new RunningProgram())
            {
                // Setting CheckState and reading the label and button in the same UI call shows
                // the state right after the change is handled.
                Func<ToggleState, Tuple<string, bool>> check = state => program.Read(form =>
                {
                    Item(form, Sample.Calculator).CheckState = state;
                    return Tuple.Create(StatusText(form), Field<Button>(form, "buttonStart").Enabled);
                });

                Assert.Equal(Tuple.Create("Selected Applications", true), check(ToggleState.On));
                // Unchecking the only checked package brings back the prompt and disables Start.
                Assert.Equal(Tuple.Create("Please select applications.", false), check(ToggleState.Off));
            }
        }

        [Fact]
        public void RefreshShowsTheSharesCacheOrSaysItCannotBeUpdated()
        {
            using (var program = new RunningProgram())
            {
                // The share's cache is edited after start, so only the refresh can bring in the
                // new name.
                _environment.EditShareCache("Name=\"Calculator\"", "Name=\"Calculator Pro\"");
                program.Do(form => Field<Button>(form, "refreshControl").PerformClick());
                // The wait needs both the button enabled and the prompt back in the label before
                // the list is read.
                program.WaitFor(form => Field<Button>(form, "refreshControl").Enabled && StatusText(form) == "Please select applications.", "the refresh");
                Assert.Equal("Calculator Pro", program.Packages()[1].Name);

                _environment.RemoveShareCache();
                program.Do(form => Field<Button>(form, "refreshControl").PerformClick());
                program.WaitFor(form => Field<Button>(form, "refreshControl").Enabled, "the refresh");
                // Without the share's cache, the refresh ends with this exact text, trailing space
                // included.
                Assert.Equal("Cache cannot be updated. ", program.Read(StatusText));
            }
        }

        [Fact]
        public void StatusPollShowsWhatTheTrackingSays()
        {
            using (var program = new RunningProgram())
            {
                // The tracking is written after start and nothing is clicked, so only the timed
                // status poll can show the change.
                TestEnvironment.Track(Registry.LocalMachine, Sample.Calculator, Sample.SecurityPlugin, "Completed");
                TestEnvironment.Track(Registry.LocalMachine, Sample.Calculator, Sample.SecondPlugin, "Completed");

                program.WaitFor(form => ((UIPackage)Item(form, Sample.Calculator).DataBoundItem).Status == UIPackageStatus.Installed,
                    "the poll to show Calculator installed");
                // The poll also disables the item once its package shows as Installed.
                Assert.False(program.Read(form => Item(form, Sample.Calculator).Enabled));
            }
        }
    }
}
