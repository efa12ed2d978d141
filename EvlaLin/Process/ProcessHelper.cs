using Microsoft.Win32;

namespace EvlaLin.Process
{
    /// <summary>
    /// Helpers around the programs the shell starts for files.
    /// </summary>
    public static class ProcessHelper
    {
        /// <summary>
        /// The file association of an extension such as ".jpg": the registered file type and the
        /// command the shell opens it with, e.g. ".jpg: jpegfile "C:\...\viewer.exe" "%1"". An
        /// extension without a registered type (every one under Mono, whose registry holds no
        /// classes) gives ".jpg: no association".
        /// </summary>
        public static string GetAssociationDetails(string anExtension)
        {
            using (var extensionKey = Registry.ClassesRoot.OpenSubKey(anExtension))
            {
                var fileType = extensionKey?.GetValue("") as string;
                if (fileType == null)
                    return anExtension + ": no association";
                using (var commandKey = Registry.ClassesRoot.OpenSubKey(fileType + @"\shell\open\command"))
                    return anExtension + ": " + fileType + " " + commandKey?.GetValue("");
            }
        }
    }
}
