/*
 * Adapts the Windows Forms TrackBar to ITrackBar by forwarding each interface property and event
 * straight to the inherited TrackBar member.
 */
using System;
using System.Windows.Forms;

namespace RapidGui.Controls
{
    public class TrackBarWin : TrackBar, ITrackBar
    {


        /// <summary>
        /// Explicit members are reachable only through an ITrackBar reference; inside them,
        /// this.Value resolves to the inherited TrackBar property, so there is no recursion.
        /// </summary>
        int ITrackBar.Value
        {
            get => this.Value;
            set => this.Value = value;
        }

        /// <summary>
        /// Handlers attach to the base control's own event, so removing the same delegate through
        /// the interface detaches it.
        /// </summary>
        event EventHandler ITrackBar.ValueChanged
        {
            add
            {
                this.ValueChanged += value;
            }
            remove
            {
                this.ValueChanged -= value;
            }
        }
        event EventHandler ITrackBar.Scroll
        {
            add
            {
                this.Scroll += value;
            }
            remove
            {
                this.Scroll -= value;
            }
        }
        int ITrackBar.Minimum { get => this.Minimum; set => this.Minimum = value; }
        int ITrackBar.Maximum { get => this.Maximum; set => this.Maximum = value; }
        int ITrackBar.SmallChange { get => this.SmallChange; set => this.SmallChange = value; }
        int ITrackBar.LargeChange { get => this.LargeChange; set => this.LargeChange = value; }
        int ITrackBar.TickFrequency { get => this.TickFrequency; set => this.TickFrequency = value; }
    }
}
