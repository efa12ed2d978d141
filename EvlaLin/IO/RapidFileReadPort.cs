using System.IO;
using System.Text;

namespace EvlaLin.IO
{
    /// <summary>
    /// A port that plays back a raw recording (as written by RapidFileLogger) instead of a device:
    /// reading gives the recorded bytes in order, BytesToRead is what is left of the file, and
    /// what is written goes nowhere, as there is no device to receive it.
    /// </summary>
    public class RapidFileReadPort : IRapidPort
    {
        /// <summary>
        /// The RapidSerialPort this port belongs to.
        /// </summary>
        private readonly RapidSerialPort _owner;
        private readonly string _filePath;
        private FileStream _stream;

        public RapidFileReadPort(RapidSerialPort anOwner, string aFilePath)
        {
            _owner = anOwner;
            _filePath = aFilePath;
        }

        /// <summary>
        /// Bytes of the recording not yet read; 0 when the port is closed.
        /// </summary>
        public int BytesToRead => _stream == null ? 0 : (int)(_stream.Length - _stream.Position);

        public bool IsOpen => _stream != null;

        /// <summary>
        /// Line end used by ReadLine; "\n" like a serial port, which is also what a recording
        /// made with the default settings holds.
        /// </summary>
        public string NewLine { get; set; } = "\n";

        public void Open()
        {
            _stream = new FileStream(_filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        }

        public void Close()
        {
            _stream?.Dispose();
            _stream = null;
        }

        public int Read(byte[] data, int offset, int count)
        {
            return _stream.Read(data, offset, count);
        }

        /// <summary>
        /// Reads up to the next NewLine, which is not returned; at the end of the file the rest is
        /// returned.
        /// </summary>
        public string ReadLine()
        {
            var line = new StringBuilder();
            int b;
            while ((b = _stream.ReadByte()) != -1)
            {
                line.Append((char)b);
                if (line.Length >= NewLine.Length && line.ToString(line.Length - NewLine.Length, NewLine.Length) == NewLine)
                    return line.ToString(0, line.Length - NewLine.Length);
            }
            return line.ToString();
        }

        public void Write(string strData)
        {
        }

        public void Write(byte[] data, int offset, int count)
        {
        }

        /// <summary>
        /// Nothing is buffered: the recording is read as it is asked for.
        /// </summary>
        public void DiscardInBuffer()
        {
        }

        public void DiscardOutBuffer()
        {
        }

        public override string ToString()
        {
            return _filePath;
        }
    }
}
