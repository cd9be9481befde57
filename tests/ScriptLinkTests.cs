using System.Collections.Generic;
using ArmaLibToNet;
using Xunit;

namespace Tests
{
    public class ScriptLinkTests
    {
        [Fact]
        public void ConnectsWritesReadsAndLoopsUntilTheGameExits()
        {
            using (Game game = new Game("answer group player => B 1-1-A", "answer hint \"ééé\" => done", "send [\"event\", \"mission_start\", []]"))
            {
                ScriptLink link = new ScriptLink();
                List<string> messages = new List<string>();
                DisconnectEventArgs disconnected = null;
                link.MessageEvent += (sender, e) => { lock (messages) messages.Add(e.Message); };
                link.DisconnectEvent += (sender, e) => disconnected = e;

                link.Connect(game.PipeName);
                link.Write("group player");
                Assert.Equal("B 1-1-A", link.ReadString(5000));
                link.Write("hint \"ééé\"");
                Assert.Equal("done", link.ReadString(5000));

                link.StartMessageLoop();
                Wait.Until(() => { lock (messages) return messages.Contains("[\"event\", \"mission_start\", []]"); }, "the game's message");
                game.Dispose();
                Wait.Until(() => disconnected != null && !link.MessageLoopRunning, "the disconnect");
                Assert.False(link.IsConnected);
                Assert.Single(messages);
            }
        }
    }
}
