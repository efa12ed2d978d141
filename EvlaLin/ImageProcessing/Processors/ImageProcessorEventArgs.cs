/*
 * Event arguments for the image processor manager: each instance carries one event kind and,
 * optionally, the processor involved, and prints itself as a timestamped log line.
 */
using EvlaLin.Interfaces;

namespace EvlaLin.ImageProcessing.Processors
{
    public class ImageProcessorEventArgs : RapidEventsArgsBase
    {
        public enum EventTypesProcessor
        {
            Unknown,
            ProcessingStarted,
            ProcessingFinished,
            ManagerNoProcessorSelected,
            BitmapIsNull,
            BitmapLoaded,
            BitmapLoadedError,
            FileNamesAdded,
            ProcessFilesStarted,
            ProcessFilesFinished,
            ManagerProcessorSelected,
        }

        public EventTypesProcessor TheEventType = EventTypesProcessor.Unknown;

        public IImageProcessor TheImageProcessor;

        /// <summary>
        /// Builds "[time]  [EventType]:" and then appends the processor's text and the message only
        /// when each is present, so an event with neither prints just the stamp and the type.
        /// </summary>
        public override string ToString()
        {
            var str = "[" + RapidMessenger.GetTimeStampString(_theMessageTime) + "]  [" + TheEventType + "]:";
            if (TheImageProcessor != null) str += " " + TheImageProcessor?.ToString();
            if (!string.IsNullOrEmpty(_theMessage)) str += " " + _theMessage;
            return str;
        }
    }
}
