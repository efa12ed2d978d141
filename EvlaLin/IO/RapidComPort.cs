using System.IO.Ports;

namespace EvlaLin.IO
{
    /// <summary>
    /// The serial port behind a RapidSerialPort: a framework SerialPort, which already has every
    /// member of IRapidPort, that knows the RapidSerialPort it belongs to.
    /// </summary>
    public class RapidComPort : SerialPort, IRapidPort
    {
        /// <summary>
        /// The RapidSerialPort this port belongs to.
        /// </summary>
        private readonly RapidSerialPort _owner;

        public RapidComPort(RapidSerialPort anOwner, string aPortName)
            : base(aPortName)
        {
            _owner = anOwner;
        }

        public RapidComPort(RapidSerialPort anOwner, string aPortName, int aBaudRate, Parity aParity, int aDataBits, StopBits aStopBits)
            : base(aPortName, aBaudRate, aParity, aDataBits, aStopBits)
        {
            _owner = anOwner;
        }
    }
}
