using System;

namespace EvlaLin.IO
{
    /// <summary>
    /// Arguments of IDevice.StatusChanged: the new status of the device.
    /// </summary>
    public class DeviceStatusEventArgs : EventArgs
    {
        /// <summary>
        /// The status the device changed to.
        /// </summary>
        public DeviceStatus DeviceStatus;
    }
}
