/*
 * Connects as a client to a named pipe and exchanges NUL-terminated text messages over it. Connect
 * opens the pipe, Write sends UTF-8 text, and ReadString reads synchronously, queueing extra
 * NUL-separated parts of one read for later calls. StartMessageLoop instead runs a background
 * thread that connects when given a pipe name and peeks the pipe. That thread raises MessageEvent
 * for every part it reads, then DisconnectEvent when the pipe fails, unless it was asked to stop.
 * With a window Control, events go through its Invoke; the pipe handle, connection flag and read
 * buffers are shared by the caller and these threads.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Forms;

namespace ArmaLibToNet
{    
    public class ConnectEventArgs : EventArgs
    {
        private string message;
        private DateTime date;
        public ConnectEventArgs(string s, DateTime d)
        {
            message = s;
            date = d;
        }

        public string Message
        {
            get { return message; }
        }

        public DateTime Time
        {
            get { return date; }
        }
    }

    public class DisconnectEventArgs : EventArgs
    {
        private string message;
        private DateTime date; 
        public DisconnectEventArgs(string s, DateTime d)
        {
            message = s;
            date = d;
        }

        public string Message
        {
            get { return message; }
        }

        public DateTime Time
        {
            get { return date; }
        }
    }

    /// <summary>
    /// Also holds an ArmaGenericType built from the text, so the tag is guessed when the event args
    /// are created; an empty message keeps the default String tag.
    /// </summary>
    public class MessageEventArgs : EventArgs
    {
        private string message;
        private int length;
        private DateTime date;
        private ArmaGenericType agt;

        public MessageEventArgs(string s, int l, DateTime d)
        {
            message = s;
            length = l;
            date = d;
            agt = new ArmaGenericType(s);
        }

        public string Message
        {
            get { return message; }
        }

        public int Length
        {
            get { return length; }
        }

        public DateTime Time
        {
            get { return date; }
        }

        public ArmaGenericType ArmaGenericObject
        {
            get { return agt; }
        }
    }    

    public class ScriptLink
    {
        /// <summary>
        /// Optional window whose Invoke runs event handlers on its thread; when null, events are
        /// raised on the connecting or loop thread.
        /// </summary>
        private Control mwnd;

        private event EventHandler<ConnectEventArgs> _ConnectEvent;
        private event EventHandler<DisconnectEventArgs> _DisconnectEvent;
        private event EventHandler<MessageEventArgs> _MessageEvent;

        private delegate void OnConnectEventDel(ConnectEventArgs e);
        private delegate void OnDisconnectEventDel(DisconnectEventArgs e);
        private delegate void OnMessageEventDel(MessageEventArgs e);

        /// <summary>
        /// Connect joins it into the path \\server\pipe\scriptlink_ followed by this name; the
        /// default server "." means the local machine.
        /// </summary>
        private string _PipeName;
        private string _ServerName = ".";

        /// <summary>
        /// Each instance has its own pipe handle and read buffer, so links to different pipes
        /// do not mix.
        /// </summary>
        private IntPtr pipe;
        private static EventWaitHandle wh = new AutoResetEvent(false);

        /// <summary>
        /// Set only after Connect succeeds and cleared by Disconnect; Write, ReadString and both
        /// name setters test it.
        /// </summary>
        private bool _IsConnected;                       
        
        private Thread MessageThread;
        /// <summary>
        /// Text of the latest pipe read, written by the reader thread and read after the join; null
        /// means nothing arrived in time.
        /// </summary>
        private volatile string StringRead;
        /// <summary>
        /// Parts left over from a read that carried several NUL-separated messages, handed out one
        /// per ReadString call before the pipe is read again.
        /// </summary>
        private volatile string[] StringsRead;
        private volatile bool _MessageLoopRunning;
        /// <summary>
        /// Asks the loop to stop at its next peek; the loop clears it, and the running flag, when
        /// it exits.
        /// </summary>
        private volatile bool _AbortMessageLoop;
        #region Events

        public event EventHandler<ConnectEventArgs> ConnectEvent
        {
            add { _ConnectEvent += value; }
            remove { _ConnectEvent -= value; }
        }

        /// <summary>
        /// The delegate is copied to a local first, so a handler removed on another thread between
        /// the null test and the call cannot leave a null delegate to invoke.
        /// </summary>
        protected virtual void OnConnectEvent(ConnectEventArgs e)
        {
            EventHandler<ConnectEventArgs> ev = _ConnectEvent;
            if (ev != null)
                ev(this, e);
        }

        public event EventHandler<DisconnectEventArgs> DisconnectEvent
        {
            add { _DisconnectEvent += value; }
            remove { _DisconnectEvent -= value; }
        }

        protected virtual void OnDisconnectEvent(DisconnectEventArgs e)
        {
            EventHandler<DisconnectEventArgs> ev = _DisconnectEvent;
            if (ev != null)
                ev(this, e);
        }

        public event EventHandler<MessageEventArgs> MessageEvent
        {
            add { _MessageEvent += value; }
            remove { _MessageEvent -= value; }
        }
        
        protected virtual void OnMessageEvent(MessageEventArgs e)
        {
            EventHandler<MessageEventArgs> ev = _MessageEvent;
            if (ev != null) 
                ev(this, e);
        }
        #endregion

        #region Properties
        // Public Properties
        public string PipeName
        {
            get { return _PipeName; }
            set { if(_IsConnected) throw new Exception("Cant change name of pipe while connected"); else _PipeName = value; }
        }
        public string ServerName
        {
            get { return _ServerName; }
            set { if (_IsConnected) throw new Exception("Cant change name of pipe while connected"); else _ServerName = value; }
        }
        // Public Read-Only Properties
        public bool IsConnected { get { return _IsConnected; } }
        #endregion

        #region Constructors
        public ScriptLink() { }

        public ScriptLink(Control CallingWindow) { mwnd = CallingWindow; }
        #endregion

        #region Connection & Disconnection
        /// <summary>
        /// Retries CreateFile once a second for as long as GetLastError reports 2, so the call
        /// blocks until that code changes; any other nonzero code ends the loop and throws below.
        /// </summary>
        public int Connect()
        {
            if (_IsConnected)
                throw new Exception("Already connected. Disconnect first");
            pipe = new IntPtr(); 
            do
            {                
                pipe = Kernel32Exposure.CreateFile(
                    @"\\" + _ServerName + @"\pipe\scriptlink_" + _PipeName,
                    0xC0000000u,
                    3u,
                    null,
                    3u,
                    0u,
                    0u);

                // Sleeps after every nonzero code, so e.g. code 231 still waits one second before
                // the switch throws "All pipe instances are busy.".
                if (Kernel32Exposure.GetLastError() != 0)
                    Thread.Sleep(1000);
            }
            while (Kernel32Exposure.GetLastError() == 2);
            switch (Kernel32Exposure.GetLastError())
            { 
                case 0:
                    break;
                case 230:
                    throw new Exception("The pipe state is invalid.");                    
                case 231: 
                    throw new Exception("All pipe instances are busy.");
                case 232:
                    throw new Exception("The pipe is being closed.");
                default:
                    throw new Exception("Error code: " + Kernel32Exposure.GetLastError());
            }

            // The flag is set before the event, so a ConnectEvent handler can already Write or
            // read.
            _IsConnected = true;
            // Invoke runs the handler on the window's thread and waits for it, which needs the
            // window's handle to have been created.
            if (mwnd != null)
                mwnd.Invoke(new OnConnectEventDel(OnConnectEvent), new ConnectEventArgs("Message loop ended.", DateTime.Now));
            else
                OnConnectEvent(new ConnectEventArgs("Message loop ended.", DateTime.Now));
            return 0;
        }

        public int Connect(string NameOfPipe)
        {
            _PipeName = NameOfPipe;
            return Connect();
        }

        public int Connect(string NameOfPipe, string NameOfServer)
        {
            _PipeName = NameOfPipe;
            _ServerName = NameOfServer;            
            return Connect();
        }

        /// <summary>
        /// Neither the handle nor the flag is checked first. A running message loop then fails its
        /// next peek and, with IsConnected already false, reports "Disconnected and exiting message
        /// loop.".
        /// </summary>
        public void Disconnect()
        {
            Kernel32Exposure.CloseHandle(pipe);
            _IsConnected = false;
        }
        #endregion

        #region Read & Write
        public ArmaGenericType ReadArmaType()
        {
            return new ArmaGenericType(ReadString(60000));
        }

        public ArmaGenericType ReadArmaType(int TimeOutInMiliSeconds)
        {
            return new ArmaGenericType(ReadString(TimeOutInMiliSeconds));
        }

        // Synchronous read function with timeout
        public string ReadString()
        {
            return ReadString(60000);
        }

        /// <summary>
        /// A part queued by an earlier read is returned first without touching the pipe. Otherwise
        /// one read is made, one trailing NUL is dropped and, if NULs remain, the first part is
        /// returned and the rest queued. E.g. a\0b\0 becomes a\0b, returns a and queues b; the next
        /// call returns b and leaves an empty queue.
        /// </summary>
        public string ReadString(int TimeOutInMilliSeconds)
        {
            if (!_IsConnected)
                throw new Exception("Not connected!");
            // Cleared first, so a reader that times out leaves null, which is how the timeout is
            // noticed below.
            StringRead = null;

            if (StringsRead != null && StringsRead.Count() > 0)
            {
                StringRead = StringsRead[0];
                string[] sr = new string[StringsRead.Count()-1];
                for (int i = 0; i < StringsRead.Count() - 1; i++)
                    sr[i] = StringsRead[i + 1];
                StringsRead = sr;
                return StringRead;
            }

            // Reading on another thread gives a timeout on a blocking ReadFile; a timeout of 0 or
            // less blocks without limit. Nothing read within the timeout throws TimeoutException.
            if (TimeOutInMilliSeconds > 0)
            {
                Thread AsyncReaderThread = new Thread(new ThreadStart(AsyncRead));
                AsyncReaderThread.IsBackground = true;
                AsyncReaderThread.Start();                
                AsyncReaderThread.Join(TimeOutInMilliSeconds);
                if (AsyncReaderThread.IsAlive)
                    AsyncReaderThread.Abort();
                AsyncReaderThread = null;
                if (StringRead == null)
                    throw new TimeoutException("Nothing was read within " + TimeOutInMilliSeconds + " ms.");
            }
            else
                AsyncRead();

            if (StringRead.EndsWith("\0"))
                StringRead = StringRead.Substring(0, StringRead.Length - 1);
            if(StringRead.Contains('\0'))
            {
                StringsRead = StringRead.Split('\0');
                StringRead = StringsRead[0];
                string[] sr = new string[StringsRead.Count() - 1];
                for (int i = 0; i < StringsRead.Count() - 1; i++)
                    sr[i] = StringsRead[i + 1];
                StringsRead = sr;
                return StringRead;
            }
            else
            {
                StringsRead = null;
                return StringRead;
            }            
        }
        #endregion

        #region MessageLoop
        // Message Loop            
        public bool StartMessageLoop(string PipeName, string ServerName)
        {             // Asynchronously            
            // With no open connection a pipe name is required, as the loop then connects by
            // itself; an empty name with an open connection reuses that pipe.
            if (!_IsConnected && PipeName == "") 
                throw new Exception("Not connected!");

            try
            {
                StringRead = null;
                MessageThread = new Thread(new ParameterizedThreadStart(MessageLoop));
                MessageThread.Name = "ScriptLinkMessageLoop";
                // Set before the thread starts, since the loop's Connect reads it through
                // ServerName.
                _ServerName = ServerName;
                MessageThread.IsBackground = true;
                MessageThread.Start(PipeName);
                return true;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public bool StartMessageLoop(string PipeName)
        {
            return StartMessageLoop(PipeName, ".");
        }

        public bool StartMessageLoop()
        {
            return StartMessageLoop("", ".");
        }

        // may cause errors/memory leaks if the thread is not connected to this instance
        // pray you dont have to use it
        public bool AbortMessageLoop(int TimeOut)
        {
            // The loop tests the stop flag only between peeks; if it has not ended within TimeOut
            // ms it is aborted and false is returned. A loop stopped this way raises no
            // DisconnectEvent and leaves the pipe open, so the link stays connected.
            if (_MessageLoopRunning)
            {
                _AbortMessageLoop = true;   // First Try to exit loop gracefully

                bool exitSuccesfully = MessageThread.Join(TimeOut);  // Wait until loop ends
                if (!exitSuccesfully)   // If not: Abort
                    MessageThread.Abort();

                MessageThread = null;   // Reset the object (will cause memloss if thread doesnt exit)
                
                return exitSuccesfully;
            }
            throw new Exception("The message loop for this instance is not running");
        }

        public bool AbortMessageLoop()
        {
            return AbortMessageLoop(10000);        
        }

        public bool MessageLoopRunning
        {
            get { return _MessageLoopRunning; }
        }

        /// <summary>
        /// Runs on the loop thread: with a pipe name it closes any open pipe and connects to that
        /// one; without a name it needs the existing connection. Exceptions thrown here occur on
        /// that background thread and never reach the caller of StartMessageLoop.
        /// </summary>
        private void MessageLoop(object PipeName)
        {            
            if(_MessageLoopRunning)
                throw new Exception("Message loop is already running in this instance.");
            _MessageLoopRunning = true;
            // Connect if not connected
            if (_IsConnected && !string.IsNullOrEmpty((string)PipeName))            
                Disconnect();

            if (!_IsConnected && !string.IsNullOrEmpty((string)PipeName))            
                Connect((string)PipeName, ServerName);                            

            if (!_IsConnected)
                throw new Exception("Not connected!");

            byte[] bAvail = new byte[256];
            byte[] bLeftThisMessage = new byte[256];            
            // Each pass peeks without reading and, when nothing waits, peeks again at once; the
            // loop ends when the peek fails, as after the handle is closed or the server breaks
            // the pipe, or when a stop is asked.
            while (Kernel32Exposure.PeekNamedPipe(pipe, null, 0, null, bAvail, bLeftThisMessage) && !_AbortMessageLoop)
            {
                // The message's count is read as the 32-bit number it is.
                UInt32 thismsgleft = BitConverter.ToUInt32(bLeftThisMessage, 0);
                if (thismsgleft > 0)
                {
                    // Reads exactly the bytes the peek reported left in this message, so one
                    // ReadFile takes it whole whatever its length.
                    string msg = SyncRead(thismsgleft);                    
                    // One trailing NUL is dropped before splitting, so a\0b\0 gives the parts a
                    // and b with no empty part at the end.
                    if (msg.EndsWith("\0"))
                        msg = msg.Substring(0, msg.Length - 1);

                    string[] msgs;
                    if (msg.Contains('\0'))
                        msgs = msg.Split('\0');
                    else
                    {
                        msgs = new string[1];
                        msgs[0] = msg;
                    }

                    DateTime rdate = DateTime.Now;
                    foreach (string thismsg in msgs)
                    {
                        if (mwnd != null)
                        {
                            // A window that is being or has been disposed takes no more messages:
                            // the pipe is closed and the loop ends as if aborted.
                            if (mwnd.Disposing || mwnd.IsDisposed)
                            {
                                Disconnect();
                                _AbortMessageLoop = true;
                                // Leaves only the loop over parts; the while test then sees the
                                // stop flag and ends, and the block below is skipped, the pipe
                                // being already closed.
                                break;
                            }
                            else
                                mwnd.Invoke(new OnMessageEventDel(OnMessageEvent), new MessageEventArgs(thismsg, thismsg.Length, rdate));
                        }
                        else
                            OnMessageEvent(new MessageEventArgs(thismsg, thismsg.Length, rdate));
                    }
                }  
            }

            // Executed once the handle to the pipe is invalid

            if (!_AbortMessageLoop)
            {
                // IsConnected is still true when the server closed the pipe and false when
                // Disconnect was called from outside, which picks the text.
                string message = (IsConnected) ? "Server (Arma) disconnected. Disconnecting and exiting message loop." : "Disconnected and exiting message loop.";
                if (mwnd != null)
                {
                    // A disposed window gets no event; the pipe is closed all the same.
                    if (!mwnd.Disposing && !mwnd.IsDisposed)
                        mwnd.Invoke(new OnDisconnectEventDel(OnDisconnectEvent), new DisconnectEventArgs(message, DateTime.Now));
                }
                else
                    OnDisconnectEvent(new DisconnectEventArgs(message, DateTime.Now));
                Disconnect();
            }
            _MessageLoopRunning = false;
            _AbortMessageLoop = false;  // Acknowledge quit command
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Blocks in one ReadFile of at most 2048 bytes and leaves the decoded text in StringRead;
        /// ReadString runs it on its own thread for a timeout, or directly.
        /// </summary>
        private void AsyncRead()
        {
            byte[] data = new byte[2048];
            byte[] bytesRead = new byte[10];
            Kernel32Exposure.ReadFile(pipe, data, 2048, bytesRead, 0);
            StringRead = Encoding.Default.GetString(data, 0, BitConverter.ToInt16(bytesRead, 0));
        }

        /// <summary>
        /// The message loop passes the size PeekNamedPipe reported, so the buffer fits the message;
        /// white space at both ends is trimmed from the text.
        /// </summary>
        private string SyncRead(uint BytesToRead)
        {
            byte[] data = new byte[BytesToRead];
            byte[] bytesRead = new byte[10];
            Kernel32Exposure.ReadFile(pipe, data, BytesToRead, bytesRead, 0);
            // Uses the system's ANSI code page, whereas Write sends UTF-8. The count is a 32-bit
            // number, as a message can be longer than 32767 bytes.
            return Encoding.Default.GetString(data, 0, BitConverter.ToInt32(bytesRead, 0)).Trim();
        }
        #endregion

        #region Write
        /// <summary>
        /// Sends Raw unchanged, so quotes or braces go out only if Raw already has them.
        /// </summary>
        public void Write(ArmaGenericType Message)
        {
            Write(Message.GetData());
        }

        public void Write(ArmaArray Message)
        {
            Write(Message.GetData());
        }

        /// <summary>
        /// Each message ends in one NUL, the separator that ReadString and the message loop split
        /// received text on.
        /// </summary>
        public void Write(string Message)
        {
            if (!_IsConnected)
                throw new Exception("Not connected!");

            byte[] bytes = Encoding.UTF8.GetBytes(Message + "\0");
            byte[] bytesWritten = new byte[256];
            // The UTF-8 bytes of the message with its terminating NUL, counted in bytes.
            Kernel32Exposure.WriteFile(pipe, bytes, (uint)bytes.Length, bytesWritten, 0);
            // On a pipe this waits until the other end has read all written bytes, so Write can
            // block.
            Kernel32Exposure.FlushFileBuffers(pipe);
        }
        #endregion
    }
}
