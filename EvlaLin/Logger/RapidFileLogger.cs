using System.IO;
using System.Text;

namespace EvlaLin.Logger
{
    /// <summary>
    /// Records raw data, byte for byte, to a file in a folder; the sibling of the text logger
    /// RapidLogger. A recorded file can be played back with RapidFileReadPort.
    /// </summary>
    public class RapidFileLogger
    {
        private readonly string _folder;
        private FileStream _stream;
        private string _logFilePath = string.Empty;

        /// <summary>
        /// A logger that writes into aFolder, which is created on Open if missing.
        /// </summary>
        public RapidFileLogger(string aFolder)
        {
            _folder = aFolder;
        }

        public string Name { get; set; } = "RapidFileLogger";

        /// <summary>
        /// Full path of the file written, empty until Open.
        /// </summary>
        public string LogFilePath => _logFilePath;

        /// <summary>
        /// Opens aFileName in the folder; data is appended to a file that already exists.
        /// </summary>
        public void Open(string aFileName)
        {
            Directory.CreateDirectory(_folder);
            _logFilePath = Path.Combine(_folder, aFileName);
            _stream = new FileStream(_logFilePath, FileMode.Append, FileAccess.Write, FileShare.Read);
        }

        public bool IsOpen()
        {
            return _stream != null;
        }

        public void Close()
        {
            _stream?.Dispose();
            _stream = null;
        }

        /// <summary>
        /// Writes count bytes of data from offset, as they are.
        /// </summary>
        public void Write(byte[] data, int offset, int count)
        {
            _stream.Write(data, offset, count);
        }

        /// <summary>
        /// Writes the text as ASCII bytes, the serial port's default encoding.
        /// </summary>
        public void Write(string aText)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(aText);
            _stream.Write(bytes, 0, bytes.Length);
        }
    }
}
