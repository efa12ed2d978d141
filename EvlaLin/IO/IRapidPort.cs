namespace EvlaLin.IO
{
    /// <summary>
    /// Interface for REALLY basic serial port access.
    /// eg. Write something and read a line back. That's it...
    /// </summary>
    public interface IRapidPort
    {
        /// <summary>
        /// Number of bytes available to read on the input buffer
        /// </summary>
        int BytesToRead { get; }

        /// <summary>
        /// True if the port is open. False other wise
        /// </summary>
        bool IsOpen { get; }

        /// <summary>
        /// This should ALWAYS return "\r\n" to get consistent results
        /// </summary>
        string NewLine { get; set; }

        /// <summary>
        /// Open the serial port connection.
        /// </summary>
        void Open();

        /// <summary>
        /// Close the serial port connection.
        /// </summary>
        void Close();

        /// <summary>
        /// Read a sequence of bytes from the connection into the buffer.
        /// This operates in the same way as the function in the .Net SerialPort class.
        /// </summary>
        /// <param name="data">Byte buffer to read the serial data into.</param>
        /// <param name="offset">The index in the buffer where the data should start being placed</param>
        /// <param name="count">Number of bytes to read into the buffer.</param>
        /// <returns>Number of bytes read into the buffer.</returns>
        int Read(byte[] data, int offset, int count);

        /// <summary>
        /// Write a string to the connection with the default encoding.
        /// Remember to include the appropriate line terminator at the end of the string.
        /// This operates in the same way as the function in the .Net SerialPort class.
        /// </summary>
        /// <param name="strData">String to write to the serial port.</param>
        void Write(string strData);

        /// <summary>
        /// Write the bytes in the supplied array as output strings to the serial port.
        /// </summary>
        /// <param name="data">Byte buffer to write to the serial port.</param>
        /// <param name="offset">Offset in the buffer to start writting from.</param>
        /// <param name="count">Number of bytes to read from the buffer.</param>
        void Write(byte[] data, int offset, int count);

        /// <summary>
        /// Clear out any data from the internal input buffer of the serial port.
        /// </summary>
        void DiscardInBuffer();

        /// <summary>
        /// Clear out any data from the internal output buffer of the serial port.
        /// </summary>
        void DiscardOutBuffer();

        /// <summary>
        /// Read the next line of string available on the serial port.
        /// The line will be terminated with the termination characters defined by the "NewLine" property.
        /// NOTE - This will return a blank line if no data is present and the connection has timed out. (ie, uses the serial port.ReadTo(NewLine) function.
        /// </summary>
        /// <returns></returns>
        string ReadLine();
    }
}
