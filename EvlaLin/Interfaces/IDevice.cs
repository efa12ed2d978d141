using System;
using EvlaLin.Devices;
using EvlaLin.IO;

namespace EvlaLin.Interfaces
{
    /// <summary>
    ///   The base interface that needs to be inherited by all devices
    /// </summary>
    public interface IDevice
    {
        /// <summary>
        /// Event invoked when the status of a device is changed.
        /// </summary>
        event EventHandler<DeviceStatusEventArgs> StatusChanged;

        /// <summary>
        ///   Unique Name of this device.  Should never change, unless recreating the device, thus this is used
        /// to identify the device for all operations.
        /// </summary>
        /// <!--  including save files.  -->
        /// <!-- Should only be defined once when created and then never changed. -->
        string Name { get; }

        /// <summary>
        ///   User defined display name.
        /// </summary>
        string DisplayName { get; set; }

        /// <summary>
        /// The latest status of this device.
        /// </summary>
        DeviceStatus LatestStatus { get; }

        /// <summary>
        ///   Type of device eg. COM or TCP or CamProducer
        /// </summary>
        string TypeName { get; }

        /// <summary>
        /// Called to trigger the startup of the device.
        /// </summary>
        void Connect();

        /// <summary>
        /// Called to close the device.
        /// </summary>
        void Close();

        /// <summary>
        /// Indicate to the device to start recording any data.
        /// </summary>
        /// <param name="aFolder">The folder to save any data to.</param>
        void StartRecording(string aFolder);

        /// <summary>
        /// Indicate to the device to stop recording any data.
        /// </summary>
        void StopRecording();

        /// <summary>
        /// Set the settings of this device to what is specified
        /// </summary>
        /// <param name="aSettings">Settings for the device.</param>
        void Configure(DeviceSetting[] aSettings);
    }
}
