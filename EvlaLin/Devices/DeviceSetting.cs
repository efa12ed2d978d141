namespace EvlaLin.Devices
{
    /// <summary>
    /// One named setting handed to IDevice.Configure, e.g. Name "Port" with a string Value or
    /// Name "BaudRate" with an int Value.
    /// </summary>
    public class DeviceSetting
    {
        /// <summary>
        /// Name of the setting, compared with the device's setting names.
        /// </summary>
        public string Name;

        /// <summary>
        /// Value of the setting; the device casts it to the type the setting needs.
        /// </summary>
        public object Value;
    }
}
