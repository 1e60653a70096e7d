/*
 * Lists PCI device instances from the registry that have an Interrupt Management key, shows them
 * in a grid bound to lstDevices, and writes edited devices back when Apply is pressed. Load only
 * sets up the columns and starts a timer. The first tick stops the timer, disables Refresh, runs
 * ReadDevices, then enables Refresh again. Each listed PciDevice raises PropertyChanged to
 * OnChanges, which enables Apply. Refresh and form close both run CleanUp, which unsubscribes and
 * closes every device and empties the list, so each scan fills an empty list.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.Win32;

namespace MSI_util
{
    public partial class FormMain : Form
    {
        // ---------------------------------------------------------------------
        #region FormMain
        // ---------------------------------------------------------------------
        public FormMain()
        {
            InitializeComponent();
        }

        private void FormMain_Load(object sender, EventArgs e)
        {
            // Columns come only from the designer; with auto-generation on, binding to PciDevice
            // would add a column for each public property.
            gridDevices.AutoGenerateColumns = false;
            // The max limit and supported modes columns are hidden whenever PciDevice.WmiAvailable
            // is false.
            clmnMaxLimit.Visible = clmnModes.Visible = PciDevice.WmiAvailable;

            // Each DEVICE_IRQ_PRIORITY value (0 to 3) is paired with a display name. ValueMember
            // stores the int in the device's Priority property, and DisplayMember shows the name,
            // so a device whose Priority is 2 shows "Normal".
            clmnPriority.DataSource = new [] {
                new DevicePriority(){ Value=(int)InterruptCtl.DEVICE_IRQ_PRIORITY.IrqPriorityUndefined, Name="Undefined"},
                new DevicePriority(){ Value=(int)InterruptCtl.DEVICE_IRQ_PRIORITY.IrqPriorityLow, Name="Low"},
                new DevicePriority(){ Value=(int)InterruptCtl.DEVICE_IRQ_PRIORITY.IrqPriorityNormal, Name="Normal"},
                new DevicePriority(){ Value=(int)InterruptCtl.DEVICE_IRQ_PRIORITY.IrqPriorityHigh, Name="High"}
                };
            clmnPriority.DataPropertyName = "Priority";
            clmnPriority.ValueMember = "Value";
            clmnPriority.DisplayMember = "Name";
            // Mono binds a column only when the grid's DataSource is set, so that comes last.
            gridDevices.DataSource = this.lstDevices;

            clmnPriority.ToolTipText = "In this column you can switch the priority the system should give to device's interrupts:\r\n"
                + " Undefined - device does not require any particular priority for its interrupts;\r\n"
                + " Low - device requires interrupts of low priority (device tolerates higher-than-normal latency);\r\n"
                + " Normal - device requires interrupts of normal priority;\r\n"
                + " High - device requires interrupts of high priority (devices requires low latency).";

            // Read from registry
            timerDevices.Tick += new EventHandler(TimerEventProcessor);
            // The scan runs on the first tick, after Load has returned, using the timer's default
            // interval because the designer sets none.
            timerDevices.Enabled = true;
        }

        private void FormMain_FormClosed(object sender, FormClosedEventArgs e)
        {
            CleanUp();
        }

        /// <summary>
        /// The timer is disabled so the scan runs once for each time it is enabled. Refresh is
        /// turned off during the scan. Any exception from ReadDevices is shown in a message box;
        /// devices added before the failure stay in the list, and Refresh comes back either way.
        /// </summary>
        private void TimerEventProcessor(Object myObject, EventArgs myEventArgs)
        {
            gridDevices.Focus();
            this.RefreshButton.Enabled = false;
            this.timerDevices.Enabled = false;

            try
            {
                UseWaitCursor = true;
                StatusLabel.Text = "Parsing registry keys...";

                ReadDevices();
            }
            catch(Exception ex)
            {
                MessageBox.Show(this, ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            this.RefreshButton.Enabled = true;
            this.UseWaitCursor = false;
        }
        #endregion

        // ---------------------------------------------------------------------
        #region UI events handlers

        private void RefreshButton_Click(object sender, EventArgs e)
        {
            // CleanUp discards every device, so unsaved edits are dropped and there is nothing to
            // apply until a new change arrives.
            this.ApplyButton.Enabled = false;
            CleanUp();
            this.timerDevices.Enabled = true;
        }

        private void ApplyButton_Click(object sender, EventArgs e)
        {
            gridDevices.Focus();
            this.ApplyButton.Enabled = false;
            // The grid is bound to lstDevices and no column is sortable, so grid row i shows
            // lstDevices[i].
            for (int i = 0; i < lstDevices.Count; ++i)
            {
                if (lstDevices[i].Dirty)
                {
                    // An old message is cleared before each save. A failing Save puts its message
                    // on that row's name cell, and the loop goes on to save the other dirty
                    // devices. Apply stays disabled after a failure until the next change.
                    this.gridDevices.Rows[i].Cells["clmnName"].ErrorText="";
                    try
                    {
                        lstDevices[i].Save();
                    }
                    catch (Exception ex)
                    {
                        this.gridDevices.Rows[i].Cells["clmnName"].ErrorText = ex.Message;
                    }
                }
            }
        }

        /// <summary>
        /// Subscribed to each device in ReadDevices and unsubscribed in CleanUp; any property
        /// change on any device enables Apply.
        /// </summary>
        private void OnChanges(Object sender, PropertyChangedEventArgs args)
        {
            this.ApplyButton.Enabled = true;
        }

        private void gridDevices_CurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
            // Committing the limit text column on every keystroke would parse partial input, so it
            // commits when the cell is left. Other edits commit at once, which raises
            // PropertyChanged and enables Apply.
            if (this.gridDevices.IsCurrentCellDirty &&
                (this.gridDevices.CurrentCell.ColumnIndex != this.clmnLimit.Index))
            {
                this.gridDevices.CommitEdit(DataGridViewDataErrorContexts.Commit);
            }
        }

        private void gridDevices_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            // Mono's grid raises no CurrentCellDirtyStateChanged, so a tick is committed here.
            if (e.ColumnIndex == this.clmnMsiSupported.Index)
            {
                this.gridDevices.CommitEdit(DataGridViewDataErrorContexts.Commit);
            }
        }

        private void gridDevices_RowEnter(object sender, DataGridViewCellEventArgs e)
        {
            // Row indexes outside the list fall back to a device count. The & is doubled because a
            // tool strip label treats a single & as a mnemonic prefix: "VEN_1&DEV_2" would
            // otherwise display without its &.
            if (e.RowIndex < lstDevices.Count && e.RowIndex >= 0)
                StatusLabel.Text = lstDevices[e.RowIndex].Id.Replace("&","&&");
            else 
                StatusLabel.Text = string.Format("{0} devices", lstDevices.Count);
        }

        /// <summary>
        /// Only commit errors that carry an exception are shown on the cell and kept from being
        /// thrown. Other errors are left as the event delivers them.
        /// </summary>
        private void gridDevices_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
            if (e.Context == DataGridViewDataErrorContexts.Commit)
            {
                if (e.Exception != null)
                {
                    this.gridDevices.Rows[e.RowIndex].Cells[e.ColumnIndex].ErrorText = e.Exception.Message;
                    e.ThrowException = false;
                }
            }
        }

        private void gridDevices_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
        {
            // A commit error stays on a cell until the user starts editing that cell again. Apply
            // errors sit on the read-only name column, so they stay until the next Apply or
            // Refresh.
            this.gridDevices.Rows[e.RowIndex].Cells[e.ColumnIndex].ErrorText="";
        }
        #endregion 

        // ---------------------------------------------------------------------
        #region UI model (registry and PCI configuration space) access
        private void ReadDevices()
        {
            // Walks HKLM\SYSTEM\CurrentControlSet\Enum\PCI, then each device key, then each
            // instance key below it. Instances without Device Parameters\Interrupt Management are
            // skipped. Any exception, for example when a key cannot be opened for writing, ends
            // the whole scan.
            RegistryKey rkSystem = null, rkCurrentControlSet = null, rkEnum = null, rkPCI = null;
            try
            {
                rkSystem = Registry.LocalMachine.OpenSubKey("SYSTEM");
                rkCurrentControlSet = rkSystem.OpenSubKey("CurrentControlSet");
                rkEnum = rkCurrentControlSet.OpenSubKey("Enum");
                rkPCI = rkEnum.OpenSubKey("PCI");
                foreach (String id in rkPCI.GetSubKeyNames())
                {
                    RegistryKey rkDevice=null;
                    try
                    {
                        rkDevice = rkPCI.OpenSubKey(id);
                        foreach (String id1 in rkDevice.GetSubKeyNames())
                        {
                            RegistryKey rkDeviceInt = null;
                            RegistryKey rkDeviceParams = null;
                            try
                            {
                                rkDeviceInt = rkDevice.OpenSubKey(id1);
                                if (rkDeviceInt == null)
                                    continue;
                                rkDeviceParams = rkDeviceInt.OpenSubKey("Device Parameters");
                                if (rkDeviceParams == null)
                                    continue;
                                // This key and the two subkeys opened below are handed to
                                // PciDevice. Unlike the keys closed in the finally blocks, they
                                // are not closed in this method.
                                RegistryKey rkInterruptManagement = rkDeviceParams.OpenSubKey("Interrupt Management", true);
                                if (rkInterruptManagement == null)
                                    continue;

                                // With id "VEN_1&DEV_2" and id1 "3&AB", deviceId becomes
                                // "PCI\VEN_1&DEV_2\3&AB".
                                String deviceId = "PCI\\" + id + "\\" + id1;
                                // When DeviceDesc is absent, the instance key name is used. Format
                                // turns the value into text whatever its registry type.
                                String deviceDesc = String.Format("{0}", rkDeviceInt.GetValue("DeviceDesc", id1));

                                // Either subkey may be absent; OpenSubKey then returns null, and
                                // that null is passed on to PciDevice.
                                RegistryKey rkMsiProps = rkInterruptManagement.OpenSubKey("MessageSignaledInterruptProperties",true);
                                RegistryKey rkAffinityPolicy = rkInterruptManagement.OpenSubKey("Affinity Policy",true);
                                PciDevice dev = new PciDevice(deviceDesc, deviceId, 
                                    rkInterruptManagement, rkMsiProps, rkAffinityPolicy);

                                // Only devices whose Init returns true are subscribed and listed.
                                if (dev.Init())
                                {
                                    dev.PropertyChanged += new PropertyChangedEventHandler(OnChanges);
                                    lstDevices.Add(dev);
                                }
                            }
                            finally
                            {
                                if (rkDeviceInt != null)
                                    rkDeviceInt.Close();
                                rkDeviceInt = null;
                                if (rkDeviceParams != null)
                                    rkDeviceParams.Close();
                                rkDeviceParams = null;
                            }
                        }
                    }
                    finally
                    {
                        if (rkDevice != null)
                            rkDevice.Close();
                        rkDevice = null;

                    }
                }
            }
            finally
            {
                if (rkSystem != null)
                    rkSystem.Close();
                if (rkCurrentControlSet != null)
                    rkCurrentControlSet.Close();
                if (rkEnum != null)
                    rkEnum.Close();
                if (rkPCI != null)
                    rkPCI.Close();
                rkPCI = null;
                rkEnum = null;
                rkCurrentControlSet = null;
                rkSystem = null;
            }
        }
        #endregion

        // ---------------------------------------------------------------------
        #region Helpers
        private void CleanUp()
        {
            StatusLabel.Text = "";
            foreach (PciDevice dev in lstDevices)
            {
                // Removing a new delegate works because delegates compare equal when their target
                // and method match. The list is cleared after the loop, since changing it inside
                // the foreach would throw.
                dev.PropertyChanged -= new PropertyChangedEventHandler(OnChanges);
                dev.Close();
            }
            lstDevices.Clear();
        }
        #endregion
    }
}
