namespace EvlaLin
{
    /// <summary>
    /// Arguments of RapidMessenger.MessageEvents; ToString is the line written to the log file.
    /// </summary>
    public class MessageEventsArgs : RapidEventsArgsBase
    {
        public RapidMessenger.EventTypes TheEventType;

        public override string ToString()
        {
            return "[" + RapidMessenger.GetTimeStampString(_theMessageTime) + "]  [" + TheEventType + "]: " + _theMessage;
        }
    }
}
