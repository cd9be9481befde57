using System;
using ArmaLibToNet;

namespace PipeExample
{
    /// <summary>
    /// Connects to the game through the pipe named on the command line, sends each line typed on
    /// standard input as code and prints the game's result with its type.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            ScriptLink link = new ScriptLink();
            Console.WriteLine("Connecting to pipe " + args[0] + "...");
            link.Connect(args[0]);
            Console.WriteLine("Connected. Type code, one line at a time.");

            string code;
            while ((code = Console.ReadLine()) != null)
            {
                link.Write(code);
                ArmaGenericType result = link.ReadArmaType(10000);
                Console.WriteLine("{0}: {1}", result.GetArmaType(), result);
                if (result.GetArmaType() == ArmaGenericType.ArmaType.Array)
                    foreach (ArmaGenericType item in result.ParseArray().ParseMixedArray())
                        Console.WriteLine("  {0}: {1}", item.GetArmaType(), item);
            }
            link.Disconnect();
        }
    }
}
