using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace Tests
{
    /// <summary>Runs the game stand-in (stubs/game) on a mission and keeps the codes it prints.</summary>
    sealed class Game : IDisposable
    {
        public readonly string PipeName = "test" + Guid.NewGuid().ToString("N").Substring(0, 8);
        private readonly Process process;
        private readonly List<string> codes = new List<string>();

        public Game(params string[] Mission)
        {
            string mission = Path.GetTempFileName();
            File.WriteAllLines(mission, Mission);
            string game = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/game/game");
            process = Process.Start(new ProcessStartInfo(game, PipeName + " " + mission)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                StandardOutputEncoding = Encoding.UTF8
            });
            process.OutputDataReceived += (sender, e) => { if (e.Data != null) lock (codes) codes.Add(e.Data.Trim()); };
            process.BeginOutputReadLine();
            Wait.Until(() => File.Exists("/tmp/scriptlink_" + PipeName), "the game's pipe");
        }

        public bool Received(string Code)
        {
            lock (codes)
                return codes.Contains(Code);
        }

        /// <summary>Sends a signal to the game, e.g. STOP to make it hang and CONT to resume it.</summary>
        public void Signal(string Name)
        {
            Process.Start("kill", "-" + Name + " " + process.Id).WaitForExit();
        }

        public void Dispose()
        {
            try
            {
                process.Kill();
            }
            catch (SystemException)
            {
                // It has exited, as it does when the client disconnects.
            }
            process.WaitForExit();
        }
    }
}
