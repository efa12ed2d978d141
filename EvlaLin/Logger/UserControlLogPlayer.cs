/*
 * A playback panel for one log file, in which a track bar, status labels, a real-time check box
 * and a play/pause button drive a RapidLogPlayer and show its progress. The constructor stores the
 * path and callback and starts a 200 ms timer, but the player is created only in Start; until then
 * the timer, button, check box and track bar do nothing. State changes arrive as PlayerEvents and
 * update the button through Async.UI, while position, percentage and current time are polled on
 * each timer tick.
 */
using System;
using System.Windows.Forms;
using CodeToast;
using System.Diagnostics;

namespace EvlaLin.Logger {
    public partial class UserControlLogPlayer: UserControl {
        Timer statusTimer = new Timer();
        ToolTip buttonToolTip = new ToolTip();

        private RapidLogPlayer theLogPlayer;
        private string filePath;
        private RapidLogPlayer.StringLineDel stringLineDel;
        /// <summary>
        /// One track bar step is 1000 bytes of file. For example, position 25,500 shows as 25, and
        /// moving to 25 seeks to 25,000.
        /// </summary>
        private const int trackStep = 1000;

        public UserControlLogPlayer() {
            InitializeComponent();
        }

        public UserControlLogPlayer(string aFilePath, RapidLogPlayer.StringLineDel aStringLineDel)
            : this() {
            filePath = aFilePath;
            stringLineDel = aStringLineDel;
            RapidMessenger.Debug("Started");
            Init();
        }

        private void Init() {
            SetupContextMenu();
            statusTimer = new System.Windows.Forms.Timer();
            // Every 200 ms StatusTimer_Tick reads position, size and time from the player; a
            // Windows Forms timer ticks on the UI thread, so the labels are set directly.
            statusTimer.Interval = 200; statusTimer.Tick += new System.EventHandler(StatusTimer_Tick);
            statusTimer.Enabled = true;
        }

        /// <summary>
        /// Each call builds a new RapidLogPlayer and subscribes to its events; the range, file
        /// label and tool tip then come from its size, so 4,200,000 bytes gives a range of 0 to
        /// 4,200.
        /// </summary>
        public void Start() {
            SetupLogPlayer(filePath, stringLineDel);
            if(theLogPlayer != null)
                Async.UI(() => {
                    checkBoxRealTime.Checked = theLogPlayer.RealTime;
                    trackBarFile.SetRange(0, (int)(theLogPlayer.FileSize / trackStep));
                    labelFileInfo.Text = theLogPlayer.FileName + " " + RapidNiceUnits.GetNiceByteString(theLogPlayer.FileSize);
                    buttonToolTip.ToolTipTitle = "File Path";
                    buttonToolTip.SetToolTip(labelFileInfo, theLogPlayer.FilePath);
                }, this, false);
        }

        private void SetupLogPlayer(string aFilePath, RapidLogPlayer.StringLineDel aStringLineDel) {
            theLogPlayer = new RapidLogPlayer(aFilePath, aStringLineDel);
            theLogPlayer.PlayerEvents += new RapidLogPlayer.PlayerEventHandler(TheLogPlayer_PlayerEvents);
        }

        private void SetupContextMenu() {
            System.Windows.Forms.ContextMenu cm = new System.Windows.Forms.ContextMenu();
            MenuItem mi = new System.Windows.Forms.MenuItem("Open data folder", new System.EventHandler(this.ContextOpenDataFolder_Click));
            cm.MenuItems.Add(mi);

            tableLayoutPanel1.ContextMenu = cm;
            this.ContextMenu = cm;

            trackBarFile.SmallChange = 1;
        }

        private void ContextOpenDataFolder_Click(Object sender, EventArgs e) {
            // Opens Explorer on the folder that contains the player's file.
            System.Diagnostics.Process.Start("explorer.exe", System.IO.Path.GetDirectoryName(theLogPlayer.FilePath));
        }

        void StatusTimer_Tick(object sender, EventArgs e) {
            if(theLogPlayer != null) {
                // For example, position 12,750 of 25,500 bytes shows "50.0% 12750/25500", and the
                // track bar moves to 12.
                float per = 100f * theLogPlayer.FilePosition / theLogPlayer.FileSize;
                labelFileStatus.Text = per.ToString("F1") + "% "
                    + theLogPlayer.FilePosition + "/" + theLogPlayer.FileSize;
                trackBarFile.Value = (int)(theLogPlayer.FilePosition / trackStep);
                labelDateTime.Text = theLogPlayer.CurrentDateTime.ToString("yyyy.MM.dd HH:mm:ss:fff");
            }
        }

        /// <summary>
        /// Each case passes its UI work to Async.UI together with this control, so the handler
        /// never touches controls directly on whatever thread raised the event.
        /// </summary>
        private void TheLogPlayer_PlayerEvents(object sender, PlayerEventArgs args) {
            switch(args.TheEventType) {
                case PlayerEventArgs.EventTypesPlayer.Playing:
                    Async.UI(() => {
                        Playing();
                    }, this, true);
                    break;
                case PlayerEventArgs.EventTypesPlayer.Paused:
                    Async.UI(() => {
                        Paused();
                    }, this, true);
                    break;
                case PlayerEventArgs.EventTypesPlayer.Stopped:
                    Async.UI(() => {
                        Stopped();
                    }, this, true);
                    break;
                case PlayerEventArgs.EventTypesPlayer.GotFileSize:
                    // A size reported before the control has a window handle is dropped; Start
                    // sets the range and the file label from FileSize anyway.
                    if(this.IsHandleCreated)
                        Async.UI(() => {
                            GotFileSize();
                        }, this, true);
                    break;
            }
        }

        void GotFileSize() {
            // Only Maximum changes here, so the range follows the file size while the minimum
            // stays 0.
            trackBarFile.Maximum = (int)(theLogPlayer.FileSize / trackStep);
            labelFileInfo.Text = theLogPlayer.FileName + " " + RapidNiceUnits.GetNiceByteString(theLogPlayer.FileSize);
        }

        public void Close() {
            // FormLogPlayer.OnClosing calls this; before Start there is no player, so nothing
            // happens.
            theLogPlayer?.Stop();
        }

        private void Stopped() {
            buttonPauseResume.Text = "Replay";
            buttonPauseResume.Enabled = true;
        }

        private void Paused() {
            buttonPauseResume.Text = "Resume";
            buttonPauseResume.Enabled = true;
        }
        private void Playing() {
            buttonPauseResume.Text = "Pause";
            buttonPauseResume.Enabled = true;
        }

        private void buttonPauseResume_Click(object sender, EventArgs e) {
            if(theLogPlayer != null) {
                // The button stays disabled until a Playing, Paused or Stopped event enables it
                // again, which blocks a second click while the player changes state.
                buttonPauseResume.Enabled= false;
                switch(theLogPlayer.Status) {
                    // Idle and Stopped both start playback, which is why a stopped player's button
                    // reads "Replay".
                    case RapidLogPlayer.Statuses.Idle:
                        theLogPlayer.Start();
                        break;
                    case RapidLogPlayer.Statuses.Playing:
                        theLogPlayer.Pause();
                        break;
                    case RapidLogPlayer.Statuses.Paused:
                        theLogPlayer.Resume();
                        break;
                    case RapidLogPlayer.Statuses.Stopped:
                        theLogPlayer.Start();
                        break;
                }
            }
        }

        private void checkBoxRealTime_CheckedChanged(object sender, EventArgs e) {
            if(theLogPlayer != null)
                theLogPlayer.RealTime = checkBoxRealTime.Checked;
        }

        private void trackBarFile_Scroll(object sender, EventArgs e) {
            // Moving the bar to 12 seeks to 12,000, and Math.Min caps the seek at FileSize.
            if(theLogPlayer != null)
                theLogPlayer.FilePosition = Math.Min(trackBarFile.Value * trackStep, theLogPlayer.FileSize);
        }
    }
}
