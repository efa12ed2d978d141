/*
 * Keeps the current user's Run registry entry, which Windows reads at logon, in line with a wanted
 * on/off state for this program. The public SetRunAtStartUp overloads open the Run key once into
 * the shared RkApp field. They then pass an entry name and the executable path to the private
 * overload, which compares the stored value and adds, removes or rewrites it. Every registry
 * helper reads RkApp, so a public overload must run first, and each change is reported through
 * RapidMessenger.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Permissions;

namespace EvlaLin
{
    public static class RunAtStartUp
    {
       

        
        const string RgeKeyLoaction = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
        const string RgeKeyAbsLoaction = @"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Run";
        /// <summary>
        /// Names the entry after the executable's file name without its extension, e.g. Tool for
        /// C:\Apps\Tool.exe.
        /// </summary>
        public static void SetRunAtStartUp(bool anEnable)
        {
            if (RkApp == null)
                RkApp = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(RgeKeyLoaction, true);

            SetRunAtStartUp(anEnable, GetExecutingAssemblyName(), GetExecutablePath());
          }
        public static void SetRunAtStartUp(bool anEnable,string anAppName)
        {
            if (RkApp == null)
                RkApp = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(RgeKeyLoaction, true);

            SetRunAtStartUp(anEnable, anAppName, GetExecutablePath());
        }
        /// <summary>
        /// Four cases: missing and wanted adds the entry; missing and unwanted does nothing;
        /// present and unwanted deletes it; present and wanted keeps it only if the stored path
        /// equals anExePath, otherwise it deletes and re-adds the entry. New entries take their
        /// path from GetExecutablePath, which both public overloads also pass in.
        /// </summary>
        static void SetRunAtStartUp(bool anEnable, string anAppName, string anExePath)
     

        {
            //check if reg key exits
            var regIsSet = DoesRegKeyExist(anAppName);

            //appName does not exists, and we want to fix this
            if (!regIsSet && anEnable)
            {
               
                AddTheRegistryEntry(anAppName, GetExecutablePath());
                return;
            }
                

            //appName does not exists, and we does not want it, so nothing to do
            if (!regIsSet && !anEnable)
                return;
            //does exist, but we dont want it anymore
            if(regIsSet && !anEnable)
            {
                RemoveTheRegistryEntry(anAppName);
                return;
            }



            var existing = DoesKeyHaveValue(anAppName, anExePath);
            //reg key with path exists, nothing needed
            if(existing)
            {
                //this ok
                return;
            }

            //reg key points to a different path, fix it
            RemoveTheRegistryEntry(anAppName);
            AddTheRegistryEntry(anAppName, GetExecutablePath());
        }
  
        /// <summary>
        /// Prefers the entry assembly's location. A null entry assembly throws here, the exception
        /// is swallowed, and the Windows Forms executable path is tried next. If both fail, the
        /// result is an empty string.
        /// </summary>
        static string GetExecutablePath()
        {
            string sMyPath = string.Empty;
            try
            {
                sMyPath = Assembly.GetEntryAssembly().Location;
            }
            catch (Exception)
            {
            }
            if (string.IsNullOrEmpty(sMyPath))
            {
                try
                {
                    sMyPath = System.Windows.Forms.Application.ExecutablePath;
                } catch(Exception)
                {
                }
            }
            return sMyPath;
        }
        public static string GetExecutableDirectory()
        {
            string path = GetExecutablePath();
            // An empty path from GetExecutablePath makes Path.GetFullPath throw an
            // ArgumentException.
            path = Path.GetFullPath(path);
            path = Path.GetDirectoryName(path);
            return path;
        }
        /// <summary>
        /// Returns the first command-line argument without folder or extension; if that argument is
        /// empty, it returns the whole command line with quotes removed.
        /// </summary>
        static string GetExecutableName()
        {
            //get all argumetns for app
            string[] args = Environment.GetCommandLineArgs();
            //the first should be the full address of the exe
            string st = args[0];
            //if this is empty use environment directly
            if (string.IsNullOrEmpty(st))
            {
                return Environment.CommandLine.Replace("\"", "");
            }

            st = Path.GetFileNameWithoutExtension(st);
            return st;
        }

        static string GetExecutingAssemblyName()
        {
            string path = GetExecutablePath();

            path = Path.GetFileNameWithoutExtension(path);
            return path;
        }
        [RegistryPermissionAttribute(SecurityAction.LinkDemand, Write = @"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Run")]
        static void AddTheRegistryEntry(string anAppName, string anExePath)
        {
            RkApp.SetValue(anAppName, anExePath);
            RapidMessenger.Instance.RaiseMessage(RapidMessenger.EventTypes.Info, "Added ["+anAppName +","+ anExePath + "] to auto run reigistry");
        }
        [RegistryPermissionAttribute(SecurityAction.LinkDemand, Write = @"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Run")]
        static void RemoveTheRegistryEntry(string anAppName)
        {
            // Passing false makes deleting a value that is already gone a no-op instead of an
            // exception.
            RkApp.DeleteValue(anAppName, false );
            RapidMessenger.Instance.RaiseMessage(RapidMessenger.EventTypes.Info, "Removed [" + anAppName+ "] from auto run reigistry");
        }
        [RegistryPermissionAttribute(SecurityAction.LinkDemand, Read = @"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Run")]
        static bool DoesRegKeyExist(string anAppName)
        {
            // A value of any type under this name counts as present.
            var val = RkApp.GetValue(anAppName);
            if (val == null)
                return false;
            return true;
        }
        [RegistryPermissionAttribute(SecurityAction.LinkDemand, Read = @"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Run")]
        static bool DoesKeyHaveValue(string anAppName, string anExePath)
        {
            var val = RkApp.GetValue(anAppName);
            if (val == null)
                return false;

            // A non-string value under this name makes the cast throw InvalidCastException. The
            // comparison is exact and case-sensitive, so a path that differs only in letter case
            // counts as different and gets rewritten.
            string existingPath = (string)val;
            if (existingPath == anExePath)
                return true;
            return false;

        }

        /// <summary>
        /// Opened writable on the first public SetRunAtStartUp call and reused for the rest of the
        /// process.
        /// </summary>
        private static RegistryKey RkApp;

    }
}
