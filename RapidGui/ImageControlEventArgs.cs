/*
 * Event arguments that name which kind of change an image control reports; the kind is fixed at
 * construction.
 */
using EvlaLin;

namespace RapidGui
{
    public class ImageControlEventArgs : RapidEventsArgsBase
    {
        public ImageControlEventArgs(Types aType)
        {
            this.Type = aType;
        }

        public enum Types
        {
            Unknown,
            NewImage,
            SetActive,
            ScaleChanged

        }

        public Types Type { get; }
    }
}
