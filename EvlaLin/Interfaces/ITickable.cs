namespace EvlaLin.Interfaces
{
    /// <summary>
    /// Provides an update tick count. Used to update the size of the
    /// log files.  ie.  Used to measure the amount of data logged.
    /// </summary>
    public interface ITickable
    {
        /// <summary>
        /// Current number of counts.
        /// </summary>
        long Ticks { get; set; }
    }
}
