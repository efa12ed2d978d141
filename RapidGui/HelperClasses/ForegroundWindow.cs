/*
 * Wraps whichever window is in the foreground as an IWin32Window, the type Windows Forms takes as
 * a window owner. The user32 GetForegroundWindow call runs on each read of a handle, so two reads
 * can give different windows.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace RapidGui.HelperClasses
{
    public class ForegroundWindow : IWin32Window
    {
        /// <summary>
        /// Created on first read of CurrentWindow; the instance holds no state.
        /// </summary>
        private static ForegroundWindow obj;
        [DllImport("user32.dll")]
        public static extern IntPtr GetForegroundWindow();
        public static ForegroundWindow CurrentWindow
        {
            get
            {
                if (obj == null)
                    obj = new ForegroundWindow();
                return obj;
            }
        }
        public static IntPtr GetForegroundWindowHandle
        {
            get
            {
                return GetForegroundWindow();
            }
        }
        public IntPtr Handle
        {
            get
            {
                return GetForegroundWindow();
            }
        }
    }
}
