using System.ComponentModel;
using System.Windows.Forms;

namespace MSI_util
{
    partial class FormMain
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormMain));
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.RefreshButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.ApplyButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.StatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.gridDevices = new System.Windows.Forms.DataGridView();
            this.timerDevices = new System.Windows.Forms.Timer(this.components);
            this.clmnName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.clmnIRQ = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.clmnMsiSupported = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.clmnLimit = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.clmnMaxLimit = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.clmnModes = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.clmnPriority = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.toolStrip1.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridDevices)).BeginInit();
            this.SuspendLayout();
            // 
            // toolStrip1
            // 
            this.toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.RefreshButton,
            this.toolStripSeparator1,
            this.ApplyButton,
            this.toolStripSeparator2});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.toolStrip1.ShowItemToolTips = false;
            this.toolStrip1.Size = new System.Drawing.Size(1008, 25);
            this.toolStrip1.TabIndex = 0;
            // 
            // RefreshButton
            // 
            this.RefreshButton.AutoToolTip = false;
            this.RefreshButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.RefreshButton.Image = ((System.Drawing.Image)(resources.GetObject("RefreshButton.Image")));
            this.RefreshButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.RefreshButton.Name = "RefreshButton";
            this.RefreshButton.Size = new System.Drawing.Size(50, 22);
            this.RefreshButton.Text = "Refresh";
            this.RefreshButton.Click += new System.EventHandler(this.RefreshButton_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
            // 
            // ApplyButton
            // 
            this.ApplyButton.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.ApplyButton.AutoToolTip = false;
            this.ApplyButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.ApplyButton.Enabled = false;
            this.ApplyButton.Image = ((System.Drawing.Image)(resources.GetObject("ApplyButton.Image")));
            this.ApplyButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.ApplyButton.Name = "ApplyButton";
            this.ApplyButton.Size = new System.Drawing.Size(42, 22);
            this.ApplyButton.Text = "Apply";
            this.ApplyButton.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.ApplyButton.Click += new System.EventHandler(this.ApplyButton_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 25);
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.StatusLabel});
            this.statusStrip1.Location = new System.Drawing.Point(0, 707);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(1008, 22);
            this.statusStrip1.TabIndex = 1;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // StatusLabel
            // 
            this.StatusLabel.AutoToolTip = true;
            this.StatusLabel.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.StatusLabel.Name = "StatusLabel";
            this.StatusLabel.Size = new System.Drawing.Size(993, 17);
            this.StatusLabel.Spring = true;
            // 
            // gridDevices
            // 
            this.gridDevices.AllowUserToAddRows = false;
            this.gridDevices.AllowUserToDeleteRows = false;
            this.gridDevices.AllowUserToResizeColumns = false;
            this.gridDevices.AllowUserToResizeRows = false;
            this.gridDevices.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            this.gridDevices.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.clmnName,
            this.clmnIRQ,
            this.clmnMsiSupported,
            this.clmnLimit,
            this.clmnMaxLimit,
            this.clmnModes,
            this.clmnPriority});
            this.gridDevices.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridDevices.EditMode = System.Windows.Forms.DataGridViewEditMode.EditOnEnter;
            this.gridDevices.Location = new System.Drawing.Point(0, 25);
            this.gridDevices.MultiSelect = false;
            this.gridDevices.Name = "gridDevices";
            this.gridDevices.RowHeadersVisible = false;
            this.gridDevices.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
            this.gridDevices.ShowEditingIcon = false;
            this.gridDevices.ShowRowErrors = false;
            this.gridDevices.Size = new System.Drawing.Size(1008, 682);
            this.gridDevices.TabIndex = 2;
            this.gridDevices.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.gridDevices_CellContentClick);
            this.gridDevices.CellBeginEdit += new System.Windows.Forms.DataGridViewCellCancelEventHandler(this.gridDevices_CellBeginEdit);
            this.gridDevices.CurrentCellDirtyStateChanged += new System.EventHandler(this.gridDevices_CurrentCellDirtyStateChanged);
            this.gridDevices.DataError += new System.Windows.Forms.DataGridViewDataErrorEventHandler(this.gridDevices_DataError);
            this.gridDevices.RowEnter += new System.Windows.Forms.DataGridViewCellEventHandler(this.gridDevices_RowEnter);
            // 
            // clmnName
            // 
            this.clmnName.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.clmnName.DataPropertyName = "Name";
            this.clmnName.HeaderText = "name";
            this.clmnName.Name = "clmnName";
            this.clmnName.ReadOnly = true;
            this.clmnName.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.clmnName.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // clmnIRQ
            // 
            this.clmnIRQ.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            this.clmnIRQ.DataPropertyName = "Irq";
            this.clmnIRQ.HeaderText = "irq";
            this.clmnIRQ.Name = "clmnIRQ";
            this.clmnIRQ.ReadOnly = true;
            this.clmnIRQ.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.clmnIRQ.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.clmnIRQ.ToolTipText = "This column shows the actual IRQ for the device. Negative value means MSI mode.";
            this.clmnIRQ.Width = 24;
            // 
            // clmnMsiSupported
            // 
            this.clmnMsiSupported.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.ColumnHeader;
            this.clmnMsiSupported.DataPropertyName = "Msi";
            this.clmnMsiSupported.HeaderText = "msi";
            this.clmnMsiSupported.Name = "clmnMsiSupported";
            this.clmnMsiSupported.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.clmnMsiSupported.ToolTipText = "In this column you can switch the MSI mode on/off. (Registry setting.)";
            this.clmnMsiSupported.Width = 28;
            // 
            // clmnLimit
            // 
            this.clmnLimit.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            this.clmnLimit.DataPropertyName = "Limit";
            this.clmnLimit.HeaderText = "limit";
            this.clmnLimit.Name = "clmnLimit";
            this.clmnLimit.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.clmnLimit.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.clmnLimit.ToolTipText = "In this column you can edit the current limit of message interrupts for the device" +
    ". (Registry setting.)";
            this.clmnLimit.Width = 30;
            // 
            // clmnMaxLimit
            // 
            this.clmnMaxLimit.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            this.clmnMaxLimit.DataPropertyName = "MaxLimit";
            this.clmnMaxLimit.HeaderText = "max limit";
            this.clmnMaxLimit.Name = "clmnMaxLimit";
            this.clmnMaxLimit.ReadOnly = true;
            this.clmnMaxLimit.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.clmnMaxLimit.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.clmnMaxLimit.ToolTipText = "This column shows the maximum number of message interrupts a device supports in h" +
    "ardware.";
            this.clmnMaxLimit.Width = 52;
            // 
            // clmnModes
            // 
            this.clmnModes.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            this.clmnModes.DataPropertyName = "SupportedModes";
            this.clmnModes.HeaderText = "supported modes";
            this.clmnModes.Name = "clmnModes";
            this.clmnModes.ReadOnly = true;
            this.clmnModes.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.clmnModes.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.clmnModes.ToolTipText = "This column shows the modes of interrupts a device supports in hardware";
            this.clmnModes.Width = 94;
            // 
            // clmnPriority
            // 
            this.clmnPriority.CellTemplate = new DevicePriorityCell();
            this.clmnPriority.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            this.clmnPriority.DisplayStyle = System.Windows.Forms.DataGridViewComboBoxDisplayStyle.ComboBox;
            this.clmnPriority.HeaderText = "interrupt priority";
            this.clmnPriority.Name = "clmnPriority";
            this.clmnPriority.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.clmnPriority.Width = 84;
            // 
            // FormMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1008, 729);
            this.Controls.Add(this.gridDevices);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.toolStrip1);
            this.DoubleBuffered = true;
            this.Name = "FormMain";
            this.Text = "MSI mode utility";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FormMain_FormClosed);
            this.Load += new System.EventHandler(this.FormMain_Load);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridDevices)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private BindingList<PciDevice> lstDevices = new BindingList<PciDevice>();
        private ToolStrip toolStrip1;
        private ToolStripButton RefreshButton;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripButton ApplyButton;
        private ToolStripSeparator toolStripSeparator2;
        private StatusStrip statusStrip1;
        private ToolStripStatusLabel StatusLabel;
        private DataGridView gridDevices;
        private Timer timerDevices;
        private DataGridViewTextBoxColumn clmnName;
        private DataGridViewTextBoxColumn clmnIRQ;
        private DataGridViewCheckBoxColumn clmnMsiSupported;
        private DataGridViewTextBoxColumn clmnLimit;
        private DataGridViewTextBoxColumn clmnMaxLimit;
        private DataGridViewTextBoxColumn clmnModes;
        private DataGridViewComboBoxColumn clmnPriority;
    }
}
