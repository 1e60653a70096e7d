/*
 * Drives FormMain's grid the way a user edits it and checks what Apply writes to the registry. The
 * helpers move the current cell, type into the editing control or pick a combo item. They call the
 * protected OnCellContentClick and OnSelectionChangeCommitted by reflection in place of a mouse
 * click and a committed selection. StartWith seeds one device and opens the form. The tests cover
 * the MSI checkbox, the message limit with trimming, zero and bad text, the priority combo, and
 * Apply carrying on past one device's failure.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace MSI_util.Tests
{
    /// <summary>
    /// Each job as a user does it: enter a cell, change it, leave it or click Apply.
    /// </summary>
    public class EditingTests
    {
        /// <summary>
        /// Raising OnCellContentClick is what the grid itself does on a click. The tests call Tick
        /// twice, first to set the box and then to clear it.
        /// </summary>
        private static void Tick(DataGridView grid, int row)
        {
            grid.CurrentCell = grid.Rows[row].Cells["clmnMsiSupported"];
            typeof(DataGridView).GetMethod("OnCellContentClick", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(grid, new object[] { new DataGridViewCellEventArgs(grid.CurrentCell.ColumnIndex, row) });
        }

        /// <summary>
        /// This relies on the grid opening an editing control as soon as the cell becomes current.
        /// Moving to the Name cell then ends the edit, so the grid validates and commits the typed
        /// text.
        /// </summary>
        private static void TypeLimit(DataGridView grid, int row, string text)
        {
            grid.CurrentCell = grid.Rows[row].Cells["clmnLimit"];
            grid.EditingControl.Text = text;
            grid.CurrentCell = grid.Rows[row].Cells["clmnName"];
        }

        /// <summary>
        /// Setting SelectedIndex in code does not raise SelectionChangeCommitted. The protected
        /// raiser is invoked so that DevicePriorityCell.CommitSelection runs and commits the edit
        /// at once.
        /// </summary>
        private static void Choose(DataGridView grid, int row, string priority)
        {
            grid.CurrentCell = grid.Rows[row].Cells["clmnPriority"];
            ComboBox comboBox = (ComboBox)grid.EditingControl;
            comboBox.SelectedIndex = comboBox.FindStringExact(priority);
            typeof(ComboBox).GetMethod("OnSelectionChangeCommitted", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(comboBox, new object[] { EventArgs.Empty });
        }

        /// <summary>
        /// seed receives the device's Interrupt Management key and runs before that key is disposed
        /// and before the form scans.
        /// </summary>
        private static FormMain StartWith(string instance, Action<RegistryKey> seed)
        {
            Machine.Reset(@"PCI\VEN_6&DEV_1\" + instance + "  ok  16  -  -");
            using (RegistryKey interruptManagement = Machine.AddDevice("VEN_6&DEV_1", instance, "Device"))
            {
                seed(interruptManagement);
            }
            return Machine.Start();
        }

        [Fact]
        public void TickingMsiCreatesTheKeyAndClearingItWritesZero()
        {
            using (FormMain form = StartWith("3&ff&0&01", key => { }))
            {
                DataGridView grid = Machine.Get<DataGridView>(form, "gridDevices");
                ToolStripButton apply = Machine.Get<ToolStripButton>(form, "ApplyButton");
                Tick(grid, 0);
                Assert.True(apply.Enabled);
                apply.PerformClick();
                string msiPath = @"VEN_6&DEV_1\3&ff&0&01\Device Parameters\Interrupt Management\MessageSignaledInterruptProperties";
                // A DWord reads back as a boxed int, so comparing with the int 1 also checks the
                // type. The next line checks the kind explicitly.
                Assert.Equal(1, Machine.ReadValue(msiPath, "MSISupported"));
                Assert.Equal(RegistryValueKind.DWord, Machine.ReadValueKind(msiPath, "MSISupported"));
                // Ticking again clears the box, and Apply is expected to write 0 rather than
                // delete the value.
                Tick(grid, 0);
                apply.PerformClick();
                Assert.Equal(0, Machine.ReadValue(msiPath, "MSISupported"));
            }
        }

        [Fact]
        public void LimitIsTrimmedZeroDeletesItAndBadTextIsRefused()
        {
            using (FormMain form = StartWith("3&ff&0&02", key => key.CreateSubKey("MessageSignaledInterruptProperties").Close()))
            {
                DataGridView grid = Machine.Get<DataGridView>(form, "gridDevices");
                ToolStripButton apply = Machine.Get<ToolStripButton>(form, "ApplyButton");
                string msiPath = @"VEN_6&DEV_1\3&ff&0&02\Device Parameters\Interrupt Management\MessageSignaledInterruptProperties";
                // The surrounding spaces are expected to be trimmed, so the value stored is the
                // number 16.
                TypeLimit(grid, 0, " 16 ");
                apply.PerformClick();
                Assert.Equal(16, Machine.ReadValue(msiPath, "MessageNumberLimit"));

                // One value is not a number and one is too large. Each must leave error text on
                // the cell, keep the committed 16 and keep Apply disabled.
                foreach (string bad in new[] { "abc", "4096" })
                {
                    TypeLimit(grid, 0, bad);
                    // CancelEdit discards the refused text before the current cell is moved off
                    // again.
                    grid.CancelEdit();
                    grid.CurrentCell = grid.Rows[0].Cells["clmnName"];
                    Assert.NotEqual("", grid.Rows[0].Cells["clmnLimit"].ErrorText);
                    Assert.Equal("16", grid.Rows[0].Cells["clmnLimit"].Value);
                    Assert.False(apply.Enabled);
                }

                // A limit of 0 deletes MessageNumberLimit instead of storing it, so ReadValue
                // gives null.
                TypeLimit(grid, 0, "0");
                apply.PerformClick();
                Assert.Null(Machine.ReadValue(msiPath, "MessageNumberLimit"));
            }
        }

        [Fact]
        public void HighCreatesAffinityPolicyAndUndefinedDeletesThePriority()
        {
            using (FormMain form = StartWith("3&ff&0&03", key => { }))
            {
                DataGridView grid = Machine.Get<DataGridView>(form, "gridDevices");
                ToolStripButton apply = Machine.Get<ToolStripButton>(form, "ApplyButton");
                string affinityPath = @"VEN_6&DEV_1\3&ff&0&03\Device Parameters\Interrupt Management\Affinity Policy";
                // The device starts with no Affinity Policy key, so choosing High must create it
                // and store 3.
                Choose(grid, 0, "High");
                Assert.True(apply.Enabled);
                apply.PerformClick();
                Assert.Equal(3, Machine.ReadValue(affinityPath, "DevicePriority"));
                // Choosing Undefined deletes the DevicePriority value rather than writing a
                // number.
                Choose(grid, 0, "Undefined");
                apply.PerformClick();
                Assert.Null(Machine.ReadValue(affinityPath, "DevicePriority"));
            }
        }

        [Fact]
        public void ApplyShowsAFailureOnItsDeviceAndSavesTheNext()
        {
            // Both devices share the instance id, so only the PCI id tells their registry paths
            // apart.
            Machine.Reset(@"PCI\VEN_7&DEV_1\3&11&0&01  ok  16  -  -", @"PCI\VEN_7&DEV_2\3&11&0&01  ok  17  -  -");
            foreach (string id in new[] { "VEN_7&DEV_1", "VEN_7&DEV_2" })
            {
                using (RegistryKey interruptManagement = Machine.AddDevice(id, "3&11&0&01", id))
                using (RegistryKey msi = interruptManagement.CreateSubKey("MessageSignaledInterruptProperties"))
                {
                    msi.SetValue("MessageNumberLimit", 8, RegistryValueKind.DWord);
                }
            }
            using (FormMain form = Machine.Start())
            {
                DataGridView grid = Machine.Get<DataGridView>(form, "gridDevices");
                ToolStripButton apply = Machine.Get<ToolStripButton>(form, "ApplyButton");
                IList devices = Machine.Get<IList>(form, "lstDevices");
                // The first device's limit goes missing behind the program's back, so its Save throws.
                Machine.Get<RegistryKey>(devices[0], "_msiPropsRK").DeleteValue("MessageNumberLimit");
                // Zero asks Save to delete the value that is already gone, while the second device
                // gets an ordinary change to 4.
                TypeLimit(grid, 0, "0");
                TypeLimit(grid, 1, "4");
                apply.PerformClick();

                // The failure is expected as error text on the first row's Name cell, with the
                // second row free of errors and its value still saved.
                Assert.NotEqual("", grid.Rows[0].Cells["clmnName"].ErrorText);
                Assert.Equal("", grid.Rows[1].Cells["clmnName"].ErrorText);
                string secondId = (string)devices[1].GetType().GetProperty("Id").GetValue(devices[1]);
                // Substring(4) drops the leading "PCI\" of the Id, leaving a path relative to
                // Machine's PCI key.
                Assert.Equal(4, Machine.ReadValue(secondId.Substring(4) + @"\Device Parameters\Interrupt Management\MessageSignaledInterruptProperties", "MessageNumberLimit"));
                // Apply is expected to end disabled even though one device failed to save.
                Assert.False(apply.Enabled);
            }
        }
    }
}
