namespace EvlaLin.IO
{
    /// <summary>
    ///   Encapsulation of different status options, Used to relay status information generically.
    /// </summary>
    public enum StatusIndicator
    {
        /// <summary>
        ///   A value of Green should be used to indicate normal success.
        /// </summary>
        Green = 0,

        /// <summary>
        ///   A value of Amber should be used to indicate a warning or a transient error. [Non Fatal]
        /// </summary>
        Amber,

        /// <summary>
        ///   A value of Red should be used to indicate a permanent error or fail state.
        /// </summary>
        Red
    }
}
