namespace EvlaLin.IO
{
    /// <summary>
    /// Status of a device (IDevice.LatestStatus): its indicator colour and a short description.
    /// </summary>
    public class DeviceStatus
    {
        /// <summary>
        /// Green, Amber or Red.
        /// </summary>
        public StatusIndicator Status;

        /// <summary>
        /// What the status means, e.g. "Connected".
        /// </summary>
        public string Description;

        /// <summary>
        /// Display name of the device.
        /// </summary>
        public string Name;

        /// <summary>
        /// Type name of the device.
        /// </summary>
        public string DeviceType;
    }
}
