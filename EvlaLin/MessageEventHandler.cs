namespace EvlaLin
{
    /// <summary>
    /// This delegate is for sending out messages across the application.
    /// </summary>
    /// <param name="sender">Object which is raising the event</param>
    /// <param name="args">Arguments for the message event</param>
    public delegate void MessageEventHandler(object sender, MessageEventsArgs args);
}
