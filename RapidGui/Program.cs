/*
 * Application entry point. A hard-coded choice between two start forms decides which window runs;
 * each branch logs a debug message, sets the Windows Forms rendering defaults and runs the form's
 * message loop until it closes.
 */
using System;
using System.Windows.Forms;
using EvlaLin;
using RapidGui.Forms;

namespace RapidGui
{
    internal static class Program
    {

        private enum StartUps
        {
            RapidImageEditorForm,
            DeformationForm,
        }

        /// <summary>
        ///     The main entry point for the application.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            // Change this value to start the image editor instead.
            var startSetup = StartUps.DeformationForm;

            switch (startSetup)
            {
                case StartUps.RapidImageEditorForm:
                    RapidMessenger.Debug("Starting: RapidFormImageEditor");
                    // Both settings must come before the first window is created, which is why
                    // they precede the form's construction.
                    Application.EnableVisualStyles();
                    Application.SetCompatibleTextRenderingDefault(false);
                    Application.Run(new RapidFormImage(true, false));
                    break;
                case StartUps.DeformationForm:
                    RapidMessenger.Debug("Starting: DeformationForm");
                    Application.EnableVisualStyles();
                    Application.SetCompatibleTextRenderingDefault(false);
                    Application.Run(new DeformationForm(true, false));
                    break;
            }
        }
    }
}
