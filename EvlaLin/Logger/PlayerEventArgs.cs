/*
 * Carries a player event kind (playing, paused, stopped, file size received) and formats itself as
 * one timestamped log line.
 */
namespace EvlaLin.Logger
{
    public class PlayerEventArgs : RapidEventsArgsBase
    {
        public enum EventTypesPlayer
        {
            Unknown,
            Playing,
            Paused,
            Stopped,
            GotFileSize
        }
        public EventTypesPlayer TheEventType = EventTypesPlayer.Unknown;
        public override string ToString()
        {
            //pretty print to file or text field
            string ret = "[" + RapidMessenger.GetTimeStampString(_theMessageTime) + "]" + "  " + "[" + TheEventType.ToString() + "]" + ":";
            // A null or empty message leaves the line ending at the colon, as in "[time]
            // [Paused]:".
            if (!string.IsNullOrEmpty(_theMessage)) ret += " " + _theMessage;
            return ret;
        }

    }
}
