/*
 * Carries a data label manager notification: a fixed event kind set at construction, plus an
 * optional label and labelled object, which ToString joins with the inherited timestamp and
 * message into one log line.
 */
namespace EvlaLin.DataLabel
{
    public class DataLabelManagerEventArgs : RapidEventsArgsBase
    {
        public enum EventTypes
        {
            Unknown,
            ManagerCurrentObjectChanged,
            ManagerObjectsSetStarted,
            ManagerObjectsSetFinished,
            LabelEditedFinished,
            LabelRemovedFinished,
            ManagerLabelIsSelectedChanged,
            ManagerFilteredObjectsChanged,
            ManagerAssigneLabelChanged
        }

        /// <summary>
        /// Readonly and set only by the constructor, so an instance's kind cannot change
        /// afterwards.
        /// </summary>
        private readonly EventTypes theEventType;
        /// <summary>
        /// Public fields that may stay null; ToString leaves out any that are null.
        /// </summary>
        public IDataLabel TheDataLabel;
        public IDataLabelObject TheDataLabelObject;

        public DataLabelManagerEventArgs(EventTypes theEventType)
        {
            this.theEventType = theEventType;
        }

        public EventTypes TheEventType => theEventType;

        public override string ToString()
        {
            var str = "[" + RapidMessenger.GetTimeStampString(_theMessageTime) + "]";
            str += " [" + theEventType + "]";
            str += " " + _theMessage;
            // For a LabelEditedFinished event with only a label set, the result reads "[time]
            // [LabelEditedFinished] message TheDataLabel: label".
            if (TheDataLabel != null) str += " TheDataLabel: " + TheDataLabel;
            if (TheDataLabelObject != null) str += " TheDataLabelObject: " + TheDataLabelObject;
            return str;
        }
    }
}
