using System;
using System.Collections;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Forms;

namespace GridExample
{
    /// <summary>
    /// A grid that raises SortCompare for each pair of rows when it sorts by a column, as the .NET
    /// Framework's grid does. Mono's grid compares the cells' text and never raises SortCompare,
    /// so without this the icon + text column would sort by level name instead of severity.
    /// </summary>
    public class SortCompareGrid : DataGridView
    {
        public override void Sort(DataGridViewColumn dataGridViewColumn, ListSortDirection direction)
        {
            SortOrder order = direction == ListSortDirection.Ascending ? SortOrder.Ascending : SortOrder.Descending;
            int sign = order == SortOrder.Ascending ? 1 : -1;
            Sort(new RowComparer((row1, row2) =>
            {
                DataGridViewSortCompareEventArgs e = new DataGridViewSortCompareEventArgs(dataGridViewColumn,
                    row1.Cells[dataGridViewColumn.Index].Value, row2.Cells[dataGridViewColumn.Index].Value, row1.Index, row2.Index);
                OnSortCompare(e);
                return sign * e.SortResult;
            }));
            // Sort(IComparer) leaves the grid with no sorted column. Record the column and its order,
            // as the grid's own Sort does, so that the next click on its header reverses the order.
            typeof(DataGridView).GetField("sortedColumn", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(this, dataGridViewColumn);
            typeof(DataGridView).GetField("sortOrder", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(this, order);
            dataGridViewColumn.HeaderCell.SortGlyphDirection = order;
        }

        private class RowComparer : IComparer
        {
            private readonly Func<DataGridViewRow, DataGridViewRow, int> compare;

            public RowComparer(Func<DataGridViewRow, DataGridViewRow, int> Compare)
            {
                compare = Compare;
            }

            public int Compare(object x, object y)
            {
                return compare((DataGridViewRow)x, (DataGridViewRow)y);
            }
        }
    }
}
