/*
 * Covers the jobs that end in a message box. Each test answers the box from its own thread through
 * AnswerBox, which waits for the box, reads its buttons and text, and closes it with the given
 * result. Whether the program then goes on or ends is checked through the form's state or through
 * the task that runs Main.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using AutomationMachine.AppStore.Data;
using AutomationMachine.UI.Common;
using Telerik.WinControls.Enumerations;
using Xunit;
using static AutomationMachine.AppStore.Tests.RunningProgram;

namespace AutomationMachine.AppStore.Tests
{
    /// <summary>
    /// The jobs that end in a message box; each test answers its boxes itself.
    /// </summary>
    [Collection("AppStore")]
    public class MessageBoxTests
    {
        /// <summary>
        /// AnswerBox's form of the close confirmation: its Yes and No buttons in brackets, then the
        /// text.
        /// </summary>
        private const string Confirmation = "[Yes No] Are you sure you wish to cancel and exit?";

        public MessageBoxTests(TestEnvironment environment)
        {
            environment.Reset();
        }

        [Fact]
        public void BadArgumentsSayInvalidArgumentAndEndWithoutAWindow()
        {
            // Main is started directly because no main window opens; "-Install" followed by an id
            // is refused.
            Task run = Start("-Install", Sample.Viewer);
            try
            {
                Assert.Equal("[OK] Invalid argument.", AnswerBox(DialogResult.OK));
                // The task is cast to IAsyncResult for its wait handle; Main must return within
                // ten seconds of the answer.
                Assert.True(((IAsyncResult)run).AsyncWaitHandle.WaitOne(10000), "Main did not return.");
                // Main returns with its splash still up; the program's process would end here.
                AMSplashScreen.CloseSplash();
            }
            finally
            {
                // Closes whatever is still open when an assertion fails, so the next test does not
                // find a box or window left over.
                CloseAll(run);
            }
        }

        [Fact]
        public void StartQueuesThePackagesAndAfterTheHostsErrorGivesBackTheLabelAndThePoll()
        {
            using (var program = new RunningProgram())
            {
                Func<MainForm, UIPackageStatus> calculator = form => ((UIPackage)Item(form, Sample.Calculator).DataBoundItem).Status;
                program.Do(form =>
                {
                    Item(form, Sample.Calculator).CheckState = ToggleState.On;
                    Field<Button>(form, "buttonStart").PerformClick();
                });
                // Install stops at the user's security identifier (Mono); while its box is open the
                // install is not over, and a status poll must leave the queued package alone.
                Thread.Sleep(7000);
                // Read before answering the box, while the install is still under way.
                UIPackageStatus whileTheBoxIsOpen = program.Read(calculator);
                Assert.StartsWith("[OK] The method or operation is not implemented.", AnswerBox(DialogResult.OK));
                Assert.Equal(UIPackageStatus.Queued, whileTheBoxIsOpen);
                // Once the box is answered, the untracked Calculator goes back from Queued to None
                // at the next poll.
                program.WaitFor(form => calculator(form) == UIPackageStatus.None, "the poll to show the tracked status again");
                Assert.True(program.Read(form => Field<Label>(form, "labelStatus").Visible), "The status label stayed hidden.");
            }
        }

        [Fact]
        public void ClosingInstallModeAsksUnlessARebootIsPending()
        {
            // The pending reboot holds the install back; it clears while the poll is stopped.
            TestEnvironment.SetMachineValue("RebootNeeded", "True");
            using (var program = new RunningProgram("-PackageIds", Sample.Viewer))
            {
                program.WaitFor(form => StatusText(form).StartsWith("Waiting ..."), "the install to wait for the reboot");
                program.StopPoll();
                // With no reboot pending any more, closing must ask for confirmation.
                TestEnvironment.SetMachineValue("RebootNeeded", null);

                program.CloseWindow();
                Assert.Equal(Confirmation, AnswerBox(DialogResult.No));
                // After No, the program is still running a second later.
                Assert.False(program.Ended(1), "The window closed.");
                program.CloseWindow();
                Assert.Equal(Confirmation, AnswerBox(DialogResult.Yes));
                // After Yes, the task that runs Main must end within ten seconds.
                Assert.True(program.Ended(10), "The program did not end.");
            }

            // Here the reboot stays pending, and closing must end the program without a box, since
            // an unanswered box would keep it from ending.
            TestEnvironment.SetMachineValue("RebootNeeded", "True");
            using (var program = new RunningProgram("-PackageIds", Sample.Viewer))
            {
                program.WaitFor(form => StatusText(form).StartsWith("Waiting ..."), "the install to wait for the reboot");
                program.CloseWindow();
                Assert.True(program.Ended(10), "The window asked before it closed.");
            }
        }
    }
}
