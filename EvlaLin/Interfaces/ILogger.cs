using System;

namespace EvlaLin.Interfaces
{
    /// <summary>
    /// Interface to describe a generic logging class.
    /// </summary>
    public interface ILogger
    {
        /// <summary>
        /// True if logging should happen now, false otherwise.
        /// </summary>
        bool LogDataNow { get; set; }

        /// <summary>
        /// Path to save the logging data to.
        /// </summary>
        string LogPath { get; set; }

        /// <summary>
        /// Time stamp of when the latest log file was created.
        /// </summary>
        DateTime LogFileDateTime { get; set; }

        /// <summary>
        /// Sub folder to save the log files in.
        /// </summary>
        /// <param name="aSubFolder">Folder to save logs in.</param>
        void SetSubFolder(string aSubFolder);
    }
}
