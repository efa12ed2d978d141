// Stand-in for the CodeToast "Async" helper library, which no package registry serves.
// Written from its callers in this project: only the members they call, doing the real work.
using System.Threading;
using System.Windows.Forms;

namespace CodeToast
{
    /// <summary>
    /// The work handed to <see cref="Async.Do"/> and <see cref="Async.UI"/>.
    /// </summary>
    public delegate void Dlg();

    /// <summary>
    /// Runs a delegate on a worker thread or on a control's UI thread.
    /// </summary>
    public class Async
    {
        /// <summary>
        /// Runs the delegate on a thread-pool thread and returns at once.
        /// </summary>
        public static Async Do(Dlg aDelegate)
        {
            ThreadPool.QueueUserWorkItem(state => aDelegate());
            return new Async();
        }

        /// <summary>
        /// Runs the delegate on the UI thread of the control: queued with BeginInvoke when async is
        /// true, else with Invoke, which waits; directly when no invoke is required.
        /// </summary>
        public static Async UI(Dlg aDelegate, Control aControl, bool async = false)
        {
            if (aControl != null && aControl.InvokeRequired)
            {
                if (async)
                    aControl.BeginInvoke(aDelegate);
                else
                    aControl.Invoke(aDelegate);
            }
            else
            {
                aDelegate();
            }
            return new Async();
        }
    }
}
