using System;

namespace ScriptModule
{
    /// <summary>
    /// The base of every exception that a module gets back from running code in the game.
    /// </summary>
    public class ScriptModuleException : Exception
    {
        public ScriptModuleException(string message)
            : base(message)
        { }

        public ScriptModuleException(string message, Exception inner)
            : base(message, inner)
        { }
    }
}
