// Stand-in for AutomationMachine.UI.Common.AMSplashScreen (the maker's AM UI library): a splash
// form on its own STA UI thread, shown while the program starts.
namespace AutomationMachine.UI.Common
{
    using System;
    using System.Drawing;
    using System.Threading;
    using System.Windows.Forms;
    using AutomationMachine.UI.Entities;

    public static class AMSplashScreen
    {
        private static readonly ManualResetEvent Started = new ManualResetEvent(false);
        private static Form _splash;

        /// <summary>
        /// The splash form while it is shown, else null.
        /// </summary>
        public static Form MySplashScreen
        {
            get { return Volatile.Read(ref _splash); }
        }

        /// <summary>
        /// Returns once the splash is shown (or failed, or after 5 s), so callers find it set.
        /// Mono's SetCompatibleTextRenderingDefault, unlike .NET's, allows earlier windows.
        /// </summary>
        public static void ShowSplashScreen()
        {
            Started.Reset();
            // Mono's WindowsFormsSynchronizationContext posts every await continuation through one
            // control, made by the first thread that needs it: make it here, on the program's UI
            // thread, not on the splash thread, which ends.
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(WindowsFormsSynchronizationContext).TypeHandle);
            var thread = new Thread(RunSplash) { IsBackground = true, Name = "AMSplashScreen" };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            Started.WaitOne(TimeSpan.FromSeconds(5));
        }

        /// <summary>
        /// Waits up to the given time for the splash to be shown; true when it is.
        /// </summary>
        public static bool WaitForSplashscreen(int seconds)
        {
            Started.WaitOne(TimeSpan.FromSeconds(seconds));
            return MySplashScreen != null;
        }

        /// <summary>
        /// Closes the splash on its own thread, waiting for that.
        /// </summary>
        public static void CloseSplash()
        {
            Form splash = Interlocked.Exchange(ref _splash, null);
            try
            {
                splash?.Invoke((MethodInvoker)splash.Close);
            }
            catch (Exception)
            {
                // Already gone.
            }
        }

        private static void RunSplash()
        {
            try
            {
                using (var form = new Form())
                {
                    form.FormBorderStyle = FormBorderStyle.None;
                    form.StartPosition = FormStartPosition.CenterScreen;
                    form.ClientSize = new Size(360, 140);
                    form.ShowInTaskbar = false;
                    form.BackColor = AMColors.Color1();
                    form.Text = "Automation Machine";
                    form.Controls.Add(new Label
                    {
                        Dock = DockStyle.Fill,
                        TextAlign = ContentAlignment.MiddleCenter,
                        ForeColor = Color.White,
                        Font = new Font(FontFamily.GenericSansSerif, 14f),
                        Text = "Automation Machine" + Environment.NewLine + "Loading ...",
                    });

                    // Published once shown, when its handle exists for Invoke.
                    form.Shown += (sender, e) =>
                    {
                        Volatile.Write(ref _splash, form);
                        Started.Set();
                    };
                    Application.Run(form);
                }
            }
            catch (Exception)
            {
                // No display: no splash.
            }
            finally
            {
                Volatile.Write(ref _splash, null);
                Started.Set();
            }
        }
    }
}
