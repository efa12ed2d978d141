/*
 * Base form that, when built standalone with a message form requested, opens a secondary message
 * window and hands it to FormPlacer. It logs start and close banners through RapidMessenger, and
 * disposes the messenger instance on closing only in standalone mode. Subclasses can also attach
 * one context menu that opens whichever of the Images, Data and Logs folders exist.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using EvlaLin;
using EvlaLin.IO;

// ReSharper disable once CheckNamespace
namespace RapidGui.Forms
{
    public class RapidFormBase : Form
    {
        /// <summary>
        /// Standalone mode decides both whether the message form may be created and whether closing
        /// this form disposes the messenger instance.
        /// </summary>
        private readonly bool _standAlone;
        private readonly bool _useMinimalMessageForm;
        private Form _messageForm;
        /// <summary>
        /// Whatever context is current on the constructing thread at that moment, kept so
        /// subclasses can post work back to it later.
        /// </summary>
        protected SynchronizationContext _theSynchronizationContext;
        private readonly bool _showMessageForm = true;

        /// <summary>
        /// Not standalone, so no message form is created and closing leaves the messenger alone.
        /// </summary>
        public RapidFormBase() : this(false, false, false)
        {
        }

        public RapidFormBase(bool standAlone = false, bool useMinimalMessageForm = false, bool showMessageForm = false)
        {
            _standAlone = standAlone;
            _useMinimalMessageForm = useMinimalMessageForm;
            _showMessageForm = showMessageForm;
            _theSynchronizationContext = SynchronizationContext.Current;
            // Must run after the flags are assigned, because it reads them to decide on the
            // message form.
            SetupConsole();
        }

        protected Form MessageForm => _messageForm;

        private void SetupConsole()
        {
            if (_standAlone && _showMessageForm)
            {
                if (_useMinimalMessageForm)
                {
                    _messageForm = new RapidFormMinimalMessage();
                }
                else
                {
                    _messageForm = new RapidFormMinimalMessage();
                }
                _messageForm.Show();
                FormPlacer.PlaceOnSecondScreenIfPossible(_messageForm, FormPlacer.Locations.Below, true, false);
            }
            RapidMessenger.Debug("*****************************************");
            RapidMessenger.Debug("Started Console from RapidFormBase: " + GetType().Name);
            RapidMessenger.Debug("*****************************************");
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            RapidMessenger.Debug("*****************************************");
            RapidMessenger.Debug("From closing: Test: " + Text + " " + Name + " CloseReason: " + e.CloseReason);
            RapidMessenger.Debug("*****************************************");
            // Non-standalone forms skip this, leaving the messenger instance undisposed.
            if (_standAlone)
                RapidMessenger.Instance.Dispose();
            base.OnFormClosing(e);
        }

        #region Misc

        private void InitializeComponent()
        {
            SuspendLayout();
            ClientSize = new Size(464, 292);
            Name = "RapidFormBase";
            ResumeLayout(false);
        }

        #endregion Misc

        /// <summary>
        /// One ContextMenu instance is shared by every control in the list. Entries exist only for
        /// relative folders that are present in the current working directory at call time, so a
        /// folder created later gets no entry, and with none present an empty menu is still
        /// assigned.
        /// </summary>
        protected void SetupContextMenu(List<Control> aControls)
        {
            var cm = new ContextMenu();
            if (Directory.Exists(".\\Images")) AddOpenFolderMenu(cm, "Open images folder", ".\\Images");
            if (Directory.Exists(".\\Data")) AddOpenFolderMenu(cm, "Open data folder", ".\\Data");
            if (Directory.Exists(".\\Logs")) AddOpenFolderMenu(cm, "Open log folder", ".\\Logs");

            foreach (Control c in aControls) {
                c.ContextMenu = cm;
            }
        }

        /// <summary>
        /// The click handler captures aFolderPath, so each item opens the folder it was created
        /// with.
        /// </summary>
        public static void AddOpenFolderMenu(ContextMenu aContextMenu, string aName, string aFolderPath)
        {
            var menuitem = new MenuItem(aName, (sender, e) => FileHelper.OpenFolderInExplorer(aFolderPath));
            aContextMenu.MenuItems.Add(menuitem);
        }


        private void ContextOpenDataFolder_Click(object sender, EventArgs e)
        {
            FileHelper.OpenFolderInExplorer(".\\Data");
        }

        private void ContextOpenLogFolder_Click(object sender, EventArgs e)
        {
            FileHelper.OpenFolderInExplorer(".\\Logs");
        }
    }
}
