using System;
using System.Threading;
using ArmaLibToNet;
using ScriptModule.ScriptErrors;

namespace ScriptModule
{
    /// <summary>
    /// One script event handed to a module, through which the module runs code in the game.
    /// Requests run one at a time: the game answers each with a plain value, or writes a script
    /// error to its report, which the Engine hands on with ReportResult and ReportError.
    /// </summary>
    public class Interaction
    {
        /// <summary>
        /// The Engine's connection to the game, which the code is written to.
        /// </summary>
        public static ScriptLink Link;

        private static readonly object RequestLock = new object();
        private static readonly object AnswerLock = new object();
        private static readonly ManualResetEvent AnswerArrived = new ManualResetEvent(false);
        private static bool Pending;
        private static object Answer;

        public Interaction(ScriptModuleBase ForInstance, string ScriptEventName, ArmaGenericType ScritpEventParameter)
        {
            this.ForInstance = ForInstance;
            this.ScriptEventName = ScriptEventName;
            this.ScritpEventParameter = ScritpEventParameter;
            GUID = Guid.NewGuid();
        }

        public ScriptModuleBase ForInstance { get; private set; }
        public string ScriptEventName { get; private set; }
        public ArmaGenericType ScritpEventParameter { get; private set; }
        public Guid GUID { get; private set; }

        public CodeResult ExecuteCodeAndReturn(ArmaGenericType Code, int TimeOutInSeconds)
        {
            return ExecuteCodeAndReturn(Code.GetData(), TimeOutInSeconds);
        }

        /// <summary>
        /// Sends the code and blocks the calling thread, which must not be the UI thread that
        /// delivers the answer, until the game answers or the timeout ends.
        /// </summary>
        public CodeResult ExecuteCodeAndReturn(string Code, int TimeOutInSeconds)
        {
            lock (RequestLock)
            {
                lock (AnswerLock)
                {
                    Pending = true;
                    Answer = null;
                    AnswerArrived.Reset();
                }
                Link.Write(Code);
                AnswerArrived.WaitOne(TimeOutInSeconds * 1000);
                object answer;
                lock (AnswerLock)
                {
                    Pending = false;
                    answer = Answer;
                }

                if (answer == null)
                    throw new CodeTimeoutException(string.Format("No answer to \"{0}\" within {1} seconds.", Code, TimeOutInSeconds));
                if (answer is MissingSymbol)
                    throw new CodeCompileException("The code did not compile.", (ScriptError)answer);
                if (answer is ScriptError)
                    throw (ScriptError)answer;
                return new CodeResult(new ArmaGenericType((string)answer));
            }
        }

        /// <summary>
        /// Hands the game's result to the pending request; with none pending it is dropped.
        /// </summary>
        public static void ReportResult(string Result)
        {
            Report(Result);
        }

        /// <summary>
        /// Hands a script error from the game's report to the pending request.
        /// </summary>
        public static void ReportError(ScriptError Error)
        {
            Report(Error);
        }

        private static void Report(object answer)
        {
            lock (AnswerLock)
            {
                if (!Pending || Answer != null)
                    return;
                Answer = answer;
            }
            AnswerArrived.Set();
        }

        /// <summary>
        /// What the game gave back for one piece of code.
        /// </summary>
        public class CodeResult
        {
            public CodeResult(ArmaGenericType Return)
            {
                this.Return = Return;
            }

            public ArmaGenericType Return { get; private set; }
        }

        /// <summary>
        /// The game did not compile the code; the inner exception is the MissingSymbol.
        /// </summary>
        public class CodeCompileException : ScriptModuleException
        {
            public CodeCompileException(string message, Exception inner)
                : base(message, inner)
            { }
        }

        /// <summary>
        /// The game gave no answer within the timeout.
        /// </summary>
        public class CodeTimeoutException : ScriptModuleException
        {
            public CodeTimeoutException(string message)
                : base(message)
            { }
        }
    }
}
