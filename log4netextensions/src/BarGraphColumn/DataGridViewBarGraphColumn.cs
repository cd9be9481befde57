/*
 * Draws a numeric column as horizontal bars: each cell paints a red bar whose length is its value
 * relative to the column's largest value, then writes the value's text just right of the bar.
 * Before every paint the cell asks its owning column for the maximum. The column caches it and
 * scans the rows again only after the grid reports rows added, rows removed or a cell value
 * changed, which it learns through handlers hooked when the column joins a grid. Cell values must
 * convert to decimal and Int64, with DBNull treated as 0.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace BarGraphColumn {
    public class DataGridViewBarGraphCell : DataGridViewTextBoxCell {
        protected override void Paint(
              Graphics graphics,
              Rectangle clipBounds,
              Rectangle cellBounds,
              int rowIndex,
              DataGridViewElementStates cellState,
              object value, object formattedValue,
              string errorText,
              DataGridViewCellStyle cellStyle,
              DataGridViewAdvancedBorderStyle advancedBorderStyle,
              DataGridViewPaintParts paintParts) {

            // Passing an empty formatted value lets the base draw the background and border
            // without text; the label is drawn below, beside the bar.
            base.Paint(graphics, clipBounds,
            cellBounds, rowIndex, cellState, value,
            "", errorText, cellStyle, advancedBorderStyle,
            paintParts);
            decimal v;

            if (Convert.IsDBNull(value)) {
                v = 0;
            } else {
                v = Convert.ToDecimal(value);
            }
            if (v == 0) { v = 1; }

            Decimal barw = v;

            DataGridViewBarGraphColumn col = (DataGridViewBarGraphColumn)OwningColumn;
            col.CalcMaxValue();
            // A zero is drawn as 1, so the scale reaches at least 1 and a column of zeros divides
            // by 1, not by 0.
            long MaxWValue = Math.Max(col.MaxValue, 1);
            Font f = col.InheritedStyle.Font;
            SizeF numbersize = graphics.MeasureString(MaxWValue.ToString(), f);
            // Space left for the bar is the cell width minus the measured width of the maximum's
            // digits and 6 pixels of padding, so the longest bar still leaves room for its label.
            float aw = cellBounds.Width - numbersize.Width - 4f - 2f;
            // Bar length is the value's share of the maximum times that space: a width of 200 and
            // a label width of 30 give 164, and a value of 50 with maximum 100 gives a bar of 82.
            barw = Convert.ToDecimal(Convert.ToDouble(v) / MaxWValue * aw);

            RectangleF valueBar = new RectangleF(cellBounds.X + 1, cellBounds.Y + 4, Convert.ToSingle(barw), cellBounds.Height - 8);
            graphics.FillRectangle(Brushes.Red, valueBar);


            string text = formattedValue.ToString();
            SizeF sizef = graphics.MeasureString(text, f);
            // The label starts 5 pixels past the bar's end and is centred vertically; the point is
            // relative to the cell and is offset by cellBounds when drawn.
            PointF ptDraw = new PointF(Convert.ToSingle((barw + 1) + 4), (cellBounds.Height - sizef.Height) / 2);

            Color myForeColor = col.InheritedStyle.ForeColor;
            if ((cellState & DataGridViewElementStates.Selected) == DataGridViewElementStates.Selected) {
                myForeColor = col.InheritedStyle.SelectionForeColor;
            }
            using (SolidBrush cellForeBrush = new SolidBrush(myForeColor)) {
                graphics.DrawString(text, f, cellForeBrush, cellBounds.X + ptDraw.X,
                cellBounds.Y + ptDraw.Y);
            }
        }

    }

    public class DataGridViewBarGraphColumn : DataGridViewColumn {
        public long MaxValue;
        /// <summary>
        /// Starts true so that the first paint computes the maximum.
        /// </summary>
        private bool needsRecalc = true;
        public DataGridViewBarGraphColumn() {
            this.CellTemplate = new DataGridViewBarGraphCell();
            this.ReadOnly = true;
        }

        /// <summary>
        /// Computed again after rows are added, removed or changed; a DBNull cell counts as 0.
        /// </summary>
        public void CalcMaxValue() {
            if (needsRecalc) {
                int columnIndex = this.Index;
                this.MaxValue = 0;
                for (int i = 0; i < this.DataGridView.Rows.Count; i++) {
                    DataGridViewRow row = this.DataGridView.Rows[i];
                    // Convert.ToInt64 rounds non-integer values, and the scan starts at 0, so
                    // MaxValue is never below 0.
                    this.MaxValue = Math.Max(MaxValue, Convert.IsDBNull(row.Cells[columnIndex].Value) ? 0 : Convert.ToInt64(row.Cells[columnIndex].Value));
                }
                needsRecalc = false;
            }
        }

        protected override void OnDataGridViewChanged() {
            base.OnDataGridViewChanged();
            if (this.DataGridView != null) {
                // Each handler only raises the flag; the scan waits until the next paint calls
                // CalcMaxValue.
                this.DataGridView.RowsAdded += (sender, e) => needsRecalc = true;
                this.DataGridView.RowsRemoved += (sender, e) => needsRecalc = true;
                this.DataGridView.CellValueChanged += (sender, e) => needsRecalc = true;
            }
        }
    }
}
