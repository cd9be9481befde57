/*
 * Renders log messages in a grid column as a level icon followed by the message text. Each cell
 * value must be a StyledMessage, which pairs a level with its text and supplies a display name and
 * a sort rank for that level. When painting, the cell picks an icon file by level, scales it to
 * the height of one text line and fits the text to the cell, either by cutting it to its first
 * line or by trimming characters and appending " (...)". It also sets a tooltip holding the full
 * message. Each paint asks the column to hook the grid's SortCompare once; after that, this column
 * sorts by level rank and every other column sorts by text.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.Drawing.Drawing2D;
using System.Text.RegularExpressions;

namespace IconTextColumn {
    /// <summary>
    /// A class to carry a message type and one text
    /// </summary>
    public class StyledMessage {
        public enum MessageTypeEnum {
            ALL,
            DEBUG,
            INFO,
            WARN,
            ERROR,
            FATAL,
            OFF
        }
        public MessageTypeEnum MessageType;
        public string Message;

        public StyledMessage(string sMessage, MessageTypeEnum eMessageType) {
            Message = sMessage;
            MessageType = eMessageType;
        }

        public override string ToString() {
            // OFF has no display name, so its text starts with ": ".
            return this.LevelToString() + ": " + Message;
        }

        /// <summary>
        /// Rank used for sorting: DEBUG through FATAL map to 1 through 5, while ALL and OFF both
        /// fall to the default 6 and sort after FATAL.
        /// </summary>
        public int LevelToInt() {
            int i = 0;
            switch (MessageType) {
            case MessageTypeEnum.DEBUG: i = 1; break;
            case MessageTypeEnum.INFO: i = 2; break;
            case MessageTypeEnum.WARN: i = 3; break;
            case MessageTypeEnum.ERROR: i = 4; break;
            case MessageTypeEnum.FATAL: i = 5; break;
            default: i = 6; break;
            }
            return i;
        }

        public string LevelToString() {
            // Starts empty, so OFF, which has no case, returns "".
            string s = "";
            switch (MessageType) {
            case MessageTypeEnum.ALL: s = "All"; break;
            case MessageTypeEnum.DEBUG: s = "Debug"; break;
            case MessageTypeEnum.INFO: s = "Info"; break;
            case MessageTypeEnum.WARN: s = "Warning"; break;
            case MessageTypeEnum.ERROR: s = "Error"; break;
            case MessageTypeEnum.FATAL: s = "Fatal"; break;
            }
            return s;
        }
    }
    /// <summary>
    /// A cell class responsible for rendering an icon (chosen by the message type) and a text that follows, to the right
    /// </summary>
    public class DataGridViewLogLevelCell : DataGridViewTextBoxCell {
        private bool ToolTipSet = false;
        private bool doResizeImage = false;

        protected override Size GetPreferredSize(Graphics graphics, DataGridViewCellStyle cellStyle, int rowIndex,
            Size constraintSize) {
            Size cellSize = base.GetPreferredSize(graphics, cellStyle, rowIndex, constraintSize);
            DataGridViewIconTextColumn col = (DataGridViewIconTextColumn)this.OwningColumn;
            Font font = col.InheritedStyle.Font;
            // The value is cast directly, so a value of any other type throws InvalidCastException
            // here.
            StyledMessage sm = (StyledMessage)this.Value;
            SizeF sizef = graphics.MeasureString(sm.Message, font);
            // Adds the base cell height plus 10 to both the measured text width and height,
            // leaving room for the icon beside the text and a margin around it.
            cellSize.Width = Convert.ToInt32(sizef.Width) + (cellSize.Height + 10);
            cellSize.Height = Convert.ToInt32(sizef.Height) + (cellSize.Height + 10);
            return cellSize;
        }

        protected override void Paint(Graphics graphics,
            Rectangle clipBounds,
            Rectangle cellBounds,
            int rowIndex,
            DataGridViewElementStates cellState,
            object value,
            object formattedValue,
            string errorText,
            DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle,
            DataGridViewPaintParts paintParts) {
            DataGridViewIconTextColumn col = (DataGridViewIconTextColumn)this.OwningColumn;
            // Layout of the grid and its form is suspended for the paint and resumed at its end;
            // FindForm's result is used without a check, so the grid must sit on a form.
            col.DataGridView.SuspendLayout();
            col.DataGridView.FindForm().SuspendLayout();
            StyledMessage vs;
            try {
                // A failed cast is rethrown as an ArgumentException that names the required type.
                vs = (StyledMessage)this.Value;
            } catch {
                throw new ArgumentException(
                    "Error casting cell value. Value must be of StyledMessage type.");
            }

            // An empty formatted value lets the base draw only the background and border; the text
            // is drawn below with its own truncation.
            base.Paint(graphics, clipBounds, cellBounds, rowIndex, cellState, value, "", errorText,
                cellStyle, advancedBorderStyle, paintParts);

            // The line count is the number of "\n" plus 1. With resizing on, each line beyond the
            // first widens the left margin by 12 pixels beyond the base 6.
            int LineNr = this.LineCount(vs.Message);
            int NextLineMargin = 6;
            if (LineNr > 1 && doResizeImage) {
                NextLineMargin = NextLineMargin + ((LineNr - 1) * 12);
            }
            bool show = true;

            System.Drawing.Image img = null;
            string tooltiptext = "";
            // Icon files are read from an Icons folder, resolved against the process's current
            // directory, on every paint and disposed after drawing. OFF and any unlisted level
            // leave img null and show false, so no icon is drawn and the tooltip gets no prefix.
            switch (vs.MessageType) {
            case StyledMessage.MessageTypeEnum.ALL:
                img = System.Drawing.Image.FromFile("Icons/information_bad.png");
                tooltiptext = "Debug: ";
                break;
            case StyledMessage.MessageTypeEnum.DEBUG:
                img = System.Drawing.Image.FromFile("Icons/check.png");
                tooltiptext = "Debug: ";
                break;
            case StyledMessage.MessageTypeEnum.INFO:
                img = System.Drawing.Image.FromFile("Icons/information.png");
                tooltiptext = "Info: ";
                break;
            case StyledMessage.MessageTypeEnum.WARN:
                img = System.Drawing.Image.FromFile("Icons/warning.png");
                tooltiptext = "Warning: ";
                break;
            case StyledMessage.MessageTypeEnum.ERROR:
                img = System.Drawing.Image.FromFile("Icons/error.png");
                tooltiptext = "Error: ";
                break;
            case StyledMessage.MessageTypeEnum.FATAL:
                img = System.Drawing.Image.FromFile("Icons/fatal.png");
                tooltiptext = "Fatal: ";
                break;
            default:
                show = false;
                break;
            }
            string text = vs.Message;

            Font font = col.InheritedStyle.Font;
            SizeF sizef = graphics.MeasureString(text, font);
            // Height of a single line of text in the column font; without resizing it is both the
            // icon's side and the text's left offset.
            SizeF mlineSizef = graphics.MeasureString("One lineg", font);

            // The loaded icon and its resized copy are released once drawn.
            if (show && doResizeImage) {
                using (System.Drawing.Image icon = resizeImage(img, new Size(cellBounds.Height - 8, cellBounds.Height - 8)))
                    graphics.DrawImage(icon, cellBounds.X + 1, cellBounds.Y + 4);
            }
            if (show && !doResizeImage) {
                using (System.Drawing.Image icon = resizeImage(img, new Size(Convert.ToInt32(mlineSizef.Height), Convert.ToInt32(mlineSizef.Height))))
                    graphics.DrawImage(icon, cellBounds.X + 1, cellBounds.Y + 4);
            }
            if (img != null) img.Dispose();

            PointF ptDraw;

            if (doResizeImage) {
                ptDraw = new PointF(Convert.ToSingle(1 + (cellBounds.Height - sizef.Height) + NextLineMargin),
                    (cellBounds.Height - mlineSizef.Height) / 2);
            } else {
                // Without resizing, the text starts one pixel past an icon one line high and 4
                // pixels down, level with the icon's top.
                ptDraw = new PointF(Convert.ToSingle(Convert.ToInt32(mlineSizef.Height) + 1), 4);
            }

            SizeF szf = graphics.MeasureString(vs.Message, font);
            // Room for text: the cell width minus the left margin, and the cell height minus 4
            // pixels at the top and bottom.
            float w = cellBounds.Width - (1 + NextLineMargin);
            float h = cellBounds.Height - 8;

            //  If the message fits in the cell width but not in its height,
            //  display the first row with elipse text (...)

            if (szf.Width <= w) {
                if (szf.Height > h) {
                    // Splitting on both '\r' and '\n' with empty entries removed treats "\r\n" as
                    // one break, so rows[0] is the first non-empty line.
                    String[] rows = vs.Message.Split(new char[2] { '\r', '\n' }, System.StringSplitOptions.RemoveEmptyEntries);
                    text = rows[0].Trim() + " (...)";
                    szf = graphics.MeasureString(text, font);
                }
            }

            if (szf.Width > w) {
                String[] rows = vs.Message.Split(new char[2] { '\r', '\n' }, System.StringSplitOptions.RemoveEmptyEntries);
                int ix = rows[0].Length;
                // Removes one character at a time until text plus " (...)" fits within w minus a
                // small margin, or no character is left; each step measures the string again.
                while (szf.Width > (w - 2.1) && ix >= 0) {
                    text = rows[0].Substring(0, ix).Trim() + " (...)";
                    szf = graphics.MeasureString(text, font);
                    ix -= 1;
                }
            }

            // The box is w + 1 + NextLineMargin wide, which equals the full cell width, and h
            // high, starting at the text offset.
            RectangleF mlct = new RectangleF(ptDraw.X + cellBounds.Left, ptDraw.Y + cellBounds.Top, w + 1 + NextLineMargin, h);
            StringFormat drawFormat = new StringFormat();
            // LineLimit stops DrawString from showing a partly clipped last line, so only whole
            // lines that fit in h appear.
            drawFormat.FormatFlags = StringFormatFlags.LineLimit;

            drawFormat.Alignment = StringAlignment.Near;
            // Right or centre alignment is applied to Alignment (horizontal) and Middle or Bottom
            // to LineAlignment (vertical).
            if (cellStyle.Alignment == DataGridViewContentAlignment.BottomRight || cellStyle.Alignment == DataGridViewContentAlignment.MiddleRight || cellStyle.Alignment == DataGridViewContentAlignment.TopRight) {
                drawFormat.Alignment = StringAlignment.Far;
            }
            if (cellStyle.Alignment == DataGridViewContentAlignment.BottomCenter || cellStyle.Alignment == DataGridViewContentAlignment.MiddleCenter || cellStyle.Alignment == DataGridViewContentAlignment.TopCenter) {
                drawFormat.Alignment = StringAlignment.Center;
            }
            drawFormat.LineAlignment = StringAlignment.Near;
            if (cellStyle.Alignment == DataGridViewContentAlignment.MiddleCenter || cellStyle.Alignment == DataGridViewContentAlignment.MiddleLeft || cellStyle.Alignment == DataGridViewContentAlignment.MiddleRight) {
                drawFormat.LineAlignment = StringAlignment.Center;
            }
            if (cellStyle.Alignment == DataGridViewContentAlignment.BottomCenter || cellStyle.Alignment == DataGridViewContentAlignment.BottomLeft || cellStyle.Alignment == DataGridViewContentAlignment.BottomRight) {
                drawFormat.LineAlignment = StringAlignment.Far;
            }

            Color myForeColor = col.InheritedStyle.ForeColor;
            using (SolidBrush cellForeBrush = new SolidBrush(myForeColor)) {
                graphics.DrawString(text, font, cellForeBrush, mlct, drawFormat);
            };
            drawFormat.Dispose();
            if (!this.ToolTipSet) {
                // The tooltip carries the level prefix and the full message, not the truncated
                // text drawn in the cell.
                this.ToolTipText = String.Format("{0}{1}", tooltiptext, vs.Message);
            }
            col.DataGridView.ResumeLayout();
            col.DataGridView.FindForm().ResumeLayout();
            // Hooking the sort handler from paint puts it in place once the column sits in a grid
            // and is drawn; later calls do nothing.
            col.SetSortingEvent();

        }

        /// <summary>
        /// Counts "\n" matches plus one: null gives 0, an empty string 1, and "a\r\nb" 2.
        /// </summary>
        public int LineCount(String source) {
            if (source != null) {
                Regex r = new Regex("\n", RegexOptions.Multiline);
                System.Text.RegularExpressions.MatchCollection mc = r.Matches(source);
                return mc.Count + 1;
            } else {
                return 0;
            }
        }

        public int CountLines(String source) {
            /* Search line feed */
            int breakCount = 0;
            if (source.LastIndexOf("\n") > 0) {
                for (int i = 0; i < (source.Length - 1); i++) {
                    if (source.Substring(i, 2) == "\n") {
                        breakCount++;
                    }
                }
            }
            /* Search for vbCrLf */
            if (source.LastIndexOf(Environment.NewLine) > 0) {
                for (int i = 0; i < (source.Length - 1); i++) {
                    if (source.Substring(i, 2) == Environment.NewLine) {
                        breakCount++;
                    }
                }
            }
            return breakCount;
        }

        public override object ParseFormattedValue(object formattedValue,
            DataGridViewCellStyle cellStyle,
            TypeConverter formattedValueTypeConverter,
            TypeConverter valueTypeConverter) {
            // The formatted value must be a StyledMessage; only its level's display name is passed
            // on to the base parser.
            StyledMessage vs = (StyledMessage)formattedValue;
            return base.ParseFormattedValue(vs.LevelToString(), cellStyle, formattedValueTypeConverter, valueTypeConverter);
        }

        public override string ToString() {
            return "DataGridViewIconTextCell { ColumnIndex=" + this.ColumnIndex.ToString() +
                ", this.RowIndex=" + this.RowIndex.ToString() + " }";
        }

        /// <summary>
        /// Scales by the smaller of the width and height ratios so the image keeps its aspect ratio
        /// and fits the box. For example, 32x16 into 20x20 gives ratios 0.625 and 1.25, so 0.625 is
        /// used and the result is 20x10. Each side is at least 1 pixel, and the caller owns and
        /// disposes the returned bitmap.
        /// </summary>
        private static System.Drawing.Image resizeImage(System.Drawing.Image imgToResize, Size size) {
            int sourceWidth = imgToResize.Width;
            int sourceHeight = imgToResize.Height;

            float nPercent = 0;
            float nPercentW = 0;
            float nPercentH = 0;

            nPercentW = ((float)size.Width / sourceWidth);
            nPercentH = ((float)size.Height / sourceHeight);

            if (nPercentH < nPercentW)
                nPercent = nPercentH;
            else
                nPercent = nPercentW;

            int destWidth = (int)(sourceWidth * nPercent);
            int destHeight = (int)(sourceHeight * nPercent);
            if (destWidth < 1) { destWidth = 1; }
            if (destHeight < 1) { destHeight = 1; }
            Bitmap b = new Bitmap(destWidth, destHeight);
            Graphics g = Graphics.FromImage(b);
            g.InterpolationMode = InterpolationMode.HighQualityBicubic;

            g.DrawImage(imgToResize, 0, 0, destWidth, destHeight);
            g.Dispose();

            return b;
        }

    }

    /// <summary>
    /// A column that displays a message type icon followed by the message text.
    /// </summary>
    public class DataGridViewIconTextColumn : DataGridViewColumn {
        public ToolTip ToolTip = new System.Windows.Forms.ToolTip();
        private bool needsRecalc = true;
        private bool SortingEventSet = false;
        /// <summary>
        /// Longest ToString length seen by CalcMaxLength; for a StyledMessage this includes its
        /// level name and ": " prefix.
        /// </summary>
        public long MaxLength;
        protected string LongestValue;
        public SizeF LargestCellValueSize = new SizeF(0, 0);

        public DataGridViewIconTextColumn() {
            this.CellTemplate = new DataGridViewLogLevelCell();
            this.ReadOnly = true;
        }

        public void SetSortingEvent() {
            if (!SortingEventSet) {
                // The handler is attached to the grid, so it runs for sorts on every column, not
                // only this one.
                this.DataGridView.SortCompare += new DataGridViewSortCompareEventHandler(DataGridView_SortCompare);
            }
            SortingEventSet = true;
        }

        /// <summary>
        /// Other columns compare the cells' strings with String.Compare, leaving SortResult as
        /// given when either value is null. This column compares level ranks; the ranks are single
        /// digits, so comparing their strings orders them as numbers, e.g. "2" (INFO) before "4"
        /// (ERROR).
        /// </summary>
        private void DataGridView_SortCompare(object sender, DataGridViewSortCompareEventArgs e) {
            if (e.Column != this) {
                if ((e.CellValue1 != null) && (e.CellValue2 != null)) {
                    e.SortResult = System.String.Compare(e.CellValue1.ToString(), e.CellValue2.ToString());
                }
            } else {
                StyledMessage vsls1 = (StyledMessage)e.CellValue1;
                StyledMessage vsls2 = (StyledMessage)e.CellValue2;
                e.SortResult = System.String.Compare(vsls1.LevelToInt().ToString(), vsls2.LevelToInt().ToString());
            }
            // Marking every comparison handled replaces the grid's own comparison for all columns,
            // including the null case above.
            e.Handled = true;
        }

        /// <summary>
        /// Computed once; rows added later do not change MaxLength. An empty cell counts as 0.
        /// </summary>
        public void CalcMaxLength() {
            if (needsRecalc) {
                int columnIndex = this.Index;
                for (int i = 0; i < this.DataGridView.Rows.Count; i++) {
                    DataGridViewRow row = this.DataGridView.Rows[i];
                    this.MaxLength = Math.Max(MaxLength, Convert.ToString(row.Cells[columnIndex].Value).Length);
                }
                needsRecalc = false;
            }
        }

    }
}
