using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Ports;

namespace EvlaLin.IO
{
    /// <summary>
    /// Serial settings of a port (name, baud rate, parity, data bits, stop bits) together with the
    /// ports and baud rates to choose from. A change of a setting raises PropertyChanged with the
    /// name of the property.
    /// </summary>
    public class ComPortSetting : INotifyPropertyChanged
    {
        /// <summary>
        /// Baud rates of the COMMPROP dwSettableBaud bits, in bit order (BAUD_075 = 0x1 ...
        /// BAUD_57600 = 0x40000).
        /// </summary>
        private static readonly int[] SettableBaudRates =
        {
            75, 110, 134, 150, 300, 600, 1200, 1800, 2400, 4800, 7200, 9600, 14400, 19200, 38400,
            56000, 128000, 115200, 57600
        };

        private string _portName = "COM1";
        private int _baudRate = 9600;
        private Parity _parity = Parity.None;
        private int _dataBits = 8;
        private StopBits _stopBits = StopBits.One;

        public event PropertyChangedEventHandler PropertyChanged;

        public string PortName
        {
            get => _portName;
            set { _portName = value; OnPropertyChanged(nameof(PortName)); }
        }

        public int BaudRate
        {
            get => _baudRate;
            set { _baudRate = value; OnPropertyChanged(nameof(BaudRate)); }
        }

        public Parity Parity
        {
            get => _parity;
            set { _parity = value; OnPropertyChanged(nameof(Parity)); }
        }

        public int DataBits
        {
            get => _dataBits;
            set { _dataBits = value; OnPropertyChanged(nameof(DataBits)); }
        }

        public StopBits StopBits
        {
            get => _stopBits;
            set { _stopBits = value; OnPropertyChanged(nameof(StopBits)); }
        }

        /// <summary>
        /// Names of the serial ports present.
        /// </summary>
        public string[] PortNameCollection { get; set; }

        /// <summary>
        /// Descriptions of the serial ports present.
        /// </summary>
        public List<ComPortInfo> PortNameInfoCollection { get; set; }

        /// <summary>
        /// Baud rates the port supports, filled by UpdateBaudRateCollection.
        /// </summary>
        public List<int> BaudRateCollection { get; } = new List<int>();

        /// <summary>
        /// Fills BaudRateCollection from the dwSettableBaud bit mask a port reports.
        /// </summary>
        /// <param name="aSettableBaud">Bit mask, one bit per rate of SettableBaudRates.</param>
        public void UpdateBaudRateCollection(int aSettableBaud)
        {
            BaudRateCollection.Clear();
            for (int i = 0; i < SettableBaudRates.Length; i++)
            {
                if ((aSettableBaud & (1 << i)) != 0)
                    BaudRateCollection.Add(SettableBaudRates[i]);
            }
            BaudRateCollection.Sort();
            OnPropertyChanged(nameof(BaudRateCollection));
        }

        /// <summary>
        /// The usual baud rates, boxed, so they can go straight into a combo box and be cast back
        /// with (int).
        /// </summary>
        public static List<object> GetPossibleBaudRates()
        {
            return new List<object> { 1200, 2400, 4800, 9600, 19200, 38400, 57600, 115200, 230400, 460800, 921600 };
        }

        private void OnPropertyChanged(string aPropertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(aPropertyName));
        }

        public override string ToString()
        {
            return PortName + " " + BaudRate + " " + DataBits + " " + Parity + " " + StopBits;
        }
    }
}
