/*
 * Checks that an empty device table gives a visible form with no rows, Refresh enabled and the
 * device timer stopped. The assembly attribute turns off parallel runs for every test class, since
 * they all share Machine's single registry and device table.
 */
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MSI_util.Tests
{
    public class StartTests
    {
        [Fact]
        public void FirstTickScansAndLeavesAnEmptyGrid()
        {
            Machine.Reset();
            using (FormMain form = Machine.Start())
            {
                Assert.True(form.Visible);
                Assert.Equal(0, Machine.Get<DataGridView>(form, "gridDevices").Rows.Count);
                Assert.True(Machine.Get<ToolStripButton>(form, "RefreshButton").Enabled);
                Assert.False(Machine.Get<Timer>(form, "timerDevices").Enabled);
            }
        }
    }
}
