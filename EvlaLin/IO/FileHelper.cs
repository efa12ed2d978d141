using System.IO;

namespace EvlaLin.IO
{
    /// <summary>
    /// Opens folders and files with the shell's default program.
    /// </summary>
    public static class FileHelper
    {
        /// <summary>
        /// Opens the folder, relative or absolute, in the file browser.
        /// </summary>
        public static void OpenFolderInExplorer(string aFolderPath)
        {
            System.Diagnostics.Process.Start(Path.GetFullPath(aFolderPath));
        }

        /// <summary>
        /// Opens the file in the program the shell associates with it.
        /// </summary>
        public static void OpenFileInDefaultApp(string aFilePath)
        {
            System.Diagnostics.Process.Start(Path.GetFullPath(aFilePath));
        }
    }
}
