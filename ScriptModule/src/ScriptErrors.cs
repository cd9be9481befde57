using System;

namespace ScriptModule.ScriptErrors
{
    /// <summary>
    /// An error that the game wrote to its report file for a piece of code: the expression, the
    /// position in it, the game's own description and when it was read.
    /// </summary>
    public class ScriptError : ScriptModuleException
    {
        public ScriptError(string Message, string Expression, string Position, string Description, DateTime TimeStamp)
            : base(Message)
        {
            this.Expression = Expression;
            this.Position = Position;
            this.Description = Description;
            this.TimeStamp = TimeStamp;
        }

        public string Expression { get; private set; }
        public string Position { get; private set; }
        public string Description { get; private set; }
        public DateTime TimeStamp { get; private set; }
    }

    /// <summary>
    /// The code divided by zero.
    /// </summary>
    public class ZeroDivisor : ScriptError
    {
        public ZeroDivisor(string Message, string Expression, string Position, string Description, DateTime TimeStamp)
            : base(Message, Expression, Position, Description, TimeStamp)
        { }
    }

    /// <summary>
    /// The code did not compile because the game missed a symbol, e.g. ";".
    /// </summary>
    public class MissingSymbol : ScriptError
    {
        public MissingSymbol(string Message, string Expression, string Position, string Description, string Symbol, DateTime TimeStamp)
            : base(Message, Expression, Position, Description, TimeStamp)
        {
            this.Symbol = Symbol;
        }

        public string Symbol { get; private set; }
    }
}
