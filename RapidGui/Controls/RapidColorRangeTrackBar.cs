namespace RapidGui.Controls
{
    /// <summary>
    /// Owner-drawn slider with a lower and an upper thumb. Dragging never lets them cross; values
    /// set from code are only clamped into Minimum..Maximum.
    /// </summary>
    public class RapidColorRangeTrackBar : RapidColorTrackBar
    {
        public RapidColorRangeTrackBar() : base(2)
        {
        }

        public int ValueLower { get => theValues[0]; set => SetThumb(0, value); }
        public int ValueUpper { get => theValues[1]; set => SetThumb(1, value); }

        public void SetValues(int aMin, int aMax, int aValueLower, int aValueUpper)
        {
            SetValues(aMin, aMax);
            ValueLower = aValueLower;
            ValueUpper = aValueUpper;
        }
    }
}
