namespace AutomationMachine.AppStore
{
    partial class MainForm
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Panel panelTop;
        private Telerik.WinControls.UI.RadLabel radLabelLogo;
        private System.Windows.Forms.Panel panelMain;
        private System.Windows.Forms.Panel panelButtons;
        private System.Windows.Forms.Panel panelFilter;
        private Telerik.WinControls.UI.RadTextBox textBoxFilter;
        private Telerik.WinControls.UI.RadListView listViewPackages;
        private System.Windows.Forms.Panel panelStatus;
        private System.Windows.Forms.Label labelStatus;
        private Telerik.WinControls.UI.RadButton buttonCancel;
        private Telerik.WinControls.UI.RadButton buttonStart;
        private System.Windows.Forms.Panel panelWaitingBar;
        private Telerik.WinControls.UI.RadWaitingBar waitingBar;
        private System.Windows.Forms.Timer timerRefresh;
        private System.Windows.Forms.Button refreshControl;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.panelTop = new System.Windows.Forms.Panel();
            this.refreshControl = new System.Windows.Forms.Button();
            this.radLabelLogo = new Telerik.WinControls.UI.RadLabel();
            this.panelMain = new System.Windows.Forms.Panel();
            this.listViewPackages = new Telerik.WinControls.UI.RadListView();
            this.panelButtons = new System.Windows.Forms.Panel();
            this.buttonCancel = new Telerik.WinControls.UI.RadButton();
            this.buttonStart = new Telerik.WinControls.UI.RadButton();
            this.panelFilter = new System.Windows.Forms.Panel();
            this.textBoxFilter = new Telerik.WinControls.UI.RadTextBox();
            this.panelStatus = new System.Windows.Forms.Panel();
            this.panelWaitingBar = new System.Windows.Forms.Panel();
            this.waitingBar = new Telerik.WinControls.UI.RadWaitingBar();
            this.labelStatus = new System.Windows.Forms.Label();
            this.timerRefresh = new System.Windows.Forms.Timer(this.components);
            this.panelTop.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.radLabelLogo)).BeginInit();
            this.panelMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.listViewPackages)).BeginInit();
            this.panelButtons.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.buttonCancel)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.buttonStart)).BeginInit();
            this.panelFilter.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxFilter)).BeginInit();
            this.panelStatus.SuspendLayout();
            this.panelWaitingBar.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.waitingBar)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            this.SuspendLayout();
            // 
            // panelTop
            // 
            this.panelTop.BackColor = System.Drawing.Color.FromArgb(43, 87, 154);
            this.panelTop.Controls.Add(this.refreshControl);
            this.panelTop.Controls.Add(this.radLabelLogo);
            this.panelTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelTop.Location = new System.Drawing.Point(5, 5);
            this.panelTop.Name = "panelTop";
            this.panelTop.Size = new System.Drawing.Size(612, 75);
            this.panelTop.TabIndex = 0;
            // 
            // refreshControl
            // 
            this.refreshControl.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.refreshControl.Enabled = false;
            this.refreshControl.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.refreshControl.ForeColor = System.Drawing.Color.FromArgb(43, 87, 154);
            this.refreshControl.Image = Properties.Resources.refresh;
            this.refreshControl.Location = new System.Drawing.Point(560, 10);
            this.refreshControl.Name = "refreshControl";
            this.refreshControl.Size = new System.Drawing.Size(54, 54);
            this.refreshControl.TabIndex = 11;
            this.refreshControl.UseVisualStyleBackColor = true;
            this.refreshControl.Click += new System.EventHandler(this.refreshControl_Click);
            // 
            // radLabelLogo
            // 
            this.radLabelLogo.AutoSize = false;
            this.radLabelLogo.BackColor = System.Drawing.Color.Transparent;
            this.radLabelLogo.Dock = System.Windows.Forms.DockStyle.Left;
            this.radLabelLogo.Image = Properties.Resources.app_store_logo;
            this.radLabelLogo.Location = new System.Drawing.Point(0, 0);
            this.radLabelLogo.Name = "radLabelLogo";
            this.radLabelLogo.Padding = new System.Windows.Forms.Padding(5);
            this.radLabelLogo.Size = new System.Drawing.Size(185, 75);
            this.radLabelLogo.TabIndex = 1;
            this.radLabelLogo.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            // 
            // panelMain
            // 
            this.panelMain.BackColor = System.Drawing.Color.White;
            this.panelMain.Controls.Add(this.listViewPackages);
            this.panelMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelMain.Location = new System.Drawing.Point(5, 109);
            this.panelMain.Name = "panelMain";
            this.panelMain.Size = new System.Drawing.Size(612, 302);
            this.panelMain.TabIndex = 2;
            // 
            // listViewPackages
            // 
            this.listViewPackages.AllowEdit = false;
            this.listViewPackages.AllowRemove = false;
            this.listViewPackages.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listViewPackages.EnableCodedUITests = true;
            this.listViewPackages.EnableGrouping = true;
            this.listViewPackages.ItemSpacing = -1;
            this.listViewPackages.Location = new System.Drawing.Point(0, 0);
            this.listViewPackages.Name = "listViewPackages";
            this.listViewPackages.ShowCheckBoxes = true;
            this.listViewPackages.ShowGroups = true;
            this.listViewPackages.Size = new System.Drawing.Size(612, 302);
            this.listViewPackages.TabIndex = 0;
            this.listViewPackages.Text = "radListViewPackages";
            this.listViewPackages.ViewType = Telerik.WinControls.UI.ListViewType.DetailsView;
            this.listViewPackages.ItemCheckedChanged += new Telerik.WinControls.UI.ListViewItemEventHandler(this.listViewPackages_ItemCheckedChanged);
            this.listViewPackages.VisualItemFormatting += new Telerik.WinControls.UI.ListViewVisualItemEventHandler(this.listViewPackages_VisualItemFormatting);
            this.listViewPackages.CellFormatting += new Telerik.WinControls.UI.ListViewCellFormattingEventHandler(this.listViewPackages_CellFormatting);
            this.listViewPackages.ItemDataBound += new Telerik.WinControls.UI.ListViewItemEventHandler(this.listViewPackages_ItemDataBound);
            this.listViewPackages.SizeChanged += new System.EventHandler(this.listViewPackages_SizeChanged);
            // 
            // panelButtons
            // 
            this.panelButtons.BackColor = System.Drawing.Color.Transparent;
            this.panelButtons.Controls.Add(this.buttonCancel);
            this.panelButtons.Controls.Add(this.buttonStart);
            this.panelButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelButtons.Location = new System.Drawing.Point(5, 436);
            this.panelButtons.Name = "panelButtons";
            this.panelButtons.Size = new System.Drawing.Size(612, 37);
            this.panelButtons.TabIndex = 3;
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.buttonCancel.Location = new System.Drawing.Point(537, 9);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 24);
            this.buttonCancel.TabIndex = 1;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // buttonStart
            // 
            this.buttonStart.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.buttonStart.Location = new System.Drawing.Point(445, 9);
            this.buttonStart.Name = "buttonStart";
            this.buttonStart.Size = new System.Drawing.Size(75, 24);
            this.buttonStart.TabIndex = 0;
            this.buttonStart.Text = "Start";
            this.buttonStart.Click += new System.EventHandler(this.buttonStart_Click);
            // 
            // panelFilter
            // 
            this.panelFilter.Controls.Add(this.textBoxFilter);
            this.panelFilter.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelFilter.Location = new System.Drawing.Point(5, 80);
            this.panelFilter.Name = "panelFilter";
            this.panelFilter.Size = new System.Drawing.Size(612, 29);
            this.panelFilter.TabIndex = 4;
            // 
            // textBoxFilter
            // 
            this.textBoxFilter.Dock = System.Windows.Forms.DockStyle.Top;
            this.textBoxFilter.Location = new System.Drawing.Point(0, 0);
            this.textBoxFilter.Name = "textBoxFilter";
            this.textBoxFilter.Size = new System.Drawing.Size(612, 20);
            this.textBoxFilter.TabIndex = 2;
            this.textBoxFilter.TextChanged += new System.EventHandler(this.textBoxFilter_TextChanged);
            // 
            // panelStatus
            // 
            this.panelStatus.BackColor = System.Drawing.Color.Transparent;
            this.panelStatus.Controls.Add(this.panelWaitingBar);
            this.panelStatus.Controls.Add(this.labelStatus);
            this.panelStatus.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelStatus.Location = new System.Drawing.Point(5, 411);
            this.panelStatus.Name = "panelStatus";
            this.panelStatus.Size = new System.Drawing.Size(612, 25);
            this.panelStatus.TabIndex = 5;
            // 
            // panelWaitingBar
            // 
            this.panelWaitingBar.Controls.Add(this.waitingBar);
            this.panelWaitingBar.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelWaitingBar.Location = new System.Drawing.Point(0, 0);
            this.panelWaitingBar.Name = "panelWaitingBar";
            this.panelWaitingBar.Padding = new System.Windows.Forms.Padding(0, 2, 0, 0);
            this.panelWaitingBar.Size = new System.Drawing.Size(612, 10);
            this.panelWaitingBar.TabIndex = 1;
            // 
            // waitingBar
            // 
            this.waitingBar.Dock = System.Windows.Forms.DockStyle.Top;
            this.waitingBar.Location = new System.Drawing.Point(0, 2);
            this.waitingBar.Name = "waitingBar";
            this.waitingBar.Size = new System.Drawing.Size(612, 5);
            this.waitingBar.TabIndex = 2;
            this.waitingBar.Text = "radWaitingBar1";
            this.waitingBar.WaitingIndicatorSize = new System.Drawing.Size(100, 14);
            // 
            // labelStatus
            // 
            this.labelStatus.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelStatus.ForeColor = System.Drawing.Color.White;
            this.labelStatus.Location = new System.Drawing.Point(0, 0);
            this.labelStatus.Name = "labelStatus";
            this.labelStatus.Padding = new System.Windows.Forms.Padding(0, 7, 0, 0);
            this.labelStatus.Size = new System.Drawing.Size(612, 25);
            this.labelStatus.TabIndex = 0;
            this.labelStatus.Text = "0 apps selected";
            this.labelStatus.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(43, 87, 154);
            this.ClientSize = new System.Drawing.Size(622, 478);
            this.Controls.Add(this.panelMain);
            this.Controls.Add(this.panelStatus);
            this.Controls.Add(this.panelFilter);
            this.Controls.Add(this.panelButtons);
            this.Controls.Add(this.panelTop);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new System.Drawing.Size(600, 400);
            this.Name = "MainForm";
            this.Padding = new System.Windows.Forms.Padding(5);
            this.RootElement.ApplyShapeToControl = true;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Example AM 2016";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.SizeChanged += new System.EventHandler(this.MainForm_SizeChanged);
            this.panelTop.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.radLabelLogo)).EndInit();
            this.panelMain.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.listViewPackages)).EndInit();
            this.panelButtons.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.buttonCancel)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.buttonStart)).EndInit();
            this.panelFilter.ResumeLayout(false);
            this.panelFilter.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxFilter)).EndInit();
            this.panelStatus.ResumeLayout(false);
            this.panelWaitingBar.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.waitingBar)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
