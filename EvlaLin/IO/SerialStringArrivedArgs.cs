namespace EvlaLin.IO
{
    /// <summary>
    /// Carries one received or transmitted string along with the base event message.
    /// </summary>
    public class SerialStringArrivedArgs : RapidEventsArgsBase
    {
        /// <summary>
        ///   The actual data to transmit
        /// </summary>
        public string Data;

        #region Methods

        /// <summary>
        ///   String to present for console or logging 
        /// </summary>
        /// <returns>The textual description for the transmission</returns>
        public override string ToString()
        {
            // Data is appended as it stands, so a null Data gives an empty tail.
            return base.ToString() + " Data: " + Data;
        }

        #endregion Methods
    }
}
