using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using AutomationMachine.AppStore.Data;
using Telerik.WinControls.UI;

namespace AutomationMachine.AppStore.Tests
{
    /// <summary>
    /// The one thread that does the WinForms work of the whole run, in order. Mono posts every await
    /// continuation through one control made by the first thread that makes a control, so that
    /// thread must outlive every form.
    /// </summary>
    internal static class UiThread
    {
        private static readonly BlockingCollection<Action> Work = new BlockingCollection<Action>();
        private static readonly ConcurrentQueue<Exception> Errors = new ConcurrentQueue<Exception>();
        private static readonly Task<Control> Marshaller;

        static UiThread()
        {
            var thread = new Thread(() =>
            {
                foreach (Action work in Work.GetConsumingEnumerable())
                {
                    work();
                }
            });
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // The first work of the thread, before any program; not waited for here, as the thread
            // can use this class only once this constructor is done.
            Marshaller = Start(() =>
            {
                RuntimeHelpers.RunClassConstructor(typeof(WindowsFormsSynchronizationContext).TypeHandle);
                // An exception escaping a handler is kept for the test instead of opening Mono's dialog.
                Application.ThreadException += (sender, e) => Errors.Enqueue(e.Exception);
                var control = new Control();
                // Invoke needs the handle, made here, on this thread.
                _ = control.Handle;
                return control;
            });
        }

        internal static Task<T> Start<T>(Func<T> work)
        {
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Work.Add(() =>
            {
                try
                {
                    done.SetResult(work());
                }
                catch (Exception exception)
                {
                    done.SetException(exception);
                }
            });
            return done.Task;
        }

        /// <summary>
        /// Runs the function on the UI thread while a message loop runs there.
        /// </summary>
        internal static T Invoke<T>(Func<T> function)
        {
            Control marshaller = Marshaller.Result;
            IAsyncResult result = marshaller.BeginInvoke(function);
            if (!result.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(30)))
            {
                throw new TimeoutException("The UI thread does not answer.");
            }

            return (T)marshaller.EndInvoke(result);
        }

        internal static List<Exception> TakeErrors()
        {
            var errors = new List<Exception>();
            while (Errors.TryDequeue(out Exception error))
            {
                errors.Add(error);
            }

            return errors;
        }
    }

    /// <summary>
    /// The program started through Program.Main on the UI thread, as a user starts it, ready once its
    /// list is loaded and its start-up cache update done; closed on Dispose.
    /// </summary>
    internal sealed class RunningProgram : IDisposable
    {
        private static readonly MethodInfo Main = typeof(MainForm).Assembly.GetType("AutomationMachine.AppStore.Program")
            .GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);

        private readonly Task<object> _run;
        private MainForm _form;

        internal RunningProgram(params string[] arguments)
        {
            _run = Start(arguments);
            try
            {
                WaitUntil(() => (_form = UiThread.Invoke(() => Application.OpenForms.OfType<MainForm>().FirstOrDefault())) != null, "the main window");
                WaitFor(form => Field<Button>(form, "refreshControl").Enabled, "the list to load and the cache to update");
                // The reload after the cache update still tests the connection; let it end.
                Thread.Sleep(1000);
            }
            catch (Exception)
            {
                CloseAll(_run);
                throw;
            }
        }

        /// <summary>
        /// Starts Program.Main on the UI thread; the task ends when Main returns.
        /// </summary>
        internal static Task<object> Start(params string[] arguments)
        {
            return UiThread.Start(() => Main.Invoke(null, new object[] { arguments }));
        }

        /// <summary>
        /// Waits for the message box that the program shows, answers it, and returns its buttons and
        /// text ("[Yes No] text"). It waits off the UI thread, which runs the box.
        /// </summary>
        internal static string AnswerBox(DialogResult answer)
        {
            Form box = null;
            WaitUntil(() => (box = UiThread.Invoke(() => Application.OpenForms.Cast<Form>().FirstOrDefault(IsBox))) != null, "a message box");
            return UiThread.Invoke(() =>
            {
                string shown = "[" + string.Join(" ", box.Controls.OfType<Button>().Select(button => button.Text)) + "] " + Field<string>(box, "msgbox_text");
                box.DialogResult = answer;
                box.Close();
                return shown;
            });
        }

        internal static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        internal static RadListView PackageList(MainForm form)
        {
            return Field<RadListView>(form, "listViewPackages");
        }

        internal static ListViewDataItem Item(MainForm form, string packageId)
        {
            return PackageList(form).Items.Single(item => ((UIPackage)item.DataBoundItem).Id == new Guid(packageId));
        }

        internal static string StatusText(MainForm form)
        {
            return Field<Label>(form, "labelStatus").Text;
        }

        internal T Read<T>(Func<MainForm, T> read)
        {
            return UiThread.Invoke(() => read(_form));
        }

        internal void Do(Action<MainForm> action)
        {
            Read(form =>
            {
                action(form);
                return true;
            });
        }

        internal List<UIPackage> Packages()
        {
            return Read(form => PackageList(form).Items.Select(item => (UIPackage)item.DataBoundItem).ToList());
        }

        internal List<Guid> CheckedIds()
        {
            return Read(form => PackageList(form).CheckedItems.Select(item => ((UIPackage)item.DataBoundItem).Id).OrderBy(id => id).ToList());
        }

        internal void WaitFor(Func<MainForm, bool> condition, string what)
        {
            WaitUntil(() => Read(condition), what);
        }

        internal void StopPoll()
        {
            Do(form => Field<System.Windows.Forms.Timer>(form, "timerRefresh").Stop());
        }

        /// <summary>
        /// Closes the window as the user does; a box that this opens is left to AnswerBox.
        /// </summary>
        internal void CloseWindow()
        {
            _form.BeginInvoke((Action)_form.Close);
        }

        internal bool Ended(int seconds)
        {
            return _run.Wait(TimeSpan.FromSeconds(seconds));
        }

        public void Dispose()
        {
            if (!_run.IsCompleted)
            {
                // No status poll may be under way while the form closes.
                StopPoll();
                Thread.Sleep(500);
                CloseWindow();
            }

            if (!Ended(30))
            {
                CloseAll(_run);
                throw new TimeoutException("The program did not end.");
            }

            List<Exception> errors = UiThread.TakeErrors();
            if (errors.Count > 0)
            {
                throw new AggregateException("Unhandled exceptions on the UI thread.", errors);
            }
        }

        private static void WaitUntil(Func<bool> condition, string what)
        {
            for (var timeout = Stopwatch.StartNew(); !condition(); Thread.Sleep(100))
            {
                if (timeout.Elapsed > TimeSpan.FromSeconds(30))
                {
                    throw new TimeoutException("Timed out waiting for " + what + ".");
                }
            }
        }

        /// <summary>
        /// After a failure: closes every window, message boxes included (answered Yes), so the next test can run.
        /// </summary>
        internal static void CloseAll(IAsyncResult run)
        {
            for (int i = 0; i < 3 && !run.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(5)); i++)
            {
                UiThread.Invoke(() => Application.OpenForms.Cast<Form>().Where(form => !form.InvokeRequired).ToList()).ForEach(form => form.BeginInvoke((Action)(() =>
                {
                    if (IsBox(form))
                    {
                        form.DialogResult = DialogResult.Yes;
                    }

                    form.Close();
                })));
            }
        }

        // An answered box may still be listed for a moment; it has its DialogResult.
        private static bool IsBox(Form form)
        {
            return form.GetType().Name == "MessageBoxForm" && !form.InvokeRequired && form.DialogResult == DialogResult.None;
        }
    }
}
