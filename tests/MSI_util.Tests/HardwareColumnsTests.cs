/*
 * Checks that the max-limit and modes columns are shown and are filled from WMI data read from the
 * device table. DEV_1's line gives 32 messages and mode value 6, expected as "32" and "Msi, MsiX".
 * DEV_2 has '-' in both columns, so no properties come back and both cells format as empty.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace MSI_util.Tests
{
    public class HardwareColumnsTests
    {
        [Fact]
        public void WmiFillsMaxLimitAndSupportedModes()
        {
            Machine.Reset(@"PCI\VEN_5&DEV_1\3&ee&0&01  ok  16  32  6", @"PCI\VEN_5&DEV_2\3&ee&0&02  ok  17  -  -");
            Machine.AddDevice("VEN_5&DEV_1", "3&ee&0&01", "Known").Close();
            Machine.AddDevice("VEN_5&DEV_2", "3&ee&0&02", "Unknown").Close();
            using (FormMain form = Machine.Start())
            {
                Assert.True(Machine.Get<DataGridViewColumn>(form, "clmnMaxLimit").Visible);
                Assert.True(Machine.Get<DataGridViewColumn>(form, "clmnModes").Visible);
                // Sorting by name puts Known before Unknown whatever order the scan produced.
                DataGridViewRow[] rows = Machine.Get<DataGridView>(form, "gridDevices").Rows.Cast<DataGridViewRow>()
                    .OrderBy(row => (string)row.Cells["clmnName"].Value).ToArray();
                Assert.Equal("32", rows[0].Cells["clmnMaxLimit"].FormattedValue);
                Assert.Equal("Msi, MsiX", rows[0].Cells["clmnModes"].FormattedValue);
                Assert.Equal("", rows[1].Cells["clmnMaxLimit"].FormattedValue);
                Assert.Equal("", rows[1].Cells["clmnModes"].FormattedValue);
            }
        }
    }
}
