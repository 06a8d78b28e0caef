using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;

namespace SendToClientManager
{
    class Utils
    {
        /// <summary>
        /// Check if given process name is running in current session, the calling process aside
        /// </summary>
        internal static bool IsRunningInCurrentSession(string processName)
        {
            // Session ids are compared, so copies running in other users' sessions are ignored.
            foreach (Process process in Process.GetProcessesByName(processName))
            {
                if (process.Id != Process.GetCurrentProcess().Id && process.SessionId == Process.GetCurrentProcess().SessionId)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Delete a registry key
        /// </summary>
        /// <param name="hkey">Registry hive</param>
        /// <param name="keyPath">Full path to key's parent</param>
        /// <param name="keyToDelete">the key you wan to delete</param>
        internal static void RegDeleteKey(RegistryKey hkey, string keyPath, string keyToDelete)
        {
            try
            {
                // A missing parent key makes OpenSubKey return null. That and any other failure
                // are swallowed, so removal is best effort.
                using (RegistryKey key = hkey.OpenSubKey(keyPath, true))
                {
                    key.DeleteSubKeyTree(keyToDelete);
                }
            }
            catch
            {
            }
        }

        internal static class CopyDir
        {
            public static void Copy(string sourceDirectory, string targetDirectory)
            {
                var diSource = new DirectoryInfo(sourceDirectory);
                var diTarget = new DirectoryInfo(targetDirectory);

                CopyAll(diSource, diTarget);
            }

            public static void CopyAll(DirectoryInfo source, DirectoryInfo target)
            {
                // Does nothing if the folder exists, so copies merge into an existing folder and
                // same-named files are overwritten.
                Directory.CreateDirectory(target.FullName);

                // Copy each file into the new directory
                foreach (FileInfo fi in source.GetFiles())
                {
                    fi.CopyTo(Path.Combine(target.FullName, fi.Name), true);
                }

                // Copy each subdirectory using recursion
                foreach (DirectoryInfo diSourceSubDir in source.GetDirectories())
                {
                    // CreateSubdirectory also succeeds when the folder already exists.
                    DirectoryInfo nextTargetSubDir = target.CreateSubdirectory(diSourceSubDir.Name);
                    CopyAll(diSourceSubDir, nextTargetSubDir);
                }
            }
        }
    }
}
