using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace MSI_util
{
    /// <summary>
    /// The interrupt priority cell. Mono's combo cell neither shows nor parses its value through
    /// DisplayMember, starts editing on the first item whatever the value, and never commits a new
    /// selection at once; this does all three from the column's DevicePriority list.
    /// </summary>
    internal sealed class DevicePriorityCell : DataGridViewComboBoxCell
    {
        protected override object GetFormattedValue(object value, int rowIndex, ref DataGridViewCellStyle cellStyle,
            TypeConverter valueTypeConverter, TypeConverter formattedValueTypeConverter, DataGridViewDataErrorContexts context)
        {
            DevicePriority priority = Array.Find((DevicePriority[])this.DataSource, p => object.Equals(p.Value, value));
            return priority == null ? string.Empty : priority.Name;
        }

        public override object ParseFormattedValue(object formattedValue, DataGridViewCellStyle cellStyle,
            TypeConverter formattedValueTypeConverter, TypeConverter valueTypeConverter)
        {
            return Array.Find((DevicePriority[])this.DataSource, p => object.Equals(p.Name, formattedValue)).Value;
        }

        public override void InitializeEditingControl(int rowIndex, object initialFormattedValue, DataGridViewCellStyle dataGridViewCellStyle)
        {
            base.InitializeEditingControl(rowIndex, initialFormattedValue, dataGridViewCellStyle);
            ComboBox comboBox = (ComboBox)this.DataGridView.EditingControl;
            comboBox.Text = (string)initialFormattedValue;
            comboBox.SelectionChangeCommitted -= CommitSelection;
            comboBox.SelectionChangeCommitted += CommitSelection;
        }

        private static void CommitSelection(object sender, EventArgs e)
        {
            ((IDataGridViewEditingControl)sender).EditingControlDataGridView.CommitEdit(DataGridViewDataErrorContexts.Commit);
        }
    }
}
