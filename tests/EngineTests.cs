/*
 * Drives the Engine end to end against a game process started by Game from a scripted mission, and
 * checks what the Engine's log grid shows and which codes the game prints. Each test starts an
 * EngineForm on the game's pipe through Start, which waits until the log reports the report parser
 * ready. The test then acts through a module or through mission lines, and closes the form on its
 * own thread. Logged finds the log grid by searching the control tree and reads its rows on the
 * form's thread through UI.Run. Results arrive asynchronously, so they are polled with Wait.Until.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Engine;
using ScriptModule;
using ScriptModule.ScriptErrors;
using Xunit;

namespace Tests
{
    public class EngineTests
    {
        /// <summary>Starts the Engine with both modules on the game's pipe, as Engine.exe does.</summary>
        private static EngineForm Start(Game game)
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            // Both module assemblies are loaded from the test output folder, so they must be
            // copied there.
            EngineForm engine = new EngineForm(game.PipeName, new[] { Path.Combine(folder, "ScriptModuleDemo.dll"), Path.Combine(folder, "SMTest.dll") });
            UI.Show(engine);
            // Tests act only after the log shows this line, so the report monitor is already
            // running.
            Wait.Until(() => Logged(engine, "Report parser ready."), "the report monitor");
            return engine;
        }

        private static DataGridView LogGrid(Control parent)
        {
            // The search is depth first: a grid directly in this control wins, then the first
            // child subtree that holds one, and the result is null if there is none.
            return parent.Controls.OfType<DataGridView>().FirstOrDefault()
                ?? parent.Controls.Cast<Control>().Select(LogGrid).FirstOrDefault(grid => grid != null);
        }

        private static bool Logged(EngineForm engine, string message)
        {
            bool found = false;
            DataGridView grid = LogGrid(engine);
            // Column 2 holds the message text, and StartsWith lets callers match just a prefix of
            // it.
            UI.Run(engine, () => found = grid.Rows.Cast<DataGridViewRow>().Any(row => ((string)row.Cells[2].Value).StartsWith(message)));
            return found;
        }

        [Fact]
        public void RequestsEndInResultsCompileErrorsAndTimeouts()
        {
            // As the assertions show, an "answer" line makes the game reply to that code with the
            // text after "=>", and an "error" line makes it report that error instead.
            using (Game game = new Game("answer group player => B 1-1-A", "error this code will not compile and throw an error => Error Missing ;"))
            {
                EngineForm engine = Start(game);
                Interaction interaction = engine.Modules[0].CreateNewInteraction("test");

                Assert.Equal("B 1-1-A", interaction.ExecuteCodeAndReturn("group player", 10).Return.GetData());
                Interaction.CodeCompileException compile = Assert.Throws<Interaction.CodeCompileException>(
                    () => interaction.ExecuteCodeAndReturn("this code will not compile and throw an error", 10));
                // The game's "Error Missing ;" reaches the caller as a MissingSymbol inside the
                // compile exception, with ";" parsed out as its symbol.
                Assert.Equal(";", Assert.IsType<MissingSymbol>(compile.InnerException).Symbol);
                // STOP freezes the game, so the request given timeout 1 gets no answer and throws;
                // CONT then resumes the game.
                game.Signal("STOP");
                Assert.Throws<Interaction.CodeTimeoutException>(() => interaction.ExecuteCodeAndReturn("group player", 1));
                game.Signal("CONT");

                // Close must run on the form's own thread.
                UI.Run(engine, engine.Close);
            }
        }

        [Fact]
        public void DangerAreaMakesTheDemoHintAndCountTheUnits()
        {
            // A "send" line makes the game push this event to the Engine without being asked.
            using (Game game = new Game("send [\"event\", \"player_enter_dangerarea\", [B 1-1-A:1, B 1-1-A:2]]"))
            {
                EngineForm engine = Start(game);

                // The two units listed in the event give the count of 2.
                Wait.Until(() => Logged(engine, "Number of units in danger area: 2"), "the demo's count");
                Assert.True(game.Received("hint 'You are now entering danger area!'"));

                UI.Run(engine, engine.Close);
            }
        }

        [Fact]
        public void MissionInitMakesSMTestSendItsBatches()
        {
            // The three answers serve the queries SMTest makes after the mission_init event that
            // the last line sends.
            using (Game game = new Game("answer units group player select 1 => B 1-1-A:2", "answer group player => B 1-1-A",
                "answer [units group player] => [[B 1-1-A:1, B 1-1-A:2]]", "send [\"event\", \"mission_init\", []]"))
            {
                EngineForm engine = Start(game);
                ScriptModuleBase smtest = engine.Modules.Single(module => module is SMTest.SMTest);
                Assert.All(smtest.UserProperties, setting => Assert.False(setting.SettingControl.Enabled));
                Assert.Equal(ScriptModuleState.Ready, smtest.State);

                // Once the third batch's code has arrived, the other two codes are checked without
                // waiting.
                Wait.Until(() => game.Received("B 1-1-A:2 groupchat 'present!'"), "the third batch");
                Assert.True(game.Received("B 1-1-A:2 sidechat 'hej'"));
                Assert.True(game.Received("leader B 1-1-A sidechat 'hello!!!'"));

                UI.Run(engine, engine.Close);
            }
        }
    }
}
