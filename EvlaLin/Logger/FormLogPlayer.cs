/*
 * A resizable tool window hosts one UserControlLogPlayer that fills its client area, and the form
 * passes the file path and line callback straight to that control. The caller builds the form and
 * then calls Start, because the control creates its player only then. Closing the window stops
 * that player.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace EvlaLin.Logger {
    public class FormLogPlayer: Form {
        private UserControlLogPlayer theUserControlLogPlayer;
        public UserControlLogPlayer TheUserControlLogPlayer {
            get {
                return theUserControlLogPlayer;
            }
        }

        public FormLogPlayer()
            : this(null, null) {
        }

        private IContainer components = null;

        /// <summary>
        /// InitializeComponent must run before Init so that the control is added to a laid-out form
        /// and the title set in Init replaces the one the designer sets.
        /// </summary>
        public FormLogPlayer(string aFilePath, RapidLogPlayer.StringLineDel aStringLineDel) {
            InitializeComponent();
            Init(aFilePath, aStringLineDel);
        }

        private void Init(string aFilePath, RapidLogPlayer.StringLineDel aStringLineDel) {
            theUserControlLogPlayer = new UserControlLogPlayer(aFilePath, aStringLineDel);
            theUserControlLogPlayer.Dock = DockStyle.Fill;
            this.Controls.Add(theUserControlLogPlayer);
            this.Text = "Log Player";
        }

        public void Start() {
            theUserControlLogPlayer.Start();
        }

        protected override void OnLoad(EventArgs e) {
            base.OnLoad(e);
        }

        protected override void OnClosing(CancelEventArgs e) {
            theUserControlLogPlayer?.Close();
            base.OnClosing(e);
        }

        protected override void Dispose(bool disposing) {
            if(disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.SuspendLayout();
            //
            // FormLogPlayer
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(478, 171);
            this.FormBorderStyle = FormBorderStyle.SizableToolWindow;
            this.Name = "FormLogPlayer";
            this.Text = "FormLogPlayer";
            this.ResumeLayout(false);

        }

    }
}
