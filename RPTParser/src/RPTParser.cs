using System;
using System.Collections.Generic;
using System.Text;

using System.Runtime;
using System.Runtime.Remoting;
using System.Threading;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using log4net;

using ScriptModule;
using ScriptModule.ScriptErrors;

namespace RPTParser
{
    public class RPTParser
    {
        #region Global Variables
        private string ArmARPTFilename;
        /// <summary>
        /// How often the arma report file should be checked for updates. By default this is
        /// once every 500 milliseconds or 5 times per second.
        /// 
        /// Do not make this setting very low as the report file can be very large.
        /// </summary>
        public int UpdateFrequency = 500; // In milliseconds

        public List<ScriptError> ScriptErrorCollection = new List<ScriptError>();

        public log4net.ILog Logger;
        /// <summary>
        /// Volatile so that the monitor thread sees a stop request set from another thread.
        /// </summary>
        public volatile bool ExitMonitor = false;
        private bool _monitoring = false;
        #endregion


        /// <summary>
        /// If an error has been found in the Arma report file,
        /// the parser will fire an event with all the information about the error.
        /// 
        /// Used for showing the error in an error display window.
        /// </summary>
        public class RPTParsedErrorEventArgs : EventArgs
        {
            #region Private variables
            private string _expression;
            private string _position;
            private string _error;
            #endregion

            /// <summary>
            /// The arma expression the error was found in.
            /// </summary>
            public string Expression
            {
                get { return _expression; }
            }

            /// <summary>
            /// The position in the arma expression the error occurred.
            /// </summary>
            public string Position
            {
                get { return _position; }
            }

            /// <summary>
            /// The actual error that occurred.
            /// </summary>
            public string Error
            {
                get { return _error; }
            }

            /// <summary>
            /// Constructor... Strings are passed to eventargs.
            /// </summary>
            /// <param name="Expres"></param>
            /// <param name="Pos"></param>
            /// <param name="Err"></param>
            public RPTParsedErrorEventArgs(string Expres, string Pos, string Err)
            {
                _expression = Expres;
                _position = Pos;
                _error = Err;
            }
        }

        private delegate void RPTParsedErrorEventDel(RPTParsedErrorEventArgs e);
        public event EventHandler<RPTParsedErrorEventArgs> RPTParsedErrorEvent;
        /// <summary>
        /// This function calls the RPTParsedErrorEvent.
        /// If the RPTParsedErrorEvent event has not been specified in the Engine... Then a Exception will be thrown.
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnRPTParsedErrorEvent(RPTParsedErrorEventArgs e)
        {
            EventHandler<RPTParsedErrorEventArgs> handler = RPTParsedErrorEvent;

            // With no subscriber this throws instead of doing nothing.
            if (handler != null)
            {
                //If the delegate/event isn't null then invoke the event handler.
                handler(this, e);
            }
            else // If it is null, then raise an exception.
                throw new Exception("A eventhandler for the RPTParsedErrorEvent has not been set.");
        }
        
        /// <summary>
        /// This function starts the Arma report monitor.
        /// </summary>
        public void Begin()
        {
            // The path is fixed under the local application data folder, and the file must already
            // exist.
            ArmARPTFilename = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\ArmA\\arma.RPT";

            if (!File.Exists(ArmARPTFilename))
                throw new FileNotFoundException("Could not find the ArmA report file!", ArmARPTFilename);

            Thread RPTMonThread = new Thread(Monitor);
            RPTMonThread.Name = "ArmA Report Monitor Thread";
            RPTMonThread.Priority = ThreadPriority.BelowNormal;
            RPTMonThread.Start();
        }

        /// <summary>
        /// Indicates if the Monitor thread is open and running or not.
        /// </summary>
        public bool Monitoring
        {
            get { return _monitoring; }
        }

        /// <summary>
        /// Monitors the Arma report file.
        /// The main thread of the parser.
        /// </summary>
        private void Monitor()
        {
            // The share flags let the game keep writing to the report, and even replace it, while
            // this stream is open.
            FileStream FS = new FileStream(ArmARPTFilename, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete);
            // Starts at the end of the file, so only entries written after Begin are parsed and
            // earlier entries are ignored.
            FS.Position = FS.Length;

            Logger.Info(string.Format("Report parser ready.\nFile length: {0} bytes.", FS.Length));
            // 10485760 bytes is 10 × 1024 × 1024.
            if (FS.Length > 10485760) //10 mb
                Logger.Warn("Arma report file is large, over 10 mb!");
            
            string Rest = "";
            while (!ExitMonitor)
            {
                // This is set on every pass, so Monitoring becomes true only after the stream is
                // opened and the first size check has run.
                _monitoring = true;

                // The sleep comes before each size check, so new data is seen after a delay of at
                // least UpdateFrequency milliseconds.
                Thread.Sleep(UpdateFrequency);
                byte[] buffer = new byte[1024];

                if (FS.Length > FS.Position)
                {
                    // Reads at most 1024 bytes per poll. A larger backlog is handled over several
                    // polls; the part after the last line break waits for the rest of its line,
                    // so that each entry is parsed whole, on its own line.
                    int read = FS.Read(buffer, 0, buffer.Length);
                    // Decoding uses the system ANSI code page. A multi-byte character cut at the
                    // 1024 byte boundary decodes wrongly.
                    string data = Rest + Encoding.Default.GetString(buffer, 0, read);
                    Rest = data.Substring(data.LastIndexOf('\n') + 1);

                    foreach (string line in data.Substring(0, data.Length - Rest.Length).Split('\n'))
                        if (line.Trim().Length > 0)
                            Parse(line);
                }
            }

            // Reached only when ExitMonitor ends the loop. If an exception ends the thread,
            // Monitoring stays true and the stream is not closed.
            FS.Close();
            _monitoring = false;
        }

        /// <summary>
        /// Dissects a chunk of data from the Arma report
        /// and distributes to various parsers.
        /// </summary>
        /// <param name="Data"></param>
        private void Parse(string Data)
        {
            // Data is one line of the report, so an error entry starts it.
            if (Data.Trim().Length > 20 && Data.Trim().Substring(0, 20) == "Error in expression ")
            {
                #region Error Found!
                //This will extract the 3 main strings from the Arma error reader, which are:
                // 1 - The Expression
                // 2 - The Position
                // 3 - The Description

                int StartIndex1 = Data.IndexOf("<");
                // Every later search starts from the previous match. A line that has the prefix
                // but lacks any '<' or '>' in this order is no error that can be read, and is
                // logged as information.
                int EndIndex1 = StartIndex1 < 0 ? -1 : Data.IndexOf(">", StartIndex1);
                int StartIndex2 = EndIndex1 < 0 ? -1 : Data.IndexOf("<", EndIndex1);
                int EndIndex2 = StartIndex2 < 0 ? -1 : Data.IndexOf(">", StartIndex2);
                if (EndIndex2 < 0)
                {
                    Logger.Info(Data);
                    return;
                }

                // The slices take only the text between the brackets. For "Error in expression
                // <a/0|#|> Error position: <|#|> Error Zero divisor", Expression is "a/0|#|",
                // Position is "|#|" and Description is "Error Zero divisor".
                string Expression = Data.Substring(StartIndex1 + 1, EndIndex1 - StartIndex1 - 1);
                string Position = Data.Substring(StartIndex2 + 1, EndIndex2 - StartIndex2 - 1);
                string Description = Data.Substring(EndIndex2 + 1).Trim();

                Logger.Error("Error in expression:\n" + Expression + "\nIn Position:\n" + Position + "\nError:\n" + Description);


                AddException(Expression, Position, Description, DateTime.Now);
                OnRPTParsedErrorEvent(new RPTParsedErrorEventArgs(Expression, Position, Description));
                #endregion
            }
            else if (Data.Trim().Length > 12 && Data.Trim().Substring(0, 12) == "ErrorMessage")
            {
                // Critical Error...
                Logger.Fatal(Data.Trim());
            }
            else
            {
                Logger.Info(Data);
            }
        }

        /// <summary>
        /// Parses the data retrieved from the arma report and adds it
        /// to the script error collection.
        /// </summary>
        /// <param name="Expression"></param>
        /// <param name="ErrorPosition"></param>
        /// <param name="ErrorDescription"></param>
        /// <param name="TimeStamp"></param>
        private void AddException(string Expression, string ErrorPosition, string ErrorDescription, DateTime TimeStamp)
        {
            ScriptError SE;
            string ErrorDescParsed = ErrorDescription.ToLower().Trim();

            // This is a zero divisor error.
            if (ErrorDescParsed == "error zero divisor")
                SE = new ZeroDivisor("You divided by zero!", Expression, ErrorPosition, ErrorDescription, TimeStamp);

            // This is a missing symbol error.
            else if (ErrorDescription.Length > 13 && ErrorDescription.ToLower().Trim().Substring(0, 13) == "error missing")
            {
                // Skips the 13 characters of "error missing" plus the following separator. "Error
                // Missing ;" gives the symbol ";".
                string MissingSymbol = ErrorDescription.Substring(14).Trim();
                SE = new ScriptModule.ScriptErrors.MissingSymbol(
                    "Missing symbol " + MissingSymbol, Expression, ErrorPosition, ErrorDescription, MissingSymbol, TimeStamp);
            }

            // This error was not recognised.
            else
                SE = new ScriptModule.ScriptErrors.ScriptError("Unknown error", Expression, ErrorPosition, ErrorDescription, TimeStamp);

            // The list is filled on the monitor thread and has no locking. Readers on other
            // threads must synchronise access to it.
            ScriptErrorCollection.Add(SE);
        }
    }
}
