/*
 * Writes timestamped text lines to one file through an NSpring file logger with buffering switched
 * on. Each constructor fixes the path, then opens the logger and writes a start banner. Both
 * LogMessage overloads prefix the text with a bracketed timestamp and go through SendMessage,
 * which reopens the logger when it is not open. Close writes a stop banner and blocks any further
 * reopening, so after Close every message is dropped.
 */
using System;
using System.IO;

namespace EvlaLin.Logger {
    public class RapidLogger {
        /// <summary>
        /// Year.month.day, then hours:minutes:seconds with a colon before the three-digit
        /// milliseconds; HH gives a 24-hour clock.
        /// </summary>
        public const string DATE_TIME_FORMAT = "yyyy.MM.dd HH:mm:ss:fff";

        private NSpring.Logging.Logger logger;
        private bool closeLogger;

        private string logFilePath = ".\\Logs\\DefaultLog.txt";
        private string logFileName = "DefaultLog.txt";
        private string standardPath = ".\\Logs\\";

        private bool logMessagesToFile = true;
        private string name = "Logger";

        public RapidLogger() {
            // The result is exeDir combined with .\Logs\DefaultLog.txt, so the default log sits
            // under the executable's folder whatever the current directory is.
            string exeDir = RunAtStartUp.GetExecutableDirectory();
            logFilePath = Path.Combine(standardPath, logFileName);
            logFilePath = Path.Combine(exeDir, logFilePath);
            Init();
        }

        public RapidLogger(string aLogFileName, string aName) {
            this.name = aName;
            logFilePath = aLogFileName;
            logFileName = aLogFileName;
            // A relative name goes under .\Logs\, which stays relative and so resolves against the
            // process's current directory, not the executable folder; a rooted name is used as
            // given.
            if(!Path.IsPathRooted(aLogFileName))
                logFilePath = Path.Combine(standardPath, aLogFileName);
            Init();
        }

        public string Name {
            get { return name; }
        }

        public long FileSize {
            get {
                // Reports 0 for a file that does not exist yet.
                if(File.Exists(logFilePath)) {
                    var fi = new System.IO.FileInfo(logFilePath);
                    fi.Refresh();
                    return fi.Length;
                } else
                    return 0;
            }
        }
        public string LogFilePath {
            get { return logFilePath; }
        }

        private void Init() {
            OpenLogger();
        }
        private void OpenLogger() {
            // "{msg}" writes only the message text; the formatter's default suffix, the platform
            // specific newline character sequence, ends each message's line.
            logger = NSpring.Logging.Logger.CreateFileLogger(logFilePath, "{msg}");
            logger.LoggerName = name;

            // Optionally, buffering may be enabled for better performance. 
            // Note that the Flush() and Close() methods must then be called
            // explicitely before the application terminates in order to
            // the write the buffered output to the external log.
            logger.IsBufferingEnabled = true;
            logger.BufferSize = 100;

            // The banner must follow Open: SendMessage calls OpenLogger for a logger that is not
            // open, so logging before Open would start OpenLogger again.
            logger.Open();
            LogMessage("*************************");
            LogMessage("***** Logger Started ****");
            LogMessage("*************************");
            logger.Flush();
        }

        public bool IsOpen() {
            if(logger != null)
                return logger.IsOpen;
            else
                return false;
        }

        public void Close() {
            LogMessage("*************************");
            LogMessage("**** Logger Stopping ****");
            LogMessage("*************************");
            // The flag is set only after the stop banner, so the banner is still written; from
            // here on SendMessage no longer reopens a closed logger.
            closeLogger = true;
            if(logger != null) {
                logger.Flush();
                logger.Close();
                logger.Close();
                logger = null;
            }
        }

        public void LogMessage(string message) {
            message = CreateMessage(message);
            SendMessage(message);
        }
        public void LogMessage(DateTime aDateTime, string message) {
            message = CreateMessage(aDateTime, message);
            SendMessage(message);
        }

        /// <summary>
        /// Sends the text as given, with no timestamp prefix.
        /// </summary>
        public void LogRawMessage(string message) {
            SendMessage(message);
        }

        private void SendMessage(string message) {
            if(logMessagesToFile) {
                if(logger != null && logger.IsOpen == true) {
                    logger.Log(NSpring.Logging.Level.Info, message);
                } else {
                    if(closeLogger == false) {
                        OpenLogger();
                        logger.Log(NSpring.Logging.Level.Info, message);
                    }
                }
            }
        }

        static private string CreateMessage(System.DateTime aDateTime, string inMessage) {
            return "[" + GetTimeStampString(aDateTime) + "] " + inMessage;
        }

        static private string CreateMessage(string inMessage) {
            return "[" + GetTimeStampString() + "] " + inMessage;
        }

        protected static string GetTimeStampString() {
            return DateTime.Now.ToString(DATE_TIME_FORMAT);
        }
        protected static string GetTimeStampString(DateTime aDateTime) {
            return aDateTime.ToString(DATE_TIME_FORMAT);
        }
        public void Flush() {
            if(logger != null)
                logger.Flush();
        }
    }
}
