using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ArmaLibToNet;
using Xunit;

namespace Tests
{
    public class ScriptLinkTests
    {
        [Fact]
        public void ConnectsWritesReadsAndLoopsUntilTheGameExits()
        {
            string longMessage = "[\"event\", \"mission_start\", \"" + new string('x', 70000) + "\"]";
            using (Game game = new Game("answer group player => B 1-1-A", "answer hint \"ééé\" => done", "error bad code => Error Missing ;", "send " + longMessage))
            using (Game other = new Game("answer group player => C 1-1-B", "send [\"event\", \"mission_end\", []]"))
            {
                ScriptLink link = new ScriptLink();
                List<string> messages = new List<string>();
                DisconnectEventArgs disconnected = null;
                link.MessageEvent += (sender, e) => { lock (messages) messages.Add(e.Message); };
                link.DisconnectEvent += (sender, e) => disconnected = e;

                link.Connect(game.PipeName);
                // The game answers nothing to code with an error, so the read times out.
                link.Write("bad code");
                Assert.Throws<TimeoutException>(() => link.ReadString(500));
                // A second link, to another pipe and for a window, leaves the first one's pipe alone.
                Form window = new Form();
                UI.Show(window);
                ScriptLink otherLink = new ScriptLink(window);
                otherLink.Connect(other.PipeName);
                otherLink.StartMessageLoop();
                link.Write("group player");
                Assert.Equal("B 1-1-A", link.ReadString(5000));
                link.Write("hint \"ééé\"");
                Assert.Equal("done", link.ReadString(5000));
                // Its window closes before the other game's message: that loop ends and closes its pipe.
                UI.Run(window, window.Close);
                Wait.Until(() => !otherLink.MessageLoopRunning && !otherLink.IsConnected, "the end of the closed window's loop");

                link.StartMessageLoop();
                Wait.Until(() => { lock (messages) return messages.Contains(longMessage); }, "the game's message");
                game.Dispose();
                Wait.Until(() => disconnected != null && !link.MessageLoopRunning, "the disconnect");
                Assert.False(link.IsConnected);
                Assert.Single(messages);
            }
        }
    }
}
