namespace EvlaLin.Parameter
{
    /// <summary>
    /// Sends a source event to the GUI so that mods can be excluded if they are a result of the GUI,
    /// so that we are creating feedback on the GUI.
    /// Event will be raised when a RapidParameter value is changed from the GUI.
    /// </summary>
    public enum Sources
    {
        /// <summary>
        /// User Interaction was the cause of this event
        /// </summary>
        UI,
        /// <summary>
        /// Device Response was the cause of this event
        /// </summary>
        Device,
        /// <summary>
        /// Program initiated this event
        /// </summary>
        Prog,
        /// <summary>
        /// The source event was unknown
        /// </summary>
        Unknown
    }
}
