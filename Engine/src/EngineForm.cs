using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ArmaLibToNet;
using log4net;
using log4netextensions;
using ScriptModule;

namespace Engine
{
    /// <summary>
    /// The program that runs script modules: it shows their tab pages, their settings and a log
    /// grid, connects to the game through the pipe, follows the game's report file, hands game
    /// events and variable values to the modules and answers their requests.
    /// </summary>
    public class EngineForm : Form
    {
        private readonly List<ScriptModuleBase> _Modules = new List<ScriptModuleBase>();
        private readonly ScriptLink Link;
        private readonly RPTParser.RPTParser ReportParser = new RPTParser.RPTParser();
        private readonly ILog Logger = LogManager.GetLogger("Engine");
        private readonly string PipeName;

        public EngineForm(string PipeName, IEnumerable<string> ModuleFiles)
        {
            this.PipeName = PipeName;
            Text = "Script module engine";
            Size = new Size(1000, 700);

            TabControl tabs = new TabControl { Dock = DockStyle.Fill };
            DataGridView logGrid = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false };
            // The columns in the order AppenderThread.PutInrow fills them; column 1 shows the level.
            logGrid.Columns.Add("Time", "Time");
            logGrid.Columns.Add(new DataGridViewImageColumn { HeaderText = "Level" });
            foreach (string name in new[] { "Message", "Logger", "Class", "Method", "File", "Line", "Thread", "Exception", "Message object", "Identity", "Domain" })
                logGrid.Columns.Add(name, name);
            logGrid.Columns[2].Width = 400;
            SplitContainer split = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal, SplitterDistance = 350 };
            split.Panel1.Controls.Add(tabs);
            split.Panel2.Controls.Add(logGrid);
            Controls.Add(split);
            DataGridViewAppender appender = new DataGridViewAppender();
            appender.DataGridView = logGrid;
            log4net.Config.BasicConfigurator.Configure(appender);

            foreach (string file in ModuleFiles)
                foreach (Type type in Assembly.LoadFrom(file).GetTypes())
                    if (type.IsSubclassOf(typeof(ScriptModuleBase)) && !type.IsAbstract)
                        _Modules.Add((ScriptModuleBase)Activator.CreateInstance(type));
            foreach (ScriptModuleBase module in _Modules)
            {
                tabs.TabPages.AddRange(module.GUITabPages);
                tabs.TabPages.Add(SettingsPage(module));
            }

            Link = new ScriptLink(this);
            Interaction.Link = Link;
            Link.ConnectEvent += Link_ConnectEvent;
            Link.MessageEvent += Link_MessageEvent;
            Link.DisconnectEvent += (sender, e) => Logger.Warn(e.Message);
            ReportParser.Logger = LogManager.GetLogger("RPTParser");
            ReportParser.RPTParsedErrorEvent += ReportParser_RPTParsedErrorEvent;
            Shown += EngineForm_Shown;
            FormClosing += EngineForm_FormClosing;
        }

        public IList<ScriptModuleBase> Modules
        {
            get { return _Modules.AsReadOnly(); }
        }

        /// <summary>
        /// One row per setting: its name, its control, and its button where it has one.
        /// </summary>
        private static TabPage SettingsPage(ScriptModuleBase module)
        {
            TabPage page = new TabPage(module.Information.InstanceName + " settings");
            TableLayoutPanel table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 3, AutoScroll = true };
            int row = 0;
            foreach (ScriptModule_UserProperty setting in module.UserProperties)
            {
                table.Controls.Add(new Label { Text = setting.LongName, AutoSize = true }, 0, row);
                table.Controls.Add(setting.SettingControl, 1, row);
                if (setting.ButtonText != null)
                {
                    Button button = new Button { Text = setting.ButtonText, AutoSize = true };
                    button.Click += (sender, e) => setting.OnButtonClick(e);
                    table.Controls.Add(button, 2, row);
                }
                row++;
            }
            page.Controls.Add(table);
            return page;
        }

        private void EngineForm_Shown(object sender, EventArgs e)
        {
            foreach (ScriptModuleBase module in _Modules)
                module.Begin();
            Logger.Info("Connecting to the game on pipe " + PipeName + "...");
            Link.StartMessageLoop(PipeName);
        }

        private void EngineForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            foreach (ScriptModuleBase module in _Modules)
                module.End();
            // The monitor ends after its current poll, which may still parse and report.
            ReportParser.ExitMonitor = true;
            SpinWait.SpinUntil(() => !ReportParser.Monitoring, 2000);
            if (Link.MessageLoopRunning)
                Link.AbortMessageLoop(2000);
            if (Link.IsConnected)
                Link.Disconnect();
        }

        /// <summary>
        /// The game creates its report file before it opens the pipe, so the monitor starts here.
        /// </summary>
        private void Link_ConnectEvent(object sender, ConnectEventArgs e)
        {
            Logger.Info("Connected to the game.");
            ReportParser.Begin();
        }

        /// <summary>
        /// Runs on the window's thread: an event goes to the modules that listen for it, each on a
        /// thread of its own; a variable value goes to the watches of that variable; anything else
        /// is the result of the pending request.
        /// </summary>
        private void Link_MessageEvent(object sender, MessageEventArgs e)
        {
            ArmaGenericType[] items = null;
            if (e.Message.StartsWith("[") && e.Message.EndsWith("]"))
                items = e.ArmaGenericObject.ParseArray().ParseMixedArray();
            string kind = items != null && items.Length == 3 ? items[0].GetData() : null;

            if (kind == "\"event\"")
            {
                string name = items[1].ParseString();
                foreach (ScriptModuleBase module in _Modules)
                    if (module.DefaultScriptEvents != null && Array.IndexOf(module.DefaultScriptEvents, name) >= 0)
                        RunEvent(module, new Interaction(module, name, items[2]));
            }
            else if (kind == "\"var\"")
            {
                string name = items[1].ParseString();
                foreach (ScriptModuleBase module in _Modules)
                    lock (module.Watches)
                        foreach (VarWatch watch in module.Watches)
                            if (watch.VarName == name)
                                watch.Update(items[2], null);
            }
            else
            {
                Interaction.ReportResult(e.Message);
            }
        }

        private void RunEvent(ScriptModuleBase module, Interaction interaction)
        {
            Thread thread = new Thread(() =>
            {
                try
                {
                    module.OnScriptEvent(interaction);
                }
                catch (Exception ex)
                {
                    module.Logger.Error(interaction.ScriptEventName + " failed.", ex);
                }
            });
            thread.Name = interaction.ScriptEventName + " for " + module.Information.InstanceName;
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Raised on the monitor thread right after the error joined ScriptErrorCollection.
        /// </summary>
        private void ReportParser_RPTParsedErrorEvent(object sender, RPTParser.RPTParser.RPTParsedErrorEventArgs e)
        {
            Interaction.ReportError(ReportParser.ScriptErrorCollection[ReportParser.ScriptErrorCollection.Count - 1]);
        }
    }
}
