using System;

namespace EvlaLin
{
    /// <summary>
    /// Common base of the event arguments: a message text and the time the event was made.
    /// </summary>
    public class RapidEventsArgsBase : EventArgs
    {
        protected string _theMessage;
        protected DateTime _theMessageTime = DateTime.Now;

        public string TheMessage
        {
            get { return _theMessage; }
            set { _theMessage = value; }
        }

        public override string ToString()
        {
            return "[" + RapidMessenger.GetTimeStampString(_theMessageTime) + "] " + _theMessage;
        }
    }
}
