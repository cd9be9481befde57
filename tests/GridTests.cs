/*
 * Exercises the log4net grid appender and the custom grid columns on live WinForms windows.
 * UI.Show runs each window on its own thread, and the test reaches the window only through UI.Run
 * or BeginInvoke. The first test logs from the window's own thread, to check that appending rows
 * returns and that the chosen logger's text is coloured. The second fills an icon-text column and
 * a bar-graph column and paints the grid into a bitmap with Paint. It then checks text placement,
 * the scaling maxima, the layout, and sorting by header clicks sent through ClickableGrid.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using BarGraphColumn;
using IconTextColumn;
using log4net;
using log4netextensions;
using Xunit;

namespace Tests
{
    public class GridTests
    {
        [Fact]
        public void LoggingFromTheWindowsThreadAddsRowsInTheLoggersColours()
        {
            Form window = new Form();
            // With AllowUserToAddRows off there is no new-row placeholder, so Rows.Count counts
            // only logged rows.
            DataGridView grid = new DataGridView { Dock = DockStyle.Fill, AllowUserToAddRows = false };
            grid.Columns.Add("Time", "Time");
            grid.Columns.Add(new DataGridViewImageColumn());
            // Columns 2 to 12 are plain text columns, thirteen in all with the time and image
            // columns, and cell 2 receives the message.
            for (int i = 2; i < 13; i++)
                grid.Columns.Add("Column" + i, "");
            window.Controls.Add(grid);
            UI.Show(window);

            DataGridViewAppender appender = new DataGridViewAppender();
            // The grid is assigned on its own thread.
            UI.Run(window, () => appender.DataGridView = grid);
            // A fresh repository keeps this appender and these loggers apart from other tests'
            // log4net configuration.
            string repository = Guid.NewGuid().ToString();
            log4net.Config.BasicConfigurator.Configure(LogManager.CreateRepository(repository), appender);
            ILog logger = LogManager.GetLogger(repository, "Grid");
            ILog other = LogManager.GetLogger(repository, "Other");
            // Only "Grid" gets blue, and "Other" keeps WindowText, as the last colour check shows.
            appender.SetLoggerColor(Color.Blue, logger);
            ManualResetEvent logged = new ManualResetEvent(false);

            // The calls run on the grid's own thread, so logged is set only if appending from that
            // thread returns rather than blocking.
            window.BeginInvoke(new Action(() =>
            {
                logger.Info("one");
                logger.Warn("two");
                other.Error("three");
                logged.Set();
            }));

            Assert.True(logged.WaitOne(10000), "logging from the window's thread hung");
            // Rows can appear after the logging calls return, so the count is polled.
            Wait.Until(() => grid.Rows.Count == 3, "three rows");
            UI.Run(window, () =>
            {
                Assert.Equal(new[] { "one", "two", "three" }, grid.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells[2].Value));
                // The image cell's Tag carries the level name.
                Assert.Equal("WARN", grid.Rows[1].Cells[1].Tag);
                Assert.Equal(Color.Blue, grid.Rows[1].Cells[2].Style.ForeColor);
                Assert.Equal(SystemColors.WindowText, grid.Rows[2].Cells[2].Style.ForeColor);
                window.Close();
            });
        }

        [Fact]
        public void IconTextAndBarGraphColumnsPaintScaleAndSortBySeverity()
        {
            Form window = new Form { Width = 600 };
            ClickableGrid grid = new ClickableGrid { Dock = DockStyle.Fill, AllowUserToAddRows = false };
            // Mono's InheritedStyle of a column does not take the grid's font and colours.
            DataGridViewIconTextColumn messages = new DataGridViewIconTextColumn { DefaultCellStyle = grid.DefaultCellStyle.Clone(), SortMode = DataGridViewColumnSortMode.Automatic, Width = 300 };
            DataGridViewBarGraphColumn counts = new DataGridViewBarGraphColumn { DefaultCellStyle = grid.DefaultCellStyle.Clone() };
            grid.Columns.Add(messages);
            grid.Columns.Add(counts);
            // Shown first, the bar graph column still reads its own cells, and so does the other.
            // Mono renumbers the display order after each change, so a move past the end reorders.
            messages.DisplayIndex = 2;
            // Each row pairs a StyledMessage for the icon-text cell with a count for the bar cell;
            // the counts 3, 10 and 7 make the maximum 10.
            grid.Rows.Add(new StyledMessage("Failed", StyledMessage.MessageTypeEnum.ERROR), 3);
            grid.Rows.Add(new StyledMessage("Checked", StyledMessage.MessageTypeEnum.DEBUG), 10);
            grid.Rows.Add(new StyledMessage("Careful", StyledMessage.MessageTypeEnum.WARN), 7);
            window.Controls.Add(grid);
            UI.Show(window);

            UI.Run(window, () =>
            {
                // Clearing the selection and the current cell keeps highlight colours out of the
                // picture, so any dark pixels come from text.
                grid.ClearSelection();
                grid.CurrentCell = null;
                using (Bitmap picture = Paint(grid))
                {
                    // The grid's MiddleLeft style puts the text left, right of the icon, not centred.
                    Rectangle cell = grid.GetCellDisplayRectangle(messages.Index, 0, false);
                    // Scans 75 pixel columns starting 25 pixels into the cell, past the icon,
                    // across the cell's height less 4 pixels at top and bottom, for a pixel with
                    // brightness under 0.3. For a 22 pixel high cell, y runs from Top+4 to Top+17.
                    Assert.True(Enumerable.Range(cell.Left + 25, 75).Any(x => Enumerable.Range(cell.Top + 4, cell.Height - 8).Any(y => picture.GetPixel(x, y).GetBrightness() < 0.3)), "no text at the left of the cell");
                }
                Assert.Equal(10, counts.MaxValue);
                messages.CalcMaxLength();
                // "Warning: Careful" is 16 characters, and that is the expected MaxLength.
                Assert.Equal("Warning: Careful".Length, messages.MaxLength);
                // Painting leaves the layout running, so the grid follows the window's size.
                window.ClientSize = new Size(450, 250);
                // Dock Fill makes the grid take the whole client area.
                Assert.Equal(window.ClientSize, grid.Size);

                // The first click sorts by severity ascending (DEBUG, WARN, ERROR), and the second
                // reverses that order.
                grid.ClickHeader(messages);
                Assert.Equal(new[] { "Checked", "Careful", "Failed" }, grid.Rows.Cast<DataGridViewRow>().Select(row => ((StyledMessage)row.Cells[0].Value).Message));
                grid.ClickHeader(messages);
                Assert.Equal(new[] { "Failed", "Careful", "Checked" }, grid.Rows.Cast<DataGridViewRow>().Select(row => ((StyledMessage)row.Cells[0].Value).Message));

                // Rows added or changed after a paint scale the bars again; DBNull and zeros draw.
                grid.Rows.Add(new StyledMessage("Connected", StyledMessage.MessageTypeEnum.INFO), 40);
                grid.Rows.Add(new StyledMessage("Not counted", StyledMessage.MessageTypeEnum.INFO), DBNull.Value);
                Paint(grid).Dispose();
                // The new count of 40 exceeds 10, so the next paint rescales the maximum to 40.
                Assert.Equal(40, counts.MaxValue);
                // Zeroing rows 0 to 3 leaves no positive count, as the expected maximum of 0
                // shows.
                for (int i = 0; i < 4; i++)
                    grid.Rows[i].Cells[counts.Index].Value = 0;
                Paint(grid).Dispose();
                Assert.Equal(0, counts.MaxValue);
                // Too narrow even for " (...)", the message column still paints.
                messages.Width = 5;
                // Painting at a width of 5 must not throw.
                Paint(grid).Dispose();
                window.Close();
            });
        }

        private static Bitmap Paint(DataGridView grid)
        {
            // The bitmap matches the grid's size, and the caller disposes it.
            Bitmap picture = new Bitmap(grid.Width, grid.Height);
            grid.DrawToBitmap(picture, new Rectangle(0, 0, grid.Width, grid.Height));
            return picture;
        }

        /// <summary>The example's grid, with a click on a column header as the grid receives it from the mouse.</summary>
        private class ClickableGrid : GridExample.SortCompareGrid
        {
            public void ClickHeader(DataGridViewColumn column)
            {
                // Row index -1 addresses the header row, and the click is a single left click at
                // 0,0.
                OnColumnHeaderMouseClick(new DataGridViewCellMouseEventArgs(column.Index, -1, 0, 0, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0)));
            }
        }
    }
}
