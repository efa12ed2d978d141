/*
 * Runs a log-message window on its own thread with its own message loop, shows a
 * MinimalMessageControl that fills the form, and keeps a status strip of message counts.
 * GetInstance returns the open form or, when there is none, starts the thread and blocks until the
 * new form is visible before placing it and logging that it started. The form subscribes to
 * RapidMessenger message events in Init and unsubscribes in OnFormClosing; each event refreshes
 * the count labels on the form's own thread. SafeClose also closes the form on that thread, since
 * only it may touch the form.
 */
using CodeToast;

using EvlaLin;
using EvlaLin.IO;
using RapidGui.HelperClasses;

namespace RapidGui.Forms
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.IO;
    using System.Threading;
    using System.Windows.Forms;

    /// <summary>
    /// Its an RapidFormMinimalMessage
    /// </summary>
    public class RapidFormMinimalMessage : Form
    {
        /// <summary>
        /// The message box
        /// </summary>
        private MinimalMessageControl messageBox;

        /// <summary>
        /// The thread message form
        /// </summary>
        private static Thread threadMessageForm;

        /// <summary>
        /// The instance
        /// </summary>
        private static RapidFormMinimalMessage instance;
        /// <summary>
        /// These labels keep their designer text until the first message event arrives, then show
        /// the counts read from RapidMessenger by UpdateStatusLabels.
        /// </summary>
        private StatusStrip statusStrip1;
        private ToolStripStatusLabel toolStripStatusLabelExceptions;
        private ToolStripStatusLabel toolStripStatusLabelErrors;
        private ToolStripStatusLabel toolStripStatusLabelWarnings;
        private ToolStripStatusLabel toolStripStatusLabelRedirectedFromConsol;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="RapidFormMinimalMessage" /> class.
        /// </summary>
        public RapidFormMinimalMessage()
        {
            // InitializeComponent must run first because Init adds controls to the form and hooks
            // an event whose handler writes to the status labels created here.
            InitializeComponent();
            this.Init();
        }

        /// <summary>
        /// Inits this instance.
        /// </summary>
        private void Init()
        {
            this.SetStyle(
                          ControlStyles.DoubleBuffer | ControlStyles.AllPaintingInWmPaint,
                          true);

            this.messageBox = new MinimalMessageControl(1000) { Dock = DockStyle.Fill };

            this.SuspendLayout();
            this.Controls.Add(this.messageBox);
            // A docked control that is further forward is laid out later, so bringing the Fill
            // control to the front makes it take only the space the status strip leaves instead of
            // sliding under it.
            this.messageBox.BringToFront();

            this.ResumeLayout(false);

            // Showing the form here makes it visible before Application.Run starts, which is the
            // condition the wait loop in StartThreadedMessageForm polls for.
            this.Show();

            this.SetupContextMenu(new List<Control>() { this.messageBox});

            // Once subscribed, every raised message triggers a label refresh until OnFormClosing
            // removes this handler.
            RapidMessenger.Instance.MessageEvents+= InstanceMessageEvents;
        }

        private void InstanceMessageEvents(object sender, MessageEventsArgs args)
        {
            // Messages can arrive on any thread, so the label update is marshalled onto the thread
            // that owns the status strip. One that comes while the form closes finds no handle
            // and is dropped.
            try { Async.UI(new Dlg(this.UpdateStatusLabels), this.statusStrip1, true); } catch (System.InvalidOperationException) { }
        }

        private void UpdateStatusLabels()
        {
            // Each label shows one of the four counters RapidMessenger keeps, for example 3 errors
            // gives "3 Errors".
            this.toolStripStatusLabelExceptions.Text = RapidMessenger.Instance.MessageTypeCountException + " Exceptions";
            this.toolStripStatusLabelErrors.Text = RapidMessenger.Instance.MessageTypeCountError + " Errors";
            this.toolStripStatusLabelWarnings.Text = RapidMessenger.Instance.MessageTypeCountWarning + " Warnings";
            this.toolStripStatusLabelRedirectedFromConsol.Text = RapidMessenger.Instance.MessageTypeCountRedirectedFromConsol + " RedirectedFromConsol";
        }

        /// <summary>
        /// Gets the instance.
        /// </summary>
        /// <returns>RapidFormMinimalMessage.</returns>
        public static RapidFormMinimalMessage GetInstance()
        {
            // A call while no form is open starts a new thread that runs its own form.
            return StartThreadedMessageForm();
        }

        /// <summary>
        /// Runs the threaded message form.
        /// </summary>
        private static void RunThreadedMessageForm()
        {
            // The instance field is set as soon as the constructor returns, and Application.Run
            // then blocks this thread until the form closes.
            Application.Run(instance = new RapidFormMinimalMessage());
        }

        /// <summary>
        /// Starts the threaded message form.
        /// </summary>
        private static RapidFormMinimalMessage StartThreadedMessageForm()
        {
            // An open form is handed back, so a second thread does not overwrite the instance.
            if (instance != null && !instance.IsDisposed) return instance;
            // A new Thread is a foreground thread by default, so the process keeps running while
            // this form stays open.
            threadMessageForm = new Thread(RunThreadedMessageForm);
            threadMessageForm.Start();

            // Polls every 100 ms until the other thread has both stored the instance and shown it,
            // so the caller never gets a form that is not yet usable.
            while (instance == null || !instance.Visible)
            {
                Thread.Sleep(100);
            }

            FormPlacer.PlaceOnSecondScreenIfPossible(instance, FormPlacer.Locations.BottomRight, true, false);

            RapidMessenger.Info("Threaded message form started.");
            return instance;
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Unsubscribing before the form goes away stops further messages from queueing label
            // updates on a closing form.
            RapidMessenger.Instance.MessageEvents -= InstanceMessageEvents;
            base.OnFormClosing(e);
        }

        /// <summary>
        /// Safe-closes this instance.
        /// </summary>
        public static void SafeClose()
        {
            // Only a form that exists and is not yet disposed is closed; otherwise the call does
            // nothing.
            if (instance != null && !instance.IsDisposed)
            {
                // The close is handed to the form's own thread, because the form was created on
                // the thread started by StartThreadedMessageForm and not on the caller's.
                Async.UI(new Dlg(() =>
                                    {
                                        instance.Close();
                                    }), instance, true);
            }
        }

        /// <summary>
        /// Setups the context menu.
        /// </summary>
        /// <param name="aControls">a controls.</param>
        private void SetupContextMenu(List<Control> aControls)
        {
            // --------------------------
            // -create Context menu
            // --------------------------
            ContextMenu contextMenu = new ContextMenu();

            // --------------------------
            // -open log folder
            // --------------------------
            if (Directory.Exists(".\\Logs"))
                AddOpenFolderMenu(contextMenu, "Open log folder", ".\\Logs");

            // --------------------------
            // -open log file
            // --------------------------
            MenuItem menuItem2 = new MenuItem("Open log file", (sender, e) => FileHelper.OpenFileInDefaultApp(RapidMessenger.Instance.LogFilePath));
            contextMenu.MenuItems.Add(menuItem2);

            // --------------------------
            // -Assign context menu to all controls
            // --------------------------
            foreach (Control control in aControls)
            {
                // One ContextMenu object is shared by every control in the list, so both entries
                // appear wherever it is attached.
                control.ContextMenu = contextMenu;
            }
        }

        /// <summary>
        /// Adds the open folder menu.
        /// </summary>
        /// <param name="aContextMenu">a context menu.</param>
        /// <param name="aName">a name.</param>
        /// <param name="aFolderPath">a folder path.</param>
        private static void AddOpenFolderMenu(ContextMenu aContextMenu, string aName, string aFolderPath)
        {
            // The lambda captures aFolderPath, so the folder is opened only when the entry is
            // clicked, not when the menu is built.
            MenuItem menuItem = new MenuItem(aName, (sender, e) => FileHelper.OpenFolderInExplorer(aFolderPath));
            aContextMenu.MenuItems.Add(menuItem);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing">
        /// <c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only
        /// unmanaged resources.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusLabelExceptions = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabelErrors = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabelWarnings = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabelRedirectedFromConsol = new System.Windows.Forms.ToolStripStatusLabel();
            this.statusStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabelExceptions,
            this.toolStripStatusLabelErrors,
            this.toolStripStatusLabelWarnings,
            this.toolStripStatusLabelRedirectedFromConsol});
            this.statusStrip1.Location = new System.Drawing.Point(0, 456);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(976, 22);
            this.statusStrip1.TabIndex = 1;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // toolStripStatusLabelExceptions
            // 
            this.toolStripStatusLabelExceptions.BorderSides = ((System.Windows.Forms.ToolStripStatusLabelBorderSides)((((System.Windows.Forms.ToolStripStatusLabelBorderSides.Left | System.Windows.Forms.ToolStripStatusLabelBorderSides.Top) 
            | System.Windows.Forms.ToolStripStatusLabelBorderSides.Right) 
            | System.Windows.Forms.ToolStripStatusLabelBorderSides.Bottom)));
            this.toolStripStatusLabelExceptions.Name = "toolStripStatusLabelExceptions";
            this.toolStripStatusLabelExceptions.Size = new System.Drawing.Size(63, 17);
            this.toolStripStatusLabelExceptions.Text = "Exceptions";
            // 
            // toolStripStatusLabelErrors
            // 
            this.toolStripStatusLabelErrors.BorderSides = ((System.Windows.Forms.ToolStripStatusLabelBorderSides)((((System.Windows.Forms.ToolStripStatusLabelBorderSides.Left | System.Windows.Forms.ToolStripStatusLabelBorderSides.Top) 
            | System.Windows.Forms.ToolStripStatusLabelBorderSides.Right) 
            | System.Windows.Forms.ToolStripStatusLabelBorderSides.Bottom)));
            this.toolStripStatusLabelErrors.Name = "toolStripStatusLabelErrors";
            this.toolStripStatusLabelErrors.Size = new System.Drawing.Size(40, 17);
            this.toolStripStatusLabelErrors.Text = "Errors";
            // 
            // toolStripStatusLabelWarnings
            // 
            this.toolStripStatusLabelWarnings.BorderSides = ((System.Windows.Forms.ToolStripStatusLabelBorderSides)((((System.Windows.Forms.ToolStripStatusLabelBorderSides.Left | System.Windows.Forms.ToolStripStatusLabelBorderSides.Top) 
            | System.Windows.Forms.ToolStripStatusLabelBorderSides.Right) 
            | System.Windows.Forms.ToolStripStatusLabelBorderSides.Bottom)));
            this.toolStripStatusLabelWarnings.Name = "toolStripStatusLabelWarnings";
            this.toolStripStatusLabelWarnings.Size = new System.Drawing.Size(56, 17);
            this.toolStripStatusLabelWarnings.Text = "Warnings";
            // 
            // toolStripStatusLabelRedirectedFromConsol
            // 
            this.toolStripStatusLabelRedirectedFromConsol.BorderSides = ((System.Windows.Forms.ToolStripStatusLabelBorderSides)((((System.Windows.Forms.ToolStripStatusLabelBorderSides.Left | System.Windows.Forms.ToolStripStatusLabelBorderSides.Top) 
            | System.Windows.Forms.ToolStripStatusLabelBorderSides.Right) 
            | System.Windows.Forms.ToolStripStatusLabelBorderSides.Bottom)));
            this.toolStripStatusLabelRedirectedFromConsol.Name = "toolStripStatusLabelRedirectedFromConsol";
            this.toolStripStatusLabelRedirectedFromConsol.Size = new System.Drawing.Size(119, 17);
            this.toolStripStatusLabelRedirectedFromConsol.Text = "RedirectedFromConsol";
            // 
            // RapidFormMinimalMessage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(976, 478);
            this.Controls.Add(this.statusStrip1);
            this.Name = "RapidFormMinimalMessage";
            this.Text = "RapidFormMinimalMessage";
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

    }
}
