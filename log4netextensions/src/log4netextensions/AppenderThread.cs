/*
 * Moves logging events onto a DataGridView from a background worker thread. Callers enqueue an
 * event and its colour under a lock and signal an AutoResetEvent. The worker, started in the
 * constructor, dequeues one item at a time, builds a row with a level icon and the event's fields,
 * and adds it to the grid on the UI thread through Invoke. Level icons come from embedded
 * resources and are shrunk to text height when the image column does not scale them. Disposing the
 * grid or calling AbortThread sets the exit flag and wakes the worker so its loop ends.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using log4net.Core;

namespace log4netextensions {
    internal class AppenderThread {
        private Thread t;
        private volatile bool ExitThread = false;
        private DataGridView _DGView;

        public AppenderThread(DataGridView DataGridView) {
            this._DGView = DataGridView;
            // The grid's column 1 must be a DataGridViewImageColumn, since PutInrow places the
            // level icon there.
            dgvic = (DataGridViewImageColumn)_DGView.Columns[1];

            // Load the level icons from the embedded resources.
            ALL = System.Drawing.Image.FromStream(myAssembly.GetManifestResourceStream("log4netextensions.Icons.information_bad.png"));
            DEBUG = System.Drawing.Image.FromStream(myAssembly.GetManifestResourceStream("log4netextensions.Icons.check.png"));
            INFO = System.Drawing.Image.FromStream(myAssembly.GetManifestResourceStream("log4netextensions.Icons.information.png"));
            WARN = System.Drawing.Image.FromStream(myAssembly.GetManifestResourceStream("log4netextensions.Icons.warning.png"));
            ERROR = System.Drawing.Image.FromStream(myAssembly.GetManifestResourceStream("log4netextensions.Icons.error.png"));
            FATAL = System.Drawing.Image.FromStream(myAssembly.GetManifestResourceStream("log4netextensions.Icons.fatal.png"));

            // Shrink the icons to the height of a text line when the column does not scale them.
            if (dgvic.ImageLayout == DataGridViewImageCellLayout.Normal || dgvic.ImageLayout == DataGridViewImageCellLayout.NotSet) {
                // The Graphics on the ALL image is used only to measure "Tj" in the grid's default
                // font; the measured box becomes the size each icon is fitted into.
                using (Graphics g = Graphics.FromImage(ALL)) {
                    SizeF textSize = g.MeasureString("Tj", _DGView.DefaultCellStyle.Font);
                    Size iconSize = new Size(Convert.ToInt32(textSize.Width), Convert.ToInt32(textSize.Height));
                    ALL = resizeImage(ALL, iconSize);
                    DEBUG = resizeImage(DEBUG, iconSize);
                    INFO = resizeImage(INFO, iconSize);
                    WARN = resizeImage(WARN, iconSize);
                    ERROR = resizeImage(ERROR, iconSize);
                    FATAL = resizeImage(FATAL, iconSize);
                }
            }

            // Disposal of the grid stops the worker, which would otherwise stay blocked on the
            // event.
            _DGView.Disposed += new EventHandler(_DGView_Disposed);

            // Start the worker thread.
            t = new Thread(new ThreadStart(WaitingThread));
            t.Name = "LoggerThread";
            t.Start();
        }

        private void _DGView_Disposed(object sender, EventArgs e) {
            ExitThread = true;
            AREWaitingThread.Set();
        }

        /// <summary>
        /// Shared by callers of Enqueue and by the worker; every Enqueue and Dequeue happens under
        /// a lock on this queue.
        /// </summary>
        private Queue<logEvplusColor> logQueue = new Queue<logEvplusColor>();
        /// <summary>
        /// Auto-reset, so each Set releases one wait; a Set with no waiter stays signalled, so an
        /// item queued just before the worker waits is still picked up.
        /// </summary>
        private AutoResetEvent AREWaitingThread = new AutoResetEvent(false);
        private struct logEvplusColor {
            public LoggingEvent loggingEvent;
            public System.Drawing.Color Color;

            public logEvplusColor(LoggingEvent logEv, Color Col) {
                loggingEvent = logEv;
                Color = Col;
            }

        }

        public void Enqueue(LoggingEvent loggingEvent, Color Color) {
            lock (logQueue) {
                logQueue.Enqueue(new logEvplusColor(loggingEvent, Color));
            }
            AREWaitingThread.Set();
        }

        public void AbortThread() {
            ExitThread = true;
            AREWaitingThread.Set();
            t.Abort();
            t = null;
        }

        private void WaitingThread() {
            while (!ExitThread && _DGView != null) {
                // An empty queue parks the worker until Enqueue or a shutdown signals the event,
                // after which the loop checks the flag and the queue again.
                if (logQueue.Count == 0) {
                    AREWaitingThread.WaitOne();

                } else {
                    logEvplusColor lepc;
                    lock (logQueue) {
                        lepc = logQueue.Dequeue();
                    }
                    // The row is built and marshalled to the UI thread outside the lock, so a UI
                    // thread that logs meanwhile does not wait on a worker that waits on it.
                    PutInrow(lepc);
                }
            }
        }



        private void PutInrow (logEvplusColor lepc) {
            if (_DGView == null) return;
            LoggingEvent loggingEvent = lepc.loggingEvent;
            System.Drawing.Color Color = lepc.Color;

            DataGridViewRow row = new DataGridViewRow();
            System.Drawing.Image img = null;
            string lvl = loggingEvent.Level.Name;
            // Level names other than the six listed leave img null, so the icon cell shows no
            // image.
            switch (lvl) {
            case "ALL": img = ALL; break;
            case "DEBUG": img = DEBUG; break;
            case "INFO": img = INFO; break;
            case "WARN": img = WARN; break;
            case "ERROR": img = ERROR; break;
            case "FATAL": img = FATAL; break;
            }

            // Values follow the grid's column order: time, icon, message, logger, class, method,
            // file, line, thread, exception, message object, identity, domain; the grid's columns
            // must be laid out to match.
            row.CreateCells(_DGView,
                loggingEvent.TimeStamp,
                img,
                loggingEvent.RenderedMessage,
                loggingEvent.LoggerName,
                loggingEvent.LocationInformation.ClassName,
                loggingEvent.LocationInformation.MethodName,
                loggingEvent.LocationInformation.FileName,
                loggingEvent.LocationInformation.LineNumber,
                loggingEvent.ThreadName,
                loggingEvent.ExceptionObject,
                loggingEvent.MessageObject,
                loggingEvent.Identity,
                loggingEvent.Domain);

            // The level name is kept in the icon cell's Tag and shown as its tooltip, since the
            // cell itself holds only the image.
            row.Cells[1].Tag = loggingEvent.Level.Name;
            row.Cells[1].ToolTipText = loggingEvent.Level.Name;

            // Every cell gets the colour the appender chose for this event's logger.
            foreach (DataGridViewCell cell in row.Cells) {
                cell.Style.ForeColor = Color;
            }
            AddRow(row);
        }

        /// <summary>
        /// Returns int so that AddRow fits a delegate Invoke can call with the row.
        /// </summary>
        private delegate int AddRowDel(DataGridViewRow row);

        private static System.Threading.Mutex addrowmutx = new System.Threading.Mutex(false, "AddRowLock");

        private int AddRow(DataGridViewRow row) {
            // A grid that is gone, being disposed or without a parent, or a shutdown in progress,
            // drops the row.
            if (_DGView == null || _DGView.Disposing || _DGView.Parent == null || ExitThread) return 0;

            if (_DGView.InvokeRequired) {
                if (ExitThread) {
                    return 0;
                } else {
                    // Invoke blocks the worker until the UI thread has added the row, so rows
                    // appear in queue order; the checks above run again there, since the grid
                    // may be disposed before the call gets its turn. A grid closed since the
                    // checks makes Invoke throw, and the row is dropped.
                    try {
                        _DGView.Invoke(new AddRowDel(AddRow), row);
                    } catch (InvalidOperationException) {
                    }
                };
            } else {
                _DGView.Rows.Add(row);
            }
            return 0;
        }

        private delegate void SuspendDel();
        private delegate void ResumeLayoutDel();

        #region Icons
        private Assembly myAssembly = System.Reflection.Assembly.GetExecutingAssembly();
        private DataGridViewImageColumn dgvic;
        private System.Drawing.Image ALL;
        private System.Drawing.Image DEBUG;
        private System.Drawing.Image INFO;
        private System.Drawing.Image WARN;
        private System.Drawing.Image ERROR;
        private System.Drawing.Image FATAL;

        #endregion Icons

        #region Bitmap

        /// <summary>
        /// Fits the image into the box while keeping its aspect ratio by using the smaller ratio:
        /// 16x16 into 24x14 gives ratios 1.5 and 0.875, so the result is 14x14.
        /// </summary>
        private static System.Drawing.Image resizeImage(System.Drawing.Image imgToResize, Size size) {
            int sourceWidth = imgToResize.Width;
            int sourceHeight = imgToResize.Height;

            float nPercentW = (float)size.Width / sourceWidth;
            float nPercentH = (float)size.Height / sourceHeight;
            float nPercent = (nPercentH < nPercentW) ? nPercentH : nPercentW;

            int destWidth = (int)(sourceWidth * nPercent);
            int destHeight = (int)(sourceHeight * nPercent);
            Bitmap b = new Bitmap(destWidth, destHeight);
            using (Graphics g = Graphics.FromImage(b)) {
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                g.DrawImage(imgToResize, 0, 0, destWidth, destHeight);
            }
            return b;
        }

        #endregion Bitmap



    }
}
