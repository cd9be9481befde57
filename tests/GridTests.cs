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
            DataGridView grid = new DataGridView { Dock = DockStyle.Fill, AllowUserToAddRows = false };
            grid.Columns.Add("Time", "Time");
            grid.Columns.Add(new DataGridViewImageColumn());
            for (int i = 2; i < 13; i++)
                grid.Columns.Add("Column" + i, "");
            window.Controls.Add(grid);
            UI.Show(window);

            DataGridViewAppender appender = new DataGridViewAppender();
            UI.Run(window, () => appender.DataGridView = grid);
            string repository = Guid.NewGuid().ToString();
            log4net.Config.BasicConfigurator.Configure(LogManager.CreateRepository(repository), appender);
            ILog logger = LogManager.GetLogger(repository, "Grid");
            ILog other = LogManager.GetLogger(repository, "Other");
            appender.SetLoggerColor(Color.Blue, logger);
            ManualResetEvent logged = new ManualResetEvent(false);

            window.BeginInvoke(new Action(() =>
            {
                logger.Info("one");
                logger.Warn("two");
                other.Error("three");
                logged.Set();
            }));

            Assert.True(logged.WaitOne(10000), "logging from the window's thread hung");
            Wait.Until(() => grid.Rows.Count == 3, "three rows");
            UI.Run(window, () =>
            {
                Assert.Equal(new[] { "one", "two", "three" }, grid.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells[2].Value));
                Assert.Equal("WARN", grid.Rows[1].Cells[1].Tag);
                Assert.Equal(Color.Blue, grid.Rows[1].Cells[2].Style.ForeColor);
                Assert.Equal(SystemColors.WindowText, grid.Rows[2].Cells[2].Style.ForeColor);
                window.Close();
            });
        }

        [Fact]
        public void IconTextAndBarGraphColumnsPaintScaleAndSortBySeverity()
        {
            Form window = new Form();
            ClickableGrid grid = new ClickableGrid { Dock = DockStyle.Fill, AllowUserToAddRows = false };
            // Mono's InheritedStyle of a column does not take the grid's font and colours.
            DataGridViewIconTextColumn messages = new DataGridViewIconTextColumn { DefaultCellStyle = grid.DefaultCellStyle.Clone(), SortMode = DataGridViewColumnSortMode.Automatic };
            DataGridViewBarGraphColumn counts = new DataGridViewBarGraphColumn { DefaultCellStyle = grid.DefaultCellStyle.Clone() };
            grid.Columns.Add(messages);
            grid.Columns.Add(counts);
            grid.Rows.Add(new StyledMessage("Failed", StyledMessage.MessageTypeEnum.ERROR), 3);
            grid.Rows.Add(new StyledMessage("Checked", StyledMessage.MessageTypeEnum.DEBUG), 10);
            grid.Rows.Add(new StyledMessage("Careful", StyledMessage.MessageTypeEnum.WARN), 7);
            window.Controls.Add(grid);
            UI.Show(window);

            UI.Run(window, () =>
            {
                using (Bitmap picture = new Bitmap(grid.Width, grid.Height))
                    grid.DrawToBitmap(picture, new Rectangle(0, 0, grid.Width, grid.Height));
                Assert.Equal(10, counts.MaxValue);

                grid.ClickHeader(messages);
                Assert.Equal(new[] { "Checked", "Careful", "Failed" }, grid.Rows.Cast<DataGridViewRow>().Select(row => ((StyledMessage)row.Cells[0].Value).Message));
                grid.ClickHeader(messages);
                Assert.Equal(new[] { "Failed", "Careful", "Checked" }, grid.Rows.Cast<DataGridViewRow>().Select(row => ((StyledMessage)row.Cells[0].Value).Message));
                window.Close();
            });
        }

        /// <summary>The example's grid, with a click on a column header as the grid receives it from the mouse.</summary>
        private class ClickableGrid : GridExample.SortCompareGrid
        {
            public void ClickHeader(DataGridViewColumn column)
            {
                OnColumnHeaderMouseClick(new DataGridViewCellMouseEventArgs(column.Index, -1, 0, 0, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0)));
            }
        }
    }
}
