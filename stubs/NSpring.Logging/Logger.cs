// Stand-in for the NSpring.Logging file logger, which no package registry serves.
// Written from RapidLogger, its only caller: only the members it calls, really writing the file.
using System;
using System.Collections.Generic;
using System.IO;

namespace NSpring.Logging
{
    /// <summary>
    /// Severity of a logged message.
    /// </summary>
    public class Level
    {
        public static readonly Level Info = new Level();
    }

    /// <summary>
    /// Turns a message into the text written: the pattern with "{msg}" replaced, then the suffix.
    /// </summary>
    public class EventFormatter
    {
        private readonly string _pattern;

        public EventFormatter(string aPattern)
        {
            _pattern = aPattern;
        }

        /// <summary>
        /// Appended to every message; the platform's line end by default.
        /// </summary>
        public string Suffix { get; set; } = Environment.NewLine;

        public string Format(string aMessage)
        {
            return _pattern.Replace("{msg}", aMessage) + Suffix;
        }
    }

    /// <summary>
    /// Appends formatted messages to one file, optionally buffered.
    /// </summary>
    public class Logger
    {
        private readonly string _filePath;
        private readonly List<string> _buffer = new List<string>();
        private StreamWriter _writer;

        private Logger(string aFilePath, string aFormat)
        {
            _filePath = aFilePath;
            EventFormatter = new EventFormatter(aFormat);
        }

        public static Logger CreateFileLogger(string aFilePath, string aFormat)
        {
            return new Logger(aFilePath, aFormat);
        }

        public string LoggerName { get; set; }
        public EventFormatter EventFormatter { get; set; }
        public bool IsBufferingEnabled { get; set; }
        public int BufferSize { get; set; }

        public bool IsOpen
        {
            get { return _writer != null; }
        }

        public void Open()
        {
            string folder = Path.GetDirectoryName(Path.GetFullPath(_filePath));
            Directory.CreateDirectory(folder);
            _writer = new StreamWriter(new FileStream(_filePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite));
        }

        public void Log(Level aLevel, string aMessage)
        {
            lock (_buffer)
            {
                _buffer.Add(EventFormatter.Format(aMessage));
                if (!IsBufferingEnabled || _buffer.Count >= BufferSize)
                    Flush();
            }
        }

        public void Flush()
        {
            lock (_buffer)
            {
                if (_writer == null)
                    return;
                foreach (string text in _buffer)
                    _writer.Write(text);
                _buffer.Clear();
                _writer.Flush();
            }
        }

        public void Close()
        {
            lock (_buffer)
            {
                if (_writer == null)
                    return;
                Flush();
                _writer.Close();
                _writer = null;
            }
        }
    }
}
