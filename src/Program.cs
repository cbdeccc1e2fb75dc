using AutomationMachine.UI.Common;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Guid = System.Guid;

namespace AutomationMachine.AppStore
{
    /// <summary>
    /// Starts the store, optionally with packages preselected from "-PackageIds" or from a RunOnce
    /// entry, and reports any unhandled startup error in a message box.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// The delegate to show the error message in the UI thread if the current thread is not the UI thread
        /// </summary>
        /// <param name="parentForm">The parent form to show the error message</param>
        /// <param name="message">The error message to show</param>
        /// <param name="caption">The caption of the error message</param>
        private delegate void ShowErrorMessageCallback(Form parentForm, string message, string caption);

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        private static void Main(string[] arguments)
        {
            MainForm mainForm = null;

            // Initialize Splash Screen
            AMSplashScreen.ShowSplashScreen();

            // Both calls must run before the first window of the application is created.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            try
            {
                // Check arguments first
                if (arguments.Length > 0)
                {
                    // Find -PackageIds argument
                    int packageIdsIndex = -1;
                    for (int i = 0; i < arguments.Length; i++)
                    {
                        // The flag name is matched case-insensitively and only its first
                        // occurrence counts.
                        if (string.Equals("-PackageIds", arguments[i], StringComparison.OrdinalIgnoreCase))
                        {
                            packageIdsIndex = i;
                            break;
                        }
                    }

                    // Check is -PackageIds argument exists
                    if (packageIdsIndex != -1 && arguments.Length > packageIdsIndex + 1)
                    {
                        // Get package ids
                        var packageIds = new List<Guid>();
                        // Ids that fail to parse are skipped silently, so "-PackageIds a,b" with
                        // no valid GUIDs still opens the form with an empty preselection.
                        var packageIdsStr = arguments[packageIdsIndex + 1].Split(new[] { ',' });
                        foreach (var packageIdStr in packageIdsStr)
                        {
                            if (Guid.TryParse(packageIdStr, out Guid packageId))
                            {
                                packageIds.Add(packageId);
                            }
                        }

                        mainForm = new MainForm(packageIds);
                        Application.Run(mainForm);
                    }
                    else
                    {
                        MessageBox.Show(Properties.Resources.MainForm_InvalidArgument, Properties.Resources.MainForm_Title, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }
                }
                else
                {
                    try
                    {
                        var runOnceKey = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\RunOnce", writable: true);
                        // If the RunOnce key cannot be opened, runOnceKey is null and this throws;
                        // the catch below then starts the store normally, so a missing or
                        // unreadable key never blocks startup.
                        if (runOnceKey.GetValue("Automation Machine App Store") != null)
                        {
                            // Get Startup Package ids
                            var packageIds = new List<Guid>();
                            var argStr = runOnceKey.GetValue("Automation Machine App Store").ToString();
                            runOnceKey.Close();
                            var args = argStr.Split(new[] { ' ' });
                            // The value is assumed to be a command line whose last space-separated
                            // token is the comma-separated id list, optionally quoted. Any
                            // malformed id makes Guid.Parse throw, which drops to the catch below
                            // and starts with no preselection rather than a partial list.
                            var packageIdsStr = args[args.Count() - 1].Trim('"').Split(new[] { ',' });
                            foreach (var packageIdStr in packageIdsStr)
                            {
                                packageIds.Add(Guid.Parse(packageIdStr));
                            }

                            mainForm = new MainForm(packageIds);
                            Application.Run(mainForm);
                        }
                        else
                        {
                            runOnceKey.Close();
                            mainForm = new MainForm();
                            Application.Run(mainForm);
                        }
                    }
                    catch (Exception) when (mainForm == null) // If an error occured before a form was made, we keep working as usual
                    {
                        mainForm = new MainForm();
                        Application.Run(mainForm);
                    }
                }
            }
            catch (Exception ex)
            {
                Form parentForm = null;
                // Prefer the main form as owner while it is still alive; only fall back to the
                // splash screen when the main form was never created, waiting up to five seconds
                // for it to exist.
                if (mainForm != null && !mainForm.IsDisposed)
                {
                    parentForm = mainForm;
                }
                else if (mainForm == null && AMSplashScreen.WaitForSplashscreen(5))
                {
                    parentForm = AMSplashScreen.MySplashScreen;
                }
                var message = ex.Message;
                Console.WriteLine(Application.OpenForms);
                try
                {
                    // If showing the dialog through the owner fails, for example because the owner
                    // is already closing, the message is shown again without an owner.
                    Telerik.WinControls.RadMessageBox.Instance.ShowInTaskbar = true;
                    ShowErrorMessage(parentForm, message, "Fatal Error");
                }
                catch (Exception)
                {
                    Telerik.WinControls.RadMessageBox.Show(null, message, "Fatal Error", MessageBoxButtons.OK, Telerik.WinControls.RadMessageIcon.Error);
                }
            }
        }

        /// <summary>
        /// Shows the error message in the UI thread if the current thread is not the UI thread
        /// </summary>
        /// <param name="parentForm">The parent form to show the error message</param>
        /// <param name="message">The error message to show</param>
        /// <param name="caption">The caption of the error message</param>
        private static void ShowErrorMessage(Form parentForm, string message, string caption)
        {
            // Check the current thread is not the main thread
            if (parentForm != null && parentForm.InvokeRequired)
            {
                var d = new ShowErrorMessageCallback(ShowErrorMessage);
                parentForm.Invoke(d, new object[] { parentForm, message, caption });
                return;
            }
            else
            {
                Telerik.WinControls.RadMessageBox.Show(parentForm,
                                                        message,
                                                        caption,
                                                        MessageBoxButtons.OK,
                                                        Telerik.WinControls.RadMessageIcon.Exclamation);
            }
        }
    }
}
