/*
 * Routes application messages, trace output, console writes and unhandled exceptions through one
 * shared RapidMessenger object, which writes them to a session log file and passes each one to
 * subscribers of MessageEvents. The static field initializer creates that object once. Its
 * constructor hooks the WinForms and AppDomain exception events, opens a timestamped log in a Logs
 * folder beside the executable, and redirects Console output. Every message path ends in
 * SendMessage, which formats the message, filters it to the file and raises the event. The static
 * helpers, RaiseMessage, ExceptionOccured, the TraceListener overrides and the exception handlers
 * all take this path. Per-type counters feed the summary written on Close, and the live log can be
 * copied or moved to another folder at run time.
 */
namespace EvlaLin
{
  using System;
  using System.Diagnostics;
  using System.IO;
  using System.Reflection;
  using System.Threading;
  using System.Windows.Forms;
  using EvlaLin.Logger;

  /// <summary>
  /// Acts both as a TraceListener, through Write and WriteLine, and as the process-wide message hub
  /// reached through Instance or the static helpers.
  /// </summary>
  public sealed class RapidMessenger : TraceListener, IDisposable
  {
    public const string MESSAGE_STRING_SEPARATOR = "*****************************************";
    public const string DATE_TIME_FORMAT_NICE = "HH:mm:ss yyyy.MM.dd ";
    public const string DATE_TIME_FORMAT = "yyyy.MM.dd HH:mm:ss:fff";
    public const string DATE_TIME_FORMAT2 = "yyyy.MM.dd HH:mm:ss.fff";
    public const string TIME_FORMAT = "yyyy.MM.dd HH:mm:ss:fff";
    public const string DATE_TIME_FORMAT_SHORT = "yyyy.MM.dd HH:mm:ss";
    public const string DATE_TIME_FORMAT_VERY_SHORT = "yyyy.MM.dd HH:mm";
    public const string DATE_TIME_FORMAT_VERY_SHORT_NZ = "dd/MM/yyyy HH:mm";
    public const string DATE_TIME_FORMAT_CONDENSED = "yyyyMMdd HHmmss.fff";
    public const string TIME_FORMAT_CONDENSED = "HHmmss.fff";
    public const string DATE_TIME_FORMAT_FILE = "yyyyMMdd_HHmmssfff";
    public const string DATE_TIME_FORMAT_FILE_2 = "yyyyMMdd_HHmmss_fff";
    public const string DATE_TIME_FORMAT_FILE_MEDIUM = "yyyy_MM_dd_HH_mm_ss";
    public const string DATE_TIME_FORMAT_FILE_SHORT = "yyyyMMdd_HHmmss";
    public const string DATE_TIME_FORMAT_FILE_SHORT_F = "yyyyMMdd_HHmmss_f";
    public const string DATE_TIME_FORMAT_FILE_SHORT_FF = "yyyyMMdd_HHmmss_ff";
    public const string DATE_TIME_FORMAT_FILE_SHORT_FFF = "yyyyMMdd_HHmmss_fff";
    public const string DATE_TIME_FORMAT_DAY_PATH = "yyyyMMdd";
    /// <summary>
    /// The colons are escaped because TimeSpan custom formats treat them as literals only when
    /// escaped; 1 h 2 min 3.004 s formats as 01:02:03:004.
    /// </summary>
    public const string DURATION_FORMAT = "hh\\:mm\\:ss\\:fff";
    public const string DURATION_FORMAT_MINUTES = "hh\\:mm\\:ss\\:fff";

    /// <summary>
    /// Each member is a distinct power of two, so values can be combined with | and tested with
    /// &amp;, as the file filter in SendMessage does.
    /// </summary>
    [Flags]
    public enum EventTypes : int
    {
      Unknown = 1,
      Debug = 2,
      Event = 4,
      Info = 8,
      UserInfo = 16,
      TraceListenerWrite = 32,
      TraceListenerWriteLine = 64,
      Warning = 128,
      Error = 256,
      Exception = 512,
      RedirectedFromConsol = 1024,
      Rx = 2048,
      Tx = 4096,
      Normal = 8192,
      Trace = 16384,
      Important = 32768,
      Critical = 65536,
      TraceListener = 131072,
      Status1 = 262144,
      Status2 = 524288,
      Status3 = 1048576,
    }

    /// <summary>
    /// Everything.
    /// </summary>
    private const EventTypes allTypes = EventTypes.Unknown | EventTypes.Debug | EventTypes.Event | EventTypes.Info |
      EventTypes.UserInfo | EventTypes.TraceListenerWrite | EventTypes.TraceListenerWriteLine | EventTypes.Warning |
      EventTypes.Error | EventTypes.Exception | EventTypes.RedirectedFromConsol | EventTypes.Rx | EventTypes.Tx;

    // Specifies format to use when adding datetime to messages.
    public static string DateTimeFormat = DATE_TIME_FORMAT;
    /// <summary>
    /// Raw prefix text; FileNameToUrl builds its own bracketed form and does not use this constant.
    /// </summary>
    public const string FILE_LINK_PREFIX = "file:\\\\";
    public const string LogSubPath = "Logs";

    private const string LogExtension = ".log";
    /// <summary>
    /// Creating the singleton here runs Init, so the exception hooks, the log file and the Console
    /// redirect are all in place before any static helper is used.
    /// </summary>
    private static readonly RapidMessenger instance = new RapidMessenger();
    /// <summary>
    /// Set by SetUpExceptionCatcher during construction; Init reads it to choose which startup
    /// message to log.
    /// </summary>
    private static bool isAppExceptionHandling;

    // Output to Console.
    private TextBoxStreamWriter ConsolWriter;

    // Output to log file.
    private string _logFolderPath = string.Empty;

    /// <summary>
    /// Stays empty until a log file is opened successfully, so LogFilePath returns empty when file
    /// logging failed at startup.
    /// </summary>
    private string _logFilePath = string.Empty;
    private bool EnableSessionLog = true;

    /// <summary>
    /// Can be replaced at run time by SetNewLogDestination. Every use checks _logToFile first,
    /// which is cleared whenever opening a logger fails.
    /// </summary>
    private RapidLogger _fileLogger;

    // Counters for all messages, will keep counting beyond Int.MaxValue.
    public ulong MessageTypeCountError;

    public ulong MessageTypeCountException;
    public ulong MessageTypeCountRedirectedFromConsol;
    public ulong MessageTypeCountWarning;
    /// <summary>
    /// Backing delegate for the MessageEvents event; it is changed only under _eventLock.
    /// </summary>
    private MessageEventHandler _messageEvents;
    /// <summary>
    /// Both filters start as allTypes.
    /// </summary>
    private EventTypes _globalFilter = allTypes;
    /// <summary>
    /// allTypes is 8191, the sum of the thirteen flags Unknown through Tx; a type such as Warning
    /// (128) ANDed with it gives 128, so it is written to file.
    /// </summary>
    private EventTypes _logFilter = allTypes;
    private bool _logToFile = true;

    private bool disposed = false;

    // Bool to tell if close was called, because the finalizer misses it!?
    private bool closedCalled = false;

    // Event stuff.
    private readonly object _eventLock = new object();

    // //////////////////////////////////////////////////////////////////////
    // Private methods.

    private RapidMessenger()
    {
      // Init runs inside the constructor, so every message it raises goes through SendMessage on
      // this partly set up object; _fileLogger is created before the first RaiseMessage for that
      // reason.
      Init();
    }

    public static RapidMessenger Instance
    {
      get { return instance; }
    }

    public string LogFilePath
    {
      get { return _logFilePath; }
    }

    private void Init()
    {
      // Add exception handler
      SetUpExceptionCatcher();

      // If output to file has been specified then
      // create a RapidLogger object for writing to a file.
      if (_logToFile)
      {
        // When the session log is off, a RapidLogger is built with no path; what that logger does
        // is up to RapidLogger.
        if (EnableSessionLog)
        {
          try
          {
            // Open log.
            string executablePath = GetExecutableDirectory();
            _logFolderPath = Path.Combine(executablePath, LogSubPath);
            if (!Directory.Exists(_logFolderPath)) Directory.CreateDirectory(_logFolderPath);
            // With DATE_TIME_FORMAT_FILE_MEDIUM a start at 14:05:09 on a given day gives a name
            // such as log_yyyy_MM_dd_14_05_09.log, with the date filled in; two starts within the
            // same second produce the same name.
            string logfileName = "log_" + DateTime.Now.ToString(DATE_TIME_FORMAT_FILE_MEDIUM) + LogExtension;
            string fullPath = Path.Combine(_logFolderPath, logfileName);
            _fileLogger = new RapidLogger(fullPath, "appLog");
            _logFilePath = fullPath;
          }
          catch (Exception exception)
          {
            // Console has not been redirected yet at this point, so the failure goes to the
            // original standard output; file logging is then off for the session.
            Console.WriteLine(exception);
            _logToFile = false;
          }
        }
        else
        {
          _fileLogger = new RapidLogger();
        }
      }

      // SetUpExceptionCatcher has already run, so this flag reflects whether the handlers were
      // attached.
      if (isAppExceptionHandling)
      {
        RaiseMessage(EventTypes.Info, "Added exception handler to: " + Application.ProductName);
      }
      else
      {
        RaiseMessage(EventTypes.Exception, "When Added exception handler to: " + Application.ProductName);
        // Logged as Exception type, so a failed hook-up raises MessageTypeCountException by two at
        // startup.
        RaiseMessage(EventTypes.Exception, "This has to be done before  Application.Run() command.");
      }

      // Add support for Console.out and Console.error.
      ConsolWriter = new TextBoxStreamWriter();
      // From here on, Console writes are sent to the TextBoxStreamWriter instead of the process
      // output.
      Console.SetOut(ConsolWriter);
      RaiseMessage(EventTypes.Info, "Added Console redirect to the messageHandler.");

      RaiseMessage(EventTypes.Info, "Finished setting up message handler for: " + Application.ProductName);
      // Flushing makes sure the startup lines reach the file right away rather than staying in the
      // logger's buffer.
      FlushLogger();
    }

    /// <summary>
    /// Restores Console.Out to a fresh auto-flushing writer on standard output; messages raised
    /// through RapidMessenger still go to file and subscribers.
    /// </summary>
    public void TurnConsoleRedirectOff()
    {
      StreamWriter standardOutput = new StreamWriter(Console.OpenStandardOutput());
      standardOutput.AutoFlush = true;
      Console.SetOut(standardOutput);
    }

    public void FlushLogger()
    {
      // Flush is skipped when file logging was turned off or the logger is null or not open, so
      // calling this at any time is harmless.
      if (_logToFile)
        if (_fileLogger != null && _fileLogger.IsOpen()) _fileLogger.Flush();
    }

    /// <summary>
    /// Builds a one-line summary by recursing into InnerException; an InvalidOperationException
    /// wrapping an IOException gives "InvalidOperationException: a.  [Inner Exception -
    /// IOException: b.]".
    /// </summary>
    public static string GetExceptionMessage(Exception exception)
    {
      if (exception == null)
      {
        return "EXCEPTION IS NULL";
      }

      string returnMessage = exception.GetType().Name + ": " + exception.Message + ".";
      if (exception.InnerException != null)
      {
        returnMessage += "  [Inner Exception - " + GetExceptionMessage(exception.InnerException) + "]";
      }

      return returnMessage;
    }

    /// <summary>
    /// Sends three Exception messages straight to SendMessage, bypassing RaiseMessage, so the
    /// counter goes up once per call rather than three times; anException must be non-null because
    /// its InnerException is read.
    /// </summary>
    public void ExceptionOccured(string message, Exception anException)
    {
      SendMessage(EventTypes.Exception, "[1] " + message);
      SendMessage(EventTypes.Exception, "[2] " + anException);
      SendMessage(EventTypes.Exception, "[3] InnerException: " + anException.InnerException);
      MessageTypeCountException++;
    }

    /// <summary>
    /// Copies every .log file in the current log folder except the one with the active log's file
    /// name, which MakeLogCopy handles. Destination files that already exist are left untouched.
    /// </summary>
    public void CopyAllLogFiles(string aDestinationFolder)
    {
      Debug("CopyAllLogFiles: " + aDestinationFolder + ": STARTED");

      string sourceFolder = _logFolderPath;
      string localLogFileNameWithExtension = Path.GetFileName(_logFilePath);
      string[] files = Directory.GetFiles(sourceFolder, "*.log");
      // Used only for the progress text; with three files the messages read [0/2], [1/2] and
      // [2/2], and excluded files still use up an index.
      int maxi = files.Length - 1;
      for (int i = 0; i < files.Length; i++)
      {
        string srcFilePath = files[i];
        string srcFileNameWithExtension = Path.GetFileName(srcFilePath);
        if (srcFileNameWithExtension != localLogFileNameWithExtension)
        {
          string destFilePath = Path.Combine(aDestinationFolder, srcFileNameWithExtension);
          Debug("CopyAllLogFiles [" + i + "/" + maxi + "]: " + srcFileNameWithExtension);
          if (File.Exists(destFilePath))
          {
            Debug("CopyAllLogFiles: file exists skipping: " + srcFileNameWithExtension);
          }
          else
          {
            try
            {
              File.Copy(srcFilePath, destFilePath);
            }
            catch (Exception e)
            {
              // A failed copy is logged and the loop moves on, so one locked or unreadable file
              // does not stop the others; errors from Directory.GetFiles are not caught here.
              Exception("CopyAllLogFiles: " + srcFilePath, e);
            }
          }
        }
      }

      Debug("CopyAllLogFiles: " + aDestinationFolder + ": FINISHED");
    }
    /// <summary>
    /// Moves live logging to aFolder: the current log is copied there under a unique name, and
    /// logging then continues in that copy. Returns the new path, or an empty string when the
    /// folder is missing or the copy fails.
    /// </summary>
    public string SetNewLogDestination(string aFolder)
    {
      Debug("SetNewLogDestination: " + aFolder + " STARTED");
      string newLogDestination = string.Empty;
      if (Directory.Exists(aFolder))
      {
        newLogDestination = MakeLogCopy(aFolder);
        if (!string.IsNullOrEmpty(newLogDestination))
        {
          // The old logger is closed only after the copy succeeded; if opening the new one then
          // throws, file logging is switched off and _logFilePath keeps the old path.
          _fileLogger?.Close();
          try
          {
            _fileLogger = new RapidLogger(newLogDestination, "appLog");
            _logFilePath = newLogDestination;
            _logFolderPath = aFolder;
          }
          catch (Exception exception)
          {
            Console.WriteLine(exception);
            _logToFile = false;
          }
        }
      }
      Debug("SetNewLogDestination: " + newLogDestination + " FINISHED");
      return newLogDestination;
    }

    /// <summary>
    /// Copies the active log into aDestinationFolder and returns the destination path, or empty
    /// when file logging is off, there is no logger, or the copy throws.
    /// </summary>
    public string MakeLogCopy(string aDestinationFolder)
    {
      Debug("MakeLogCopy: " + aDestinationFolder + ": STARTED");
      string fullLogFilePath = string.Empty;
      if (_logToFile)
        if (_fileLogger != null)
        {
          try
          {
            string localLogFileName = Path.GetFileNameWithoutExtension(_logFilePath);
            fullLogFilePath = Path.Combine(aDestinationFolder, localLogFileName + LogExtension);
            int useID = 0;
            // Finds a free name by appending a counter: log_X.log, then log_X_1.log, log_X_2.log
            // and so on until no file exists with that name.
            while (File.Exists(fullLogFilePath))
            {
              useID++;
              fullLogFilePath = Path.Combine(aDestinationFolder, localLogFileName + "_" + useID + LogExtension);
            }

            Debug("MakeLogCopy: " + fullLogFilePath);
            // Flushing first puts buffered lines in the source file before it is read.
            FlushLogger();
            // CopyFile opens the source with FileShare.ReadWrite, so it can read the log while the
            // logger still holds it open.
            CopyFile(_logFilePath, fullLogFilePath);
          }
          catch (Exception e)
          {
            ExceptionOccured("MakeLogCopy: " + aDestinationFolder, e);
            fullLogFilePath = string.Empty;
          }
        }

      Debug("MakeLogCopy: " + aDestinationFolder + ": FINISHED");
      return fullLogFilePath;
    }

    /// <summary>
    /// Copies in 1 MB blocks up to the source length taken when the copy starts; a 2.5 MB log is
    /// copied in reads of 1 MB, 1 MB and 0.5 MB.
    /// </summary>
    private static void CopyFile(string srcFilePath, string destFilePath)
    {
      const int blockSize = 1024 * 1024;

      // OpenOrCreate together with the SetLength call below means an existing destination is
      // resized to the source length rather than appended to.
      using (FileStream destinationStream = new FileStream(destFilePath, FileMode.OpenOrCreate, FileAccess.Write, FileShare.ReadWrite))
      {
        using (FileStream sourceStream =
          new FileStream(srcFilePath, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
        {
          long sourceLength = sourceStream.Length;
          destinationStream.SetLength(sourceLength);

          int bytesRead = 1;
          long totalBytesRead = 0;
          byte[] buffer = new byte[blockSize];
          // Stops when a read returns nothing or the length recorded at start is reached, so lines
          // the logger appends during the copy are not included.
          while (bytesRead > 0 && totalBytesRead < sourceLength)
          {
            bytesRead = sourceStream.Read(buffer, 0, blockSize);
            totalBytesRead += bytesRead;
            destinationStream.Write(buffer, 0, bytesRead);
          }
        }
      }
    }

    //////////////////////////////////////////////////////////////////////
    // Public methods to Raise events using MessageEvents event handler

    public void RaiseMessage(EventTypes aEventType, string message)
    {
      // The message is delivered first; the counters are updated afterwards.
      SendMessage(aEventType, message);

      // Only single-flag values match a case, so a combined value such as Warning | Error is
      // delivered but counted nowhere; only four types have counters.
      switch (aEventType)
      {
        case EventTypes.Unknown:
          break;
        case EventTypes.Debug:
          break;
        case EventTypes.Event:
          break;
        case EventTypes.Info:
          break;
        case EventTypes.UserInfo:
          break;
        case EventTypes.TraceListenerWrite:
          break;
        case EventTypes.TraceListenerWriteLine:
          break;
        case EventTypes.Warning:
          MessageTypeCountWarning++;
          break;
        case EventTypes.Error:
          MessageTypeCountError++;
          break;
        case EventTypes.Exception:
          MessageTypeCountException++;
          break;
        case EventTypes.RedirectedFromConsol:
          MessageTypeCountRedirectedFromConsol++;
          break;
      }
    }

    /// <summary>
    /// Every message funnels through here. MessageEventsArgs.ToString supplies the text written to
    /// file, and subscribers receive the same args object.
    /// </summary>
    private void SendMessage(EventTypes aEventType, string aMessage)
    {
      // Make sure we are in the specified filter
      MessageEventsArgs args = new MessageEventsArgs { TheMessage = aMessage, TheEventType = aEventType };
      string modifiedMessage = args.ToString();

      // Handle logging to file...
      if (_logToFile &&
          (((short)aEventType & (short)_logFilter) > 0))
        _fileLogger.LogRawMessage(modifiedMessage);

      // Call event handler
      InvokeMessageEvent(args);
    }


    public static string GetTimeStampString(DateTime aDateTime)
    {
      // Uses the public static DateTimeFormat, so changing that field changes the stamps of all
      // later calls.
      return aDateTime.ToString(DateTimeFormat);
    }

    /// <summary>
    /// maxLength counts characters before the ellipsis: ("abcdef", 3) returns "abc...", and a
    /// message no longer than maxLength comes back unchanged.
    /// </summary>
    public static string ShortenMessgae(string aMessage, int maxLength)
    {
      if (aMessage.Length > maxLength)
        return aMessage.Substring(0, maxLength) + "...";
      else
        return aMessage;
    }

    /// <summary>
    /// Resolves the name against the current directory, so a relative "a.log" run from C:\work
    /// becomes "[file:/C:\work\a.log]".
    /// </summary>
    public static string FileNameToUrl(string aFileName)
    {
      string fileUrl = Path.GetFullPath(aFileName);
      fileUrl = "[file:/" + fileUrl + "]";
      return fileUrl;
    }

    //////////////////////////////////////////////////////////////////////
    // Overridden methods from System.Diagnostics.TraceListener

    public override void Close()
    {
      // Marks that Close ran, since the finalizer path through Dispose(false) never calls Close.
      closedCalled = true;
      CloseRapidMessenger();
      base.Close();
    }

    private void CloseRapidMessenger()
    {
      // The summary is raised before the logger is closed at the end of this method, so it still
      // reaches the log file.
      RaiseMessage(EventTypes.Debug, "Closing RapidMessenger");
      RaiseMessage(EventTypes.Debug,
        "Exceptions: " + MessageTypeCountException +
        ", Errors: " + MessageTypeCountError +
        ", Warnings: " + MessageTypeCountWarning +
        ", RedirectedFromConsole: " + MessageTypeCountRedirectedFromConsol);

      // Puts Console output back on the real standard output before the logger goes away.
      StreamWriter standardOutput = new StreamWriter(Console.OpenStandardOutput());
      standardOutput.AutoFlush = true;
      Console.SetOut(standardOutput);
      _fileLogger?.Close();
    }

    public void Dispose()
    {
      // Close the writer and underlying file.
      Dispose(true);
      // Suppress finalization.
      GC.SuppressFinalize(this);
    }
    /// <summary>
    /// Guarded by disposed so repeated calls do nothing; only the explicit path (disposing true)
    /// runs Close, while the finalizer skips it.
    /// </summary>
    protected override void Dispose(bool disposing)      
    {
      if (disposed)
        return;

      if (disposing)
      {
        Close();
      }

      disposed = true;

      // Call base class implementation.
      base.Dispose(disposing);
    }

    /// <summary>
    /// Calls only Dispose(false), so the log file is not closed from the finalizer.
    /// </summary>
    ~RapidMessenger()
    {
      // Do not re-create Dispose clean-up code here.
      // Calling Dispose(false) is optimal in terms of
      // readability and maintainability.
      Dispose(false);
    }

    //////////////////////////////////////////////////////////////////////
    // Other public methods

    /// <summary>
    /// Gets the path to the directory where the executable is located.
    /// E.g. in bin\Debug.
    /// </summary>
    /// <returns> The full path to directory </returns>
    public static string GetExecutableDirectory()
    {
      // If GetExecutablePath falls back to "./", GetFullPath gives the current directory with a
      // trailing separator, such as C:\work\, and GetDirectoryName then yields C:\work.
      string executablePath = GetExecutablePath();
      executablePath = Path.GetFullPath(executablePath);
      executablePath = Path.GetDirectoryName(executablePath);
      return executablePath;
    }

    /// <summary>
    /// Gets the path to the Executable/
    /// If the entry assembly is not obtainable it returns "./".
    /// </summary>
    /// <returns>Path to the physical Executable</returns>
    private static string GetExecutablePath()
    {
      string executablePath = "./";
      // Get local working path.
      if (Assembly.GetEntryAssembly() != null)
        executablePath = Assembly.GetEntryAssembly().Location;
      return executablePath;
    }

    /// <summary>
    /// Writes thread pool limits and availability, thread and handle counts, CPU times and memory
    /// sizes of the current process as Debug messages; byte counts are formatted by RapidNiceUnits.
    /// </summary>
    public static void DebugOutputInfo()
    {
      int pWorkerThreads;
      int pCompletionPortThreads;
      ThreadPool.GetMaxThreads(out pWorkerThreads, out pCompletionPortThreads);
      Debug("Maximum worker threads: " + pWorkerThreads + " Maximum completion port threads: " + pCompletionPortThreads);

      ThreadPool.GetAvailableThreads(out pWorkerThreads, out pCompletionPortThreads);
      Debug("Available worker threads: " + pWorkerThreads + " Available completion port threads: " + pCompletionPortThreads);

      System.Diagnostics.Process current = System.Diagnostics.Process.GetCurrentProcess();

      string processName = current.ProcessName;
      int threadCount = current.Threads.Count;
      int handleCount = current.HandleCount;
      TimeSpan totalProcessorTime = current.TotalProcessorTime;
      Debug("Process: " + processName + ", Thread count: " + threadCount + ", Handle count: " + handleCount);

      string exitTime = "";
      // ExitTime may only be read once the process has exited, so it is left blank otherwise.
      if (current.HasExited)
        exitTime = current.ExitTime.ToString();
      Debug("Total processor time: " + totalProcessorTime + ",User time: " + current.UserProcessorTime +
        ",Privileged time: " + current.PrivilegedProcessorTime + ",Start time: " + current.StartTime +
        ",Exit time: " + exitTime);

      Debug("Working Memory: " + RapidNiceUnits.GetNiceByteString(current.WorkingSet64) +
        ", Paged: " + RapidNiceUnits.GetNiceByteString(current.PagedMemorySize64) +
        ", Private: " + RapidNiceUnits.GetNiceByteString(current.PrivateMemorySize64) +
        ", Virtual: " + RapidNiceUnits.GetNiceByteString(current.VirtualMemorySize64) +
        ", Peak working: " + RapidNiceUnits.GetNiceByteString(current.PeakWorkingSet64) +
        ", Peak virtual: " + RapidNiceUnits.GetNiceByteString(current.PeakVirtualMemorySize64));
    }

    //////////////////////////////////////////////////////////////////////
    // General wrapper functions to use RapidMessenger

    public void TraceMessage(string message,
      [System.Runtime.CompilerServices.CallerMemberName] string memberName = "",
      [System.Runtime.CompilerServices.CallerFilePath] string sourceFilePath = "",
      [System.Runtime.CompilerServices.CallerLineNumber] int sourceLineNumber = 0)
    {
      // The three optional parameters are filled from the call site; the output goes to
      // System.Diagnostics.Trace as four lines, not directly to RapidMessenger.
      System.Diagnostics.Trace.WriteLine("message: " + message);
      System.Diagnostics.Trace.WriteLine("member name: " + memberName);
      System.Diagnostics.Trace.WriteLine("source file path: " + sourceFilePath);
      System.Diagnostics.Trace.WriteLine("source line number: " + sourceLineNumber);
    }

    public static void ShowTraceMessageAndFlush(string aMessage)
    {
      // StackTrace(1) omits this method's own frame, and StackFrame(1, true) is the direct caller
      // with file and line information where debug symbols allow it.
      StackTrace localStackTrace = new StackTrace(1);
      StackFrame localStackFrame = new StackFrame(1, true);
      aMessage += Environment.NewLine
                + localStackFrame.GetFileName()
                + ", Method: " + localStackFrame.GetMethod()
                + ", Line: " + localStackFrame.GetFileLineNumber()
                + Environment.NewLine + localStackTrace;
      instance.RaiseMessage(EventTypes.Debug, aMessage);
      // Flushing right away keeps the trace on disk even if the process ends soon after.
      instance.FlushLogger();
    }


    public static void Info(string aMessage)
    {
      instance.RaiseMessage(EventTypes.Info, aMessage);
    }

    public static void Event(string aMessage)
    {
      instance.RaiseMessage(EventTypes.Event, aMessage);
    }

    public static void Debug(string aMessage)
    {
      instance.RaiseMessage(EventTypes.Debug, aMessage);
    }

    public static void Warning(string aMessage)
    {
      instance.RaiseMessage(EventTypes.Warning, aMessage);
    }

    public static void MessageBoxWarning(string aMessage, string aTitle)
    {
      // The message is logged before the dialog is shown, so it is recorded even while the modal
      // box blocks the thread.
      Warning("[MessageBoxWarning]: Title: " + aTitle + " : " + aMessage);
      MessageBox.Show(aMessage, aTitle);
    }

    public static void MessageBoxError(string aMessage, string aTitle)
    {
      Error("[MessageBoxError]: Title: " + aTitle + " : " + aMessage);
      MessageBox.Show(aMessage, aTitle, MessageBoxButtons.OK);
    }

    public static void Error(string aMessage)
    {
      instance.RaiseMessage(EventTypes.Error, aMessage);
    }

    /// <summary>
    /// Same as ExceptionOccured on the singleton; the same non-null requirement on anException
    /// applies.
    /// </summary>
    public static void Exception(String aMessage, Exception anException)
    {
      instance.ExceptionOccured(aMessage, anException);
    }

    //////////////////////////////////////////////////////////////////////
    // Event things.

    public event MessageEventHandler MessageEvents
    {
      add
      {
        lock (_eventLock)
        {
          // Removing before adding, under the lock, means a handler subscribed twice is still
          // called only once per message.
          _messageEvents -= value;
          _messageEvents += value;
        }
      }
      remove
      {
        lock (_eventLock)
        {
          _messageEvents -= value;
        }
      }
    }

    private void InvokeMessageEvent(MessageEventsArgs args)
    {
      // Copying the delegate to a local first means a concurrent unsubscribe cannot null it
      // between the check and the call.
      MessageEventHandler handler = _messageEvents;
      handler?.Invoke(this, args);
    }

    /// <summary>
    /// Runs inside the singleton's constructor. SetUnhandledExceptionMode throws if the application
    /// has already created windows, which leaves isAppExceptionHandling false.
    /// </summary>
    private static void SetUpExceptionCatcher()
    {
      try
      {
        Application.ThreadException += ApplicationThreadException;
        Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
        AppDomain currentDomain = AppDomain.CurrentDomain;
        currentDomain.UnhandledException += CurrentDomainUnhandledException;
        isAppExceptionHandling = true;
      }
      catch (Exception)
      {
        isAppExceptionHandling = false;
      }
    }

    private static void ApplicationThreadException(object sender, ThreadExceptionEventArgs e)
    {
      // Each UI-thread exception is framed by separator lines and flushed at once, so the record
      // survives if the process then ends.
      Instance.RaiseMessage(EventTypes.Exception, MESSAGE_STRING_SEPARATOR);
      Instance.RaiseMessage(EventTypes.Exception, "ApplicationThreadException.");
      Instance.RaiseMessage(EventTypes.Exception, "" + e);
      if (e.Exception != null)
        Instance.ExceptionOccured("The Exception: ", e.Exception);
      Instance.RaiseMessage(EventTypes.Exception, MESSAGE_STRING_SEPARATOR);
      Instance.FlushLogger();
    }

    /// <summary>
    /// ExceptionObject is typed as object and may not be an Exception, so both forms are logged; a
    /// null ExceptionObject adds no line.
    /// </summary>
    private static void CurrentDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
      Instance.RaiseMessage(EventTypes.Exception, MESSAGE_STRING_SEPARATOR);
      Instance.RaiseMessage(EventTypes.Exception, "CurrentDomain_UnhandledException.");
      string senderAsString = sender != null ? sender.ToString() : "null";
      Instance.RaiseMessage(EventTypes.Exception, "Sender: " + senderAsString);
      Instance.RaiseMessage(EventTypes.Exception, "" + e);
      if (e.ExceptionObject != null)
        if (e.ExceptionObject is Exception)
        {
          Exception ex = (Exception)e.ExceptionObject;
          Instance.RaiseMessage(EventTypes.Exception, "ExceptionObject: " + ex);
        }
        else
        {
          Instance.RaiseMessage(EventTypes.Exception, "ExceptionObject: " + e.ExceptionObject);
        }

      Instance.RaiseMessage(EventTypes.Exception, MESSAGE_STRING_SEPARATOR);
      Instance.FlushLogger();
    }

    //////////////////////////////////////////////////////////////////////
    // Class TraceListener's implementation.
    /// <summary>
    /// Abstract method from class TraceListener.
    /// </summary>
    /// <param name="message">The message.</param>
    public override void Write(String message)
    {
      // Called by the trace system when this object is registered as a listener; these types have
      // no counter in RaiseMessage.
      RaiseMessage(EventTypes.TraceListenerWrite, message);
    }

    /// <summary>
    /// Abstract method from class TraceListener.
    /// </summary>
    /// <param name="message">The message.</param>
    public override void WriteLine(String message)
    {
      RaiseMessage(EventTypes.TraceListenerWriteLine, message);
    }
  }
}
