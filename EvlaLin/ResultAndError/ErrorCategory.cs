namespace EvlaLin.ResultAndError
{
    /// <summary>
    /// Enumration providing granularity of errors at the caller or error interpreters level.
    /// </summary>
    public enum ErrorCategory
    {
        /// <summary>
        /// Indicates a permanent or critical transient error. These should generally be fatal and not necessarily recoverable.
        /// </summary>
        Permanent = 0,

        /// <summary>
        /// Indicates that something went wrong, but does not to indicate a fatal problem.
        /// </summary>
        Transient = 1,

        /// <summary>
        /// Indicates that the caller tried to pass back a value but it failed or that the caller provided some invalid bad incorrect input
        /// </summary>
        InvalidInput = 2,

        /// <summary>
        /// Warning condition, something unexpected happened.
        /// </summary>
        Warning = 3
    }
}
