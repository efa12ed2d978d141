namespace EvlaLin.ResultAndError
{
    /// <summary>
    /// An enumeration which provides a simple indication of the outcome/success of a command or process.
    /// </summary>
    public enum ProcessOutcome
    {
        /// <summary>
        /// This enumeration indicates a failure.
        /// </summary>
        Failed = 0,

        /// <summary>
        /// This enumeration indicates success.
        /// </summary>
        Succeeded
    }
}
