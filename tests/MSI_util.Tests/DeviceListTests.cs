/*
 * Checks how FormMain lists PCI devices. Each test seeds Machine's device table and registry,
 * starts the form and waits for its scan. It then reads grid cells and the form's private fields
 * back by reflection. The tests cover which devices become rows, how the IRQ, MSI, limit and
 * priority cells are filled, that a refresh adds no duplicate rows, that closing the form disposes
 * each listed key, and how malformed values read.
 */
using System;
using System.Collections;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace MSI_util.Tests
{
    public class DeviceListTests
    {
        /// <summary>
        /// Single throws when no row or more than one row has that name, so each lookup also
        /// asserts that the name is unique in the grid.
        /// </summary>
        private static DataGridViewRow Row(DataGridView grid, string name)
        {
            return grid.Rows.Cast<DataGridViewRow>().Single(row => (string)row.Cells["clmnName"].Value == name);
        }

        [Fact]
        public void ListsThePresentDevicesWithTheirSettings()
        {
            // Five devices are seeded but only two rows are expected. DEV_3 is in the problem
            // state, DEV_4 has registry keys but no table line, and DEV_5 has a Device Parameters
            // key but no Interrupt Management key or DeviceDesc.
            Machine.Reset(
                @"PCI\VEN_1&DEV_1\3&aa&0&01  ok  -2147483632  -  -",
                @"PCI\VEN_1&DEV_2\3&aa&0&02  ok  16  -  -  # no DeviceDesc",
                @"pci\ven_1&dev_3\3&aa&0&03  problem  17  -  -",
                @"PCI\VEN_1&DEV_5\3&aa&0&05  ok  19  -  -");
            using (RegistryKey interruptManagement = Machine.AddDevice("VEN_1&DEV_1", "3&aa&0&01", "Disk"))
            {
                using (RegistryKey msi = interruptManagement.CreateSubKey("MessageSignaledInterruptProperties"))
                {
                    msi.SetValue("MSISupported", 1, RegistryValueKind.DWord);
                    msi.SetValue("MessageNumberLimit", 8, RegistryValueKind.DWord);
                }
                using (RegistryKey affinity = interruptManagement.CreateSubKey("Affinity Policy"))
                {
                    affinity.SetValue("DevicePriority", 3, RegistryValueKind.DWord);
                }
            }
            Machine.AddDevice("VEN_1&DEV_2", "3&aa&0&02", null).Close();
            Machine.AddDevice("VEN_1&DEV_3", "3&aa&0&03", "Problem").Close();
            Machine.AddDevice("VEN_1&DEV_4", "3&aa&0&04", "Absent").Close();
            Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Enum\PCI\VEN_1&DEV_5\3&aa&0&05\Device Parameters").Close();

            using (FormMain form = Machine.Start())
            {
                DataGridView grid = Machine.Get<DataGridView>(form, "gridDevices");
                Assert.Equal(2, grid.Rows.Count);
                DataGridViewRow disk = Row(grid, "Disk");
                // The negative IRQ from the table is expected back unchanged, as text.
                Assert.Equal("-2147483632", disk.Cells["clmnIRQ"].Value);
                Assert.Equal(true, disk.Cells["clmnMsiSupported"].Value);
                Assert.Equal("8", disk.Cells["clmnLimit"].Value);
                // FormattedValue goes through DevicePriorityCell.GetFormattedValue, which finds
                // the list entry whose Value equals the stored 3 and returns its Name, expected
                // here to be High.
                Assert.Equal("High", disk.Cells["clmnPriority"].FormattedValue);
                // Without a DeviceDesc, the row is expected to be named by its instance id,
                // 3&aa&0&02.
                DataGridViewRow unnamed = Row(grid, "3&aa&0&02");
                Assert.Equal("16", unnamed.Cells["clmnIRQ"].Value);
                Assert.Equal(false, unnamed.Cells["clmnMsiSupported"].Value);
                Assert.Equal("", unnamed.Cells["clmnLimit"].Value);
                Assert.Equal("Undefined", unnamed.Cells["clmnPriority"].FormattedValue);
            }
        }

        [Fact]
        public void RefreshListsEachDeviceOnceAndARowShowsItsId()
        {
            Machine.Reset(@"PCI\VEN_2&DEV_1\3&bb&0&01  ok  16  -  -", @"PCI\VEN_2&DEV_2\3&bb&0&02  ok  17  -  -");
            Machine.AddDevice("VEN_2&DEV_1", "3&bb&0&01", "First").Close();
            Machine.AddDevice("VEN_2&DEV_2", "3&bb&0&02", "Second").Close();
            using (FormMain form = Machine.Start())
            {
                DataGridView grid = Machine.Get<DataGridView>(form, "gridDevices");
                // Clicking Refresh rescans the same two devices, and the count of 2 shows that the
                // old rows were replaced rather than added to.
                Machine.Get<ToolStripButton>(form, "RefreshButton").PerformClick();
                Machine.WaitForScan(form);
                Assert.Equal(2, grid.Rows.Count);

                DataGridViewRow second = Row(grid, "Second");
                // 1 - second.Index picks the other of the two rows. Moving there first makes the
                // next assignment a real change of current cell, even if Second was already
                // current.
                grid.CurrentCell = grid.Rows[1 - second.Index].Cells["clmnName"];
                grid.CurrentCell = second.Cells["clmnName"];
                // Each & is expected doubled, which Windows Forms shows as a single ampersand
                // instead of treating it as a mnemonic marker.
                Assert.Equal(@"PCI\ven_2&&dev_2\3&&bb&&0&&02", Machine.Get<ToolStripStatusLabel>(form, "StatusLabel").Text);
            }
        }

        [Fact]
        public void ClosingTheWindowClosesTheListedKeys()
        {
            Machine.Reset(@"PCI\VEN_4&DEV_1\3&dd&0&01  ok  16  -  -");
            using (RegistryKey interruptManagement = Machine.AddDevice("VEN_4&DEV_1", "3&dd&0&01", "Kept"))
            {
                interruptManagement.CreateSubKey("MessageSignaledInterruptProperties").Close();
                interruptManagement.CreateSubKey("Affinity Policy").Close();
            }
            using (FormMain form = Machine.Start())
            {
                object device = Machine.Get<IList>(form, "lstDevices")[0];
                // The keys are collected before Close so that they can still be checked after the
                // form is gone.
                RegistryKey[] keys = { Machine.Get<RegistryKey>(device, "_interruptManRK"),
                    Machine.Get<RegistryKey>(device, "_msiPropsRK"), Machine.Get<RegistryKey>(device, "_affinityPropsRK") };
                form.Close();
                foreach (RegistryKey key in keys)
                {
                    // A disposed RegistryKey throws ObjectDisposedException on use, so each throw
                    // shows that closing the form disposed that key.
                    Assert.Throws<ObjectDisposedException>(() => key.GetValueNames());
                }
            }
        }

        [Fact]
        public void OddRegistryValuesAndAMissingIrqReadAsNone()
        {
            // The '-' in the IRQ column means the table gives this device no IRQ, and the cell is
            // expected to be empty.
            Machine.Reset(@"PCI\VEN_3&DEV_1\3&cc&0&01  ok  -  -  -");
            using (RegistryKey interruptManagement = Machine.AddDevice("VEN_3&DEV_1", "3&cc&0&01", "Odd"))
            {
                using (RegistryKey msi = interruptManagement.CreateSubKey("MessageSignaledInterruptProperties"))
                {
                    // MSISupported is written as a string rather than a DWord, and the checkbox is
                    // expected to read false.
                    msi.SetValue("MSISupported", "1");
                }
                using (RegistryKey affinity = interruptManagement.CreateSubKey("Affinity Policy"))
                {
                    // A priority of 7 is expected to show as Undefined rather than as an empty
                    // cell.
                    affinity.SetValue("DevicePriority", 7, RegistryValueKind.DWord);
                }
            }
            using (FormMain form = Machine.Start())
            {
                DataGridViewRow odd = Machine.Get<DataGridView>(form, "gridDevices").Rows[0];
                Assert.Equal("", odd.Cells["clmnIRQ"].Value);
                Assert.Equal(false, odd.Cells["clmnMsiSupported"].Value);
                Assert.Equal("Undefined", odd.Cells["clmnPriority"].FormattedValue);
            }
        }
    }
}
