/*
 * Starts the engine window with the pipe name from the first argument, or prints the usage and
 * exits when no argument is given.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace Engine
{
    static class Program
    {
        /// <summary>
        /// Engine.exe &lt;pipe name&gt; &lt;module.dll&gt;...
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: Engine.exe <pipe name> <module.dll>...");
                return;
            }
            Application.EnableVisualStyles();
            // Every argument after the pipe name is a module assembly path, and there may be none.
            Application.Run(new EngineForm(args[0], args.Skip(1)));
        }
    }
}
