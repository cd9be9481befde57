using System;
using System.Collections;
using System.ComponentModel;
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
            int sign = direction == ListSortDirection.Ascending ? 1 : -1;
            Sort(new RowComparer((row1, row2) =>
            {
                DataGridViewSortCompareEventArgs e = new DataGridViewSortCompareEventArgs(dataGridViewColumn,
                    row1.Cells[dataGridViewColumn.Index].Value, row2.Cells[dataGridViewColumn.Index].Value, row1.Index, row2.Index);
                OnSortCompare(e);
                return sign * e.SortResult;
            }));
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
