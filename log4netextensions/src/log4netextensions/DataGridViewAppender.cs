/*
 * Plugs a DataGridView into log4net as an appender. Each event gets a colour from a per-logger
 * list, or the system window-text colour, and is handed to the AppenderThread that writes rows to
 * the grid. The thread is kept in the grid's Tag, so appenders pointed at the same grid share one
 * queue and worker. The grid must be assigned before events arrive, since Append uses the thread
 * the setter stores.
 */
using System;
using System.Collections.Generic;
using log4net.Appender;
using log4net.Layout;
using System.Windows.Forms;
using log4net;
using log4net.Core;

namespace log4netextensions {
    /// <summary>
    /// A log4net appender that writes the logging events to a DataGridView
    /// </summary>

    public class DataGridViewAppender : AppenderSkeleton, IDisposable {
        public struct LoggerColorStruct {
            public string LoggerName;
            public System.Drawing.Color Color;

            public LoggerColorStruct(string loggername, System.Drawing.Color col) {
                LoggerName = loggername;
                Color = col;
            }


        }

        private DataGridView _DGView;
        private AppenderThread AT;
        List<LoggerColorStruct> LoggerColors = new List<LoggerColorStruct>();


        public System.Windows.Forms.DataGridView DataGridView {
            set {
                _DGView = value;
                // The grid's Tag must be null or hold an AppenderThread; the first appender
                // creates it and later ones reuse it.
                if (_DGView.Tag == null) {
                    _DGView.Tag = new AppenderThread(value);
                }
                AT = (AppenderThread)_DGView.Tag;
            }
        }
            

        protected override void Append(LoggingEvent loggingEvent) {
            lock (this) {
                // Matches the logger name exactly; with duplicate entries, the first one added
                // wins.
                List<LoggerColorStruct> matches = LoggerColors.FindAll(
                logplobj => { return logplobj.LoggerName == loggingEvent.LoggerName; }
                );

                if (matches.Count > 0) {
                    // The worker gets a new LoggingEvent built from the event's data, not the
                    // object log4net passed in.
                    AT.Enqueue(
                        new LoggingEvent(loggingEvent.GetLoggingEventData()),
                        matches[0].Color
                        );
                } else {
                    AT.Enqueue(
                        new LoggingEvent(loggingEvent.GetLoggingEventData()),
                        System.Drawing.SystemColors.WindowText
                        );
                }
            }
        }

        public int ColorCount {
            get { return LoggerColors.Count; }
        }

        /// <summary>
        /// Adds to the list under the lock that Append takes while it reads the list.
        /// </summary>
        public void SetLoggerColor(System.Drawing.Color col, ILog logger) {
            lock (this) {
                LoggerColors.Add(new LoggerColorStruct(logger.Logger.Name, col));
            }
        }

        public void SetAllLoggerColors(List<LoggerColorStruct> logcols) {
            // Replaces the list with a copy, so later changes to the caller's list do not affect
            // colouring.
            LoggerColors = new List<LoggerColorStruct>(logcols);
        }

        public List<LoggerColorStruct> GetAllLoggerColors() {
            // Returns a copy; editing it leaves the appender's list unchanged.
            return new List<LoggerColorStruct>(LoggerColors);
        }

        public void Dispose() {
            // Stops the shared worker, which also ends row adding for any other appender on the
            // same grid.
            AT.AbortThread();
        }


    }

}
