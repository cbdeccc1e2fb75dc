/*
 * Runs the app store window. It lists the packages from the user's targeted layers, grouped by
 * layer, lets the user check some, and installs them through AppStoreDataManager while showing
 * each package's status. When started with package ids, the form is in install mode: it preselects
 * those packages and installs them once the service answers, or, if a reboot is pending, after the
 * five-second timer sees that the reboot has cleared. LoadPackages fills the list and tests the
 * service off the UI thread; Install drives the run, and UpdateStatus writes each status back into
 * its row. _installMode is read by most handlers: while it is set, checkboxes are read-only, the
 * timer skips polling, and the start button and status label are left as Install set them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using AutomationMachine.AppStore.Data;
using AutomationMachine.UI.Common;
using AutomationMachine.UI.Entities;
using Telerik.WinControls;
using Telerik.WinControls.Data;
using Telerik.WinControls.Enumerations;
using Telerik.WinControls.UI;
using AMString = AutomationMachine.Data.AMString;

namespace AutomationMachine.AppStore
{
    public partial class MainForm : RadForm
    {
        /// <summary>
        /// Tooltips longer than this many characters are broken into several lines by
        /// AMString.BreakLongString, both for descriptions and for error messages.
        /// </summary>
        private const int MaximumSingleLineTooltipLength = 100;

        /// <summary>
        /// Replaced with a fresh instance after each successful cache update, so handlers must read
        /// the field at call time rather than keep a copy.
        /// </summary>
        private AppStoreDataManager _manager;
        /// <summary>
        /// Created in the install-mode constructor and again at the start of every Install, so
        /// Cancel always targets the current run.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Null in normal mode; LoadPackages and TimerRefreshOnTick use null to tell normal mode
        /// from install mode.
        /// </summary>
        private List<Guid> _packageIds;
        /// <summary>
        /// Set for the whole of an install run and from the start in install mode. FormClosing,
        /// EnableOrDisableStartButton, the checkbox formatting and the timer all branch on it.
        /// </summary>
        private bool _installMode;
        /// <summary>
        /// Stays false until LoadPackages has finished its connection test, so the status label
        /// keeps showing the testing message and Start stays disabled until then.
        /// </summary>
        private bool _isServiceRunning;
        /// <summary>
        /// True when install mode begins with a reboot pending. The automatic install is then
        /// deferred until a timer tick finds no reboot needed.
        /// </summary>
        private bool _waitForStartupEvent;

        /// <summary>
        /// Win32 ExitWindowsEx from user32, called only after the user accepts the log-off prompt
        /// at the end of an install.
        /// </summary>
        [DllImport("user32")]
        public static extern bool ExitWindowsEx(uint uFlags, uint dwReason);

        /// <summary>
        /// Styles are applied before the manager is built, so an error box shown during
        /// construction already uses the AM theme.
        /// </summary>
        public MainForm()
        {
            InitializeComponent();
            ApplyStyles();
            try
            {
                // Creating the manager can throw. The catch shows the message and ends the process
                // with exit code -1, because the form is useless without a manager.
                _manager = new AppStoreDataManager();
                // The refresh timer is only wired here; LoadPackages starts it once the list is
                // filled.
                timerRefresh.Interval = 5000;
                timerRefresh.Tick += TimerRefreshOnTick;
            }
            catch (Exception exception)
            {
                // The form is not visible yet, so the box is forced on top so it is not hidden
                // behind the splash screen.
                RadMessageBox.Instance.TopMost = true;
                ShowErrorMessage(exception.Message);
                Environment.Exit(-1);
            }
            finally
            {
                // Closes the splash screen whether or not construction succeeded.
                if (AMSplashScreen.MySplashScreen != null)
                {
                    AMSplashScreen.CloseSplash();
                }
            }
        }
        
        /// <summary>
        /// Install mode. The packages are preselected and installed without the user pressing
        /// Start.
        /// </summary>
        public MainForm(IEnumerable<Guid> packageIds)
            : this()
        {
            _installMode = true;
            _packageIds = packageIds.ToList();
            _cancellationTokenSource = new CancellationTokenSource();
            // If a reboot is already pending, the automatic install is deferred to the timer
            // instead of starting right after loading.
            _waitForStartupEvent = _manager.IsRebootNeeded();
        }

        /// <summary>
        /// Loads the embedded theme and sets the initial UI state. Start and Cancel stay disabled
        /// until LoadPackages and EnableOrDisableStartButton decide otherwise.
        /// </summary>
        private void ApplyStyles()
        {
            ThemeResolutionService.LoadPackageResource("AutomationMachine.AppStore.Themes.AMTheme.tssp");
            ThemeResolutionService.ApplicationThemeName = "AMTheme";
            Text = Properties.Resources.MainForm_Title;

            textBoxFilter.NullText = Properties.Resources.MainForm_ApplicationFilterNullText;
            labelStatus.Text = Properties.Resources.MainForm_SelectApplications;
            panelWaitingBar.Visible = false;
            buttonStart.Enabled = false;
            buttonCancel.Enabled = false;

            refreshControl.ForeColor = AMColors.Color1();
            refreshControl.FlatAppearance.MouseOverBackColor = AMColors.Color6();
        }

        private void MainForm_SizeChanged(object sender, EventArgs e)
        {
            // Forwards to the list's handler so the columns are rescaled when the form is resized.
            listViewPackages_SizeChanged(sender, e);
        }

        private void MainForm_Load(object sender, EventArgs e)
        {
            LoadPackages();
        }

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The confirmation is asked only in install mode with no reboot pending. Answering
            // anything but Yes keeps the form open. Other closes go through without a prompt.
            if (_installMode && !_manager.IsRebootNeeded() && RadMessageBox.Show(this, Properties.Resources.MianForm_CancelAndExitConfirmationMessage,
                Properties.Resources.MainForm_Title, MessageBoxButtons.YesNo) != DialogResult.Yes)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Rescales Name and Description so each keeps its share of the total visible width.
        /// Example: with Name 200, Description 340 and Status 50, sum is 608; at a list width of
        /// 760, Name becomes 760*200/608 = 250 and Description 760*340/608 = 425. Status keeps its
        /// fixed 50 because its min and max are both 50.
        /// </summary>
        private void listViewPackages_SizeChanged(object sender, EventArgs e)
        {
            // Before data binding there are fewer than two visible columns, and the named columns
            // looked up below may not exist yet.
            if (listViewPackages.Columns.Count(column => column.Visible) < 2)
            {
                return;
            }

            var sum = listViewPackages.Columns.Where(column => column.Visible).Sum(column => column.Width) + 18;
            var namePercentage = listViewPackages.Columns["Name"].Width/sum;
            var descriptionPercentage = listViewPackages.Columns["Description"].Width/sum;

            var nameWidth = listViewPackages.Width*namePercentage;
            var descriptionWidth = listViewPackages.Width*descriptionPercentage;

            listViewPackages.Columns["Name"].Width = nameWidth;
            listViewPackages.Columns["Description"].Width = descriptionWidth;
        }

        private void listViewPackages_ItemDataBound(object sender, ListViewItemEventArgs e)
        {
            // Only UIPackage rows get an icon, shrunk to a 16x16 thumbnail. CellFormatting later
            // copies it into the Name cell.
            var package = e.Item.DataBoundItem as UIPackage;
            if (package != null)
            {
                var icon = package.GetIcon();
                if (icon != null)
                {
                    e.Item.Image = icon.GetThumbnailImage(16, 16, null, IntPtr.Zero);
                }
            }
        }

        private void listViewPackages_CellFormatting(object sender, ListViewCellFormattingEventArgs e)
        {
            // Only detail data cells are formatted; any other element type is skipped.
            var cellElement = e.CellElement as DetailListViewDataCellElement;

            if (cellElement == null)
            {
                // Probably a group cell.
                return;
            }

            // Draws the row icon set in ItemDataBound inside the Name cell.
            if (e.CellElement.Data.Name == "Name" && cellElement.Row.Image != null)
            {
                e.CellElement.Image = cellElement.Row.Image;
            }

            if (cellElement.Data != null)
            {
                if (cellElement.Data.Name == "Description")
                {
                    cellElement.ToolTipText = AMString.BreakLongString(e.CellElement.Text, MaximumSingleLineTooltipLength);
                }
                else if (e.CellElement.Data.Name == "Status")
                {
                    // Status is shown as a centred icon with a tooltip; the text is cleared for
                    // every status except None.
                    cellElement.TextAlignment = ContentAlignment.MiddleCenter;
                    cellElement.ImageAlignment = ContentAlignment.MiddleCenter;
                    var package = cellElement.Row.DataBoundItem as UIPackage;

                    // Status is None and the row is checked in install mode: it is shown as queued
                    // ahead of the manager's own status change, so preselected rows look waiting
                    // at once.
                    if (package.Status == UIPackageStatus.None)
                    {
                        if (_installMode && cellElement.Row.CheckState == ToggleState.On)
                        {
                            cellElement.Image = Properties.Resources.waiting;
                            cellElement.Text = "";
                            cellElement.ToolTipText = Properties.Resources.MainForm_PluginStatusQueued;
                        }
                        else
                        {
                            cellElement.Text = "-";
                            cellElement.Image = null;
                            cellElement.ToolTipText = Properties.Resources.MainForm_PluginStatusNone;
                        }
                    }
                    else if (package.Status == UIPackageStatus.Queued)
                    {
                        cellElement.Image = Properties.Resources.waiting;
                        cellElement.Text = "";
                        cellElement.ToolTipText = Properties.Resources.MainForm_PluginStatusQueued;
                    }
                    else if (package.Status == UIPackageStatus.Installing)
                    {
                        cellElement.Image = Properties.Resources.loading;
                        cellElement.Text = "";
                        cellElement.ToolTipText = Properties.Resources.MainForm_PluginStatusInstalling;
                    }
                    else if (package.Status == UIPackageStatus.Installed)
                    {
                        cellElement.Image = Properties.Resources.finished;
                        cellElement.Text = "";
                        cellElement.ToolTipText = Properties.Resources.MainForm_PluginStatusInstalled;
                    }
                    else if (package.Status == UIPackageStatus.Error)
                    {
                        cellElement.Image = Properties.Resources.failed;
                        cellElement.Text = "";
                        // With an error message the tooltip reads the error title, a colon, a new
                        // line and then the message, wrapped at 100 characters; without one, only
                        // the title is shown.
                        cellElement.ToolTipText = string.IsNullOrEmpty(package.ErrorMessage)
                            ? Properties.Resources.MainForm_PluginStatusError
                            : AMString.BreakLongString(string.Format("{0}:{1}{2}",
                                Properties.Resources.MainForm_PluginStatusError, Environment.NewLine,
                                package.ErrorMessage),
                                MaximumSingleLineTooltipLength);
                    }
                    else if (package.Status == UIPackageStatus.LogOffNeeded)
                    {
                        cellElement.Image = Properties.Resources.need_log_off;
                        cellElement.Text = "";
                        cellElement.ToolTipText = Properties.Resources.MainForm_PluginStatusLogOffNeeded;
                    }
                    else if (package.Status == UIPackageStatus.RebootNeeded)
                    {
                        // Reboot-needed rows share the log-off icon and differ only in their
                        // tooltip.
                        cellElement.Image = Properties.Resources.need_log_off;
                        cellElement.Text = "";
                        cellElement.ToolTipText = Properties.Resources.MainForm_PluginStatusRebootNeeded;
                    }
                }
            }
        }

        private void listViewPackages_VisualItemFormatting(object sender, ListViewVisualItemEventArgs e)
        {

            // Checkboxes become read-only during a run, so the checked set Install works from
            // cannot change under it.
            if (_installMode)
            {
                e.VisualItem.ToggleElement.ReadOnly = true;
            }
            else
            {
                e.VisualItem.ToggleElement.ReadOnly = false;
            }

            var package = e.VisualItem.Data.DataBoundItem as UIPackage;
            if (package != null)
            {
                // Only None and Error rows can be checked, so failed packages can be retried.
                // Other statuses get a grey box, and installed rows are disabled entirely.
                e.VisualItem.ToggleElement.Enabled = (package.Status == UIPackageStatus.None ||
                    package.Status == UIPackageStatus.Error);
                e.VisualItem.ToggleElement.BackColor = e.VisualItem.ToggleElement.Enabled ? Color.White : Color.LightGray;
                e.VisualItem.Enabled = package.Status != UIPackageStatus.Installed;
            }
        }

        private void listViewPackages_ItemCheckedChanged(object sender, ListViewItemEventArgs e)
        {
            // Keeps the status label count and the Start button in step with the checked rows.
            EnableOrDisableStartButton();
        }

        /// <summary>
        /// Async void, so exceptions are caught here and shown; callers never await it. With
        /// isRefresh true, the cache update and the automatic install are skipped, which stops the
        /// reload started after a cache update from recursing.
        /// </summary>
        private async void LoadPackages(bool isRefresh = false)
        {
            try
            {
                if (_manager == null)
                {
                    return;
                }

                // Only in normal mode: a pending reboot ends the application after the message,
                // while install mode waits for the reboot instead.
                if (_packageIds == null && _manager.IsRebootNeeded())
                {
                    RadMessageBox.Show(Properties.Resources.AppStore_RebootNeeded, Properties.Resources.MainForm_Title, MessageBoxButtons.OK, RadMessageIcon.Error);
                    Environment.Exit(-1);
                }

                listViewPackages.ViewType = ListViewType.DetailsView;
                // The list is rebuilt inside BeginUpdate/EndUpdate so clearing, rebinding and
                // regrouping redraw only once.
                listViewPackages.BeginUpdate();
                listViewPackages.Items.Clear();
                var packages = new List<UIPackage>();
                foreach (var userTargetedLayer in _manager.GetUserTargetedLayers())
                {
                    foreach (var package in userTargetedLayer.Packages)
                    {
                        // Each package is wrapped with its layer and the manager's current status
                        // and service error, so rows can be grouped by layer and restore a failed
                        // state.
                        packages.Add(new UIPackage(package, userTargetedLayer)
                        {
                            Status = _manager.GetPackageStatus(package.Id),
                            ErrorMessage = _manager.GetServiceError(package.Id)
                        });
                    }
                }
                listViewPackages.DataSource = packages;

                // Columns from the fifth onward are hidden, and Id is hidden too, though Install
                // still reads it from each row.
                for (int i = 4; i < listViewPackages.Columns.Count; i++)
                {
                    listViewPackages.Columns[i].Visible = false;
                }

                listViewPackages.Columns["Id"].Visible = false;
                listViewPackages.Columns["Name"].Width = 200;
                listViewPackages.Columns["Description"].Width = 340;
                listViewPackages.Columns["Status"].Width = 50;
                listViewPackages.Columns["Status"].MinWidth = 50;
                listViewPackages.Columns["Status"].MaxWidth = 50;
                // Groups rows by layer name in ascending order; the old descriptor is cleared
                // first so groups don't pile up across reloads.
                var group = new GroupDescriptor(new[] { new SortDescriptor("UserTargetedLayerName", ListSortDirection.Ascending) });
                listViewPackages.GroupDescriptors.Clear();
                listViewPackages.GroupDescriptors.Add(group);
                listViewPackages.EndUpdate();
                // In install mode with a pending reboot, the waiting message stays up;
                // EnableOrDisableStartButton leaves it untouched because install mode returns
                // early.
                labelStatus.Text = _waitForStartupEvent ? Properties.Resources.MainForm_WaitingForStartupEvent : "";
                EnableOrDisableStartButton();
                timerRefresh.Start();

                if (_packageIds != null)
                {
                    foreach (var packageId in _packageIds)
                    {
                        // Preselects each requested id, skipping packages that are Installed or
                        // need a log-off. Ids missing from the list are ignored.
                        var listViewDataItem = listViewPackages.Items.FirstOrDefault(
                            item => ((UIPackage) item.DataBoundItem).Id == packageId
                                && ((UIPackage)item.DataBoundItem).Status != UIPackageStatus.Installed
                                && ((UIPackage)item.DataBoundItem).Status != UIPackageStatus.LogOffNeeded);
                        if (listViewDataItem != null)
                        {
                            listViewDataItem.CheckState = ToggleState.On;
                        }
                    }
                }

                labelStatus.Text = Properties.Resources.MainForm_TestingServiceConnection;
                // The service check runs off the UI thread. A failed check disables the form and
                // exits the application after the error message, without the install-mode close
                // confirmation.
                _isServiceRunning = await Task.Run(() => _manager.TestConnection());
                if (!_isServiceRunning)
                {
                    // The form is disabled so nothing can be started while the error box is up.
                    Enabled = false;
                    labelStatus.Text = "";
                    ShowErrorMessage(Properties.Resources.AppStore_ServiceIsNotRunning);
                    _installMode = false;
                    Application.Exit();
                    return;
                }

                if (!isRefresh)
                {
                    labelStatus.Text = Properties.Resources.Mainform_label_updating_cache;
                    // Only the first load refreshes the cache. A true result replaces the manager
                    // and reloads the list with isRefresh set; that reload is not awaited.
                    var result = await Task.Run(() => _manager.UpdateAmCache());
                    if (result)
                    {
                        _manager = new AppStoreDataManager();
                        LoadPackages(true);
                    }
                }

                // The refresh button is enabled only once the service has answered, which it has
                // if this line is reached.
                refreshControl.Enabled = _isServiceRunning;
                EnableOrDisableStartButton();

                // Automatic install runs only on the first load in install mode with no reboot
                // pending; otherwise the timer starts it later.
                if (_packageIds != null && !_waitForStartupEvent && !isRefresh)
                {
                    await Install();
                }
            }
            catch (Exception exception)
            {
                ShowErrorMessage(exception.Message);
            }
        }

        private void EnableOrDisableStartButton()
        {
            // In install mode the label and Start button belong to Install, so nothing is changed
            // here.
            if (_installMode)
            {
                return;
            }

            var checkedItemsCount = listViewPackages.CheckedItems.Count;

            if (checkedItemsCount > 0)
            {
                // Example: one checked row gives the singular word and three give the plural.
                // Until the service test passes, the testing message is shown and Start stays
                // disabled.
                labelStatus.Text = !_isServiceRunning
                    ? Properties.Resources.MainForm_TestingServiceConnection
                    : string.Format(Properties.Resources.MainForm_SelectedApplications, checkedItemsCount,
                        (checkedItemsCount == 1 ? Properties.Resources.MainForm_Application : Properties.Resources.MainForm_Applications));
                buttonStart.Enabled = _isServiceRunning;
            }
            else
            {
                labelStatus.Text = !_isServiceRunning
                    ? Properties.Resources.MainForm_TestingServiceConnection
                    : Properties.Resources.MainForm_SelectApplications;
                buttonStart.Enabled = false;
            }
        }

        private void textBoxFilter_TextChanged(object sender, EventArgs e)
        {
            // Old descriptors are cleared first so each keystroke replaces the filter instead of
            // adding to it. Empty text turns filtering off.
            listViewPackages.FilterDescriptors.Clear();
            if (string.IsNullOrEmpty(textBoxFilter.Text))
            {
                listViewPackages.EnableFiltering = false;
                return;
            }

            // A row is kept if the text appears in its name, its description or its layer name.
            listViewPackages.FilterDescriptors.LogicalOperator = FilterLogicalOperator.Or;
            listViewPackages.FilterDescriptors.Add("Name", FilterOperator.Contains, textBoxFilter.Text);
            listViewPackages.FilterDescriptors.Add("Description", FilterOperator.Contains, textBoxFilter.Text);
            listViewPackages.FilterDescriptors.Add("UserTargetedLayerName", FilterOperator.Contains, textBoxFilter.Text);
            listViewPackages.EnableFiltering = true;
        }

        private async Task Install()
        {
            // Set before the first await, so the timer stops polling statuses and checkboxes turn
            // read-only for the whole run.
            _installMode = true;

            try
            {
                panelWaitingBar.Visible = true;
                buttonStart.Enabled = false;
                labelStatus.Visible = false;
                buttonCancel.Enabled = true;
                waitingBar.StartWaiting();

                // Double check that the service is running.
                var canContinue = await _manager.TestConnectionAsync();
                if (!canContinue)
                {
                    throw new Exception(Properties.Resources.AppStore_ServiceIsNotRunning);
                }

                foreach (var listViewDataItem in listViewPackages.CheckedItems)
                {
                    // Checked rows show Queued at once, before the manager reports any status for
                    // them.
                    listViewDataItem["Status"] = UIPackageStatus.Queued;
                }

                // The manager receives the ids of the checked rows, read from the hidden Id
                // column. It also gets the bound list, UpdateStatus as its callback and the token
                // source Cancel uses.
                _manager.PackageIds = listViewPackages.CheckedItems.Select(item => (Guid)item["Id"]).ToList();
                _cancellationTokenSource = new CancellationTokenSource();
                // A true result from the manager leads to the log-off prompt; ExitWindowsEx is
                // called only when the user answers Yes.
                if (await _manager.Install((List<UIPackage>) listViewPackages.DataSource, UpdateStatus,
                    _cancellationTokenSource) &&
                    RadMessageBox.Show(
                        this, Properties.Resources.MainForm_LogOffNeededMessage, Properties.Resources.MainForm_Title, MessageBoxButtons.YesNo,
                        RadMessageIcon.Question) == DialogResult.Yes)
                {
                    ExitWindowsEx(0, 0);
                }

                waitingBar.StopWaiting();
                panelWaitingBar.Visible = false;
            }
            catch (Exception exception)
            {
                ShowErrorMessage(exception.Message);
            }
            finally
            {
                // A pending reboot stops the timer, so statuses are no longer polled, and the
                // Start button is not re-enabled below.
                var isRebootNeeded = _manager.IsRebootNeeded();
                if (isRebootNeeded)
                {
                    timerRefresh.Stop();
                }

                // Cleared on success, failure and cancellation alike, so checkboxes and polling
                // come back after any run.
                _installMode = false;
                buttonCancel.Enabled = false;

                // Cleanup UI. Sometime stop waiting doesn't work.
                waitingBar.StopWaiting();
                panelWaitingBar.Visible = false;
                labelStatus.Visible = true;

                if (!isRebootNeeded)
                {
                    EnableOrDisableStartButton();
                }
            }
        }

        private async void buttonStart_Click(object sender, EventArgs e)
        {
            await Install();
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            // Asks for confirmation first; the button is then disabled so the same run cannot be
            // cancelled twice.
            if (_cancellationTokenSource != null && RadMessageBox.Show("Are you sure you want to cancel?",
                    Properties.Resources.MainForm_Title, MessageBoxButtons.YesNo, RadMessageIcon.Question) == DialogResult.Yes)
            {
                buttonCancel.Enabled = false;
                _cancellationTokenSource.Cancel();
            }
        }

        internal void ShowErrorMessage(string message)
        {
            // The parent is this form if it is visible, otherwise the splash screen, otherwise
            // null.
            var parentForm = GetParent() as Form;

            ShowErrorMessage(parentForm, message);
        }

        delegate void ShowErrorMessageCallback(Form parentForm, string message);

        internal void ShowErrorMessage(Form parentForm, string message)
        {
            // Called from a worker thread, the call is sent to the parent's UI thread with Invoke
            // and comes back into this method there.
            if (parentForm != null && parentForm.InvokeRequired)
            {
                var errorMessageCallback = new ShowErrorMessageCallback(ShowErrorMessage);            
                parentForm.Invoke(errorMessageCallback, new object[] { parentForm, message });
            }
            else
            {
                // The contact-administrator text is appended to every error message.
                RadMessageBox.Show(parentForm, message + Properties.Resources.AppStore_ContactAdministratorMessage,
                    Properties.Resources.MainForm_Title, MessageBoxButtons.OK, RadMessageIcon.Error);
            }
        }

        /// <summary>
        /// Callback the manager invokes with a package id. It marshals to the UI thread if needed,
        /// then copies the package's current Status into the Status cell so the row is redrawn.
        /// </summary>
        private void UpdateStatus(Guid packageId)
        {
            if (listViewPackages.InvokeRequired)
            {
                var invokeMethod = new AppStoreDataManager.UpdateStatus(UpdateStatus);
                Invoke(invokeMethod, new object[] { packageId });
            }
            else
            {
                var package = listViewPackages.Items.FirstOrDefault(item => ((UIPackage)item.DataBoundItem).Id == packageId);
                if (package != null)
                {
                    var status = ((UIPackage)package.DataBoundItem).Status;
                    package["Status"] = status;
                    // Installed rows are unchecked and disabled so they drop out of CheckedItems
                    // and are not sent in a later run.
                    if (status == UIPackageStatus.Installed)
                    {
                        package.CheckState = ToggleState.Off;
                        package.Enabled = false;
                    }
                }
            }
        }

        /// <summary>
        /// Runs on the UI thread through the timer. Statuses marked RebootNeeded are kept and not
        /// polled again.
        /// </summary>
        private void UpdateStatuses()
        {
            // The list is bound to a List<UIPackage> in LoadPackages; before that the cast yields
            // null and nothing is polled.
            var packages = listViewPackages.DataSource as List<UIPackage>;
            if (packages != null)
            {
                foreach (var package in packages)
                {
                    if (package.Status != UIPackageStatus.RebootNeeded)
                    {
                        package.Status = _manager.GetPackageStatus(package.Id);
                        // UpdateStatus is called on the UI thread here, so it updates the row
                        // directly.
                        UpdateStatus(package.Id);
                    }
                }
            }
        }

        /// <summary>
        /// Every 5 seconds statuses are refreshed, except in install mode, where Install owns them.
        /// In install mode with a pending reboot, it also checks whether the reboot has happened
        /// and then starts the deferred install.
        /// </summary>
        private async void TimerRefreshOnTick(object sender, EventArgs eventArgs)
        {
            if (!_installMode)
            {
                UpdateStatuses();
            }
            // Checked on every tick, including during a run. The reboot query runs off the UI
            // thread.
            if (_waitForStartupEvent && _packageIds != null)
            {
                if (!await Task.Run(() => _manager.IsRebootNeeded()))
                {
                    labelStatus.Text = "";
                    // Cleared before awaiting Install, so later ticks during the run don't start a
                    // second install.
                    _waitForStartupEvent = false;
                    await Install();
                }
                else
                {
                    labelStatus.Text = Properties.Resources.MainForm_WaitingForStartupEvent;
                }
            }
        }

        private IWin32Window GetParent()
        {
            IWin32Window parent = null;

            // The form itself is used only while it is shown and not disposed; otherwise errors
            // fall back to the splash screen or to no owner.
            if (Visible && !IsDisposed)
            {
                parent = this;
            }
            else if (AMSplashScreen.MySplashScreen != null)
            {
                parent = AMSplashScreen.MySplashScreen;
            }

            return parent;
        }

        /// <summary>
        /// Refreshes the cache on demand. On success the manager is rebuilt and LoadPackages(true)
        /// reloads the list without another cache update or an automatic install.
        /// </summary>
        private async void refreshControl_Click(object sender, EventArgs e)
        {
            try
            {
                refreshControl.Enabled = false;
                buttonStart.Enabled = false;
                labelStatus.Text = Properties.Resources.Mainform_label_updating_cache;
                var result = await Task.Run(() => _manager.UpdateAmCache());
                if (result)
                {
                    _manager = new AppStoreDataManager();
                    LoadPackages(true);
                }
                else
                {
                    labelStatus.Text = Properties.Resources.Mainform_label_update_cache_failed;
                }
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message);
            }
            finally
            {
                // Both buttons are re-enabled on every outcome, including failure.
                refreshControl.Enabled = true;
                buttonStart.Enabled = true;
            }
        }
    }
}
