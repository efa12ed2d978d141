/*
 * A menu item that keeps two things: the object it acts for, which the shared handlers read back
 * through MenuOwner, and its click handler. It both subscribes that handler to Click and stores it
 * in a public field.
 */
using System;
using System.Windows.Forms;

namespace RapidGui.Menu
{
    public class RapidMenuItem : ToolStripMenuItem
    {
        public RapidMenuItem()
            : base()
        {
        }
        public RapidMenuItem(string aText, EventHandler anEventHandler, object anMenuOwner, Keys aShortcut = Keys.None)
            : base()
        {
            this.Text = aText;
            menuOwner = anMenuOwner;
            Click += anEventHandler;
            EventHandler = anEventHandler;
            ShortcutKeys = aShortcut;
        }
        /// <summary>
        /// No owner is set here, so MenuOwner stays null and GetImageOwner throws ArgumentException
        /// for clicks on such an item.
        /// </summary>
        public RapidMenuItem(string aText, EventHandler anEventHandler)
            : base()
        {
            this.Text = aText;
            Click += anEventHandler;
            EventHandler = anEventHandler;
        }
        public EventHandler EventHandler;
        private object menuOwner;

        public object MenuOwner
        {
            get { return menuOwner; }
        }
    }
}
