using System;
using System.Drawing;
using System.Windows.Forms;
using BarGraphColumn;
using IconTextColumn;
using log4net;
using log4netextensions;

namespace GridExample
{
    /// <summary>
    /// Shows the grid extensions: a log grid fed by DataGridViewAppender, with one logger in its
    /// own colour, and a grid with an icon + text column and a bar graph column. Run it from its
    /// output folder, where DataGridViewLogLevelCell finds Icons/.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Form window = new Form { Text = "Grid extensions", Size = new Size(1000, 600) };

            DataGridView logGrid = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false };
            // The columns in the order AppenderThread.PutInrow fills them; column 1 shows the level.
            logGrid.Columns.Add("Time", "Time");
            logGrid.Columns.Add(new DataGridViewImageColumn { HeaderText = "Level" });
            foreach (string name in new[] { "Message", "Logger", "Class", "Method", "File", "Line", "Thread", "Exception", "Message object", "Identity", "Domain" })
                logGrid.Columns.Add(name, name);

            // The icon cell cannot paint an empty row, so the grid has no new-row line. Under Mono
            // a column's InheritedStyle lacks the grid's font and colours, so both columns get them,
            // and only SortCompareGrid raises the SortCompare that sorts by severity.
            DataGridView messageGrid = new SortCompareGrid { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false };
            // A click on the message header sorts the rows by severity.
            messageGrid.Columns.Add(new DataGridViewIconTextColumn { HeaderText = "Message", Width = 300, DefaultCellStyle = messageGrid.DefaultCellStyle.Clone(), SortMode = DataGridViewColumnSortMode.Automatic });
            messageGrid.Columns.Add(new DataGridViewBarGraphColumn { HeaderText = "Count", Width = 300, DefaultCellStyle = messageGrid.DefaultCellStyle.Clone() });
            messageGrid.Rows.Add(new StyledMessage("Slow answer", StyledMessage.MessageTypeEnum.WARN), 25);
            messageGrid.Rows.Add(new StyledMessage("Checked the settings", StyledMessage.MessageTypeEnum.DEBUG), 12);
            messageGrid.Rows.Add(new StyledMessage("Game closed", StyledMessage.MessageTypeEnum.FATAL), 2);
            messageGrid.Rows.Add(new StyledMessage("Connected to the game", StyledMessage.MessageTypeEnum.INFO), 40);
            messageGrid.Rows.Add(new StyledMessage("Script error", StyledMessage.MessageTypeEnum.ERROR), 7);

            SplitContainer split = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal, SplitterDistance = 280 };
            split.Panel1.Controls.Add(logGrid);
            split.Panel2.Controls.Add(messageGrid);
            window.Controls.Add(split);

            ILog network = LogManager.GetLogger("Network");
            ILog storage = LogManager.GetLogger("Storage");
            DataGridViewAppender appender = new DataGridViewAppender();
            appender.DataGridView = logGrid;
            appender.SetLoggerColor(Color.DarkBlue, storage);
            log4net.Config.BasicConfigurator.Configure(appender);

            window.Shown += (sender, e) =>
            {
                foreach (ILog logger in new[] { network, storage })
                {
                    logger.Debug("Debug line");
                    logger.Info("Info line");
                    logger.Warn("Warning line");
                    logger.Error("Error line");
                    logger.Fatal("Fatal line");
                }
            };
            Application.Run(window);
        }
    }
}
