using System;
using NSpring.Logging;

/// <summary>
///   Arguments to describe the event that just occured on the serial port
/// </summary>
namespace EvlaLin.IO
{
    /// <summary>
    /// Event arguments for serial connection state changes; the base class supplies the message
    /// text and time used by ToString.
    /// </summary>
    public class SerialEventArgs : RapidEventsArgsBase
    {
        #region Types

        public enum EventTypesSerial
        {
            /// <summary>
            /// The connection attempt has started but is not yet established.
            /// </summary>
            Connecting,

            /// <summary>
            ///   The connection has been established
            /// </summary>
            Connected,

            /// <summary>
            ///   Set when a disconnect is commanded from the 
            ///   software, which may become known after the 
            ///   hardware disconnect already happened
            /// </summary>
            Disconnecting,

            /// <summary>
            ///   Set when a disconnect happened, commanded from the
            ///   software or triggered by a problem
            /// </summary>
            Disconnected,

            /// <summary>
            /// Default for a new instance until a concrete state is assigned.
            /// </summary>
            Unknown
        }

        #endregion Types

        #region Fields

        /// <summary>
        ///   Type of this event
        /// </summary>
        public EventTypesSerial TheEventType = EventTypesSerial.Unknown;

        #endregion Fields

        #region Methods

        /// <summary>
        ///   Short description of this message
        /// </summary>
        /// <returns>The textual description</returns>
        public override string ToString()
        {
            // Produces "[time]  [EventType]: message", using the messenger's shared time stamp
            // format.
            return "[" + RapidMessenger.GetTimeStampString(_theMessageTime) + "]  [" + TheEventType +
                   "]: " + _theMessage;
        }

        #endregion Methods
    }
}
