/*
 * Shared helpers and per-session paths used by the download form. The list location comes from the
 * current process's session id, so each session has its own list and user-name file. The helpers
 * wait for the list to stop growing, parse its destination|path lines, map destinations to paths
 * under the \\tsclient share, ask for a custom folder and remove the context-menu registry keys.
 */
using log4net;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace SendToClientManager
{
    internal static class SendToClientManager
    {
        internal static readonly ILog log = LogManager.GetLogger(typeof(SendToClientManager).Name);
        internal static int sessionId = Process.GetCurrentProcess().SessionId;
        /// <summary>
        /// Session folder keyed by the numeric session id; for example, session 3 uses a subfolder
        /// named 3.
        /// </summary>
        internal static string sessionFolderPath = Path.Combine(@"C:\wsession\sendtoclient", sessionId.ToString());
        internal static string downloadListFilePath = Path.Combine(sessionFolderPath, @"downloadlist.txt");
        internal static string usernameClientsideFilePath = Path.Combine(sessionFolderPath, @"clientsideUsername.txt");
        internal static string clientWebFolderPath = @"\\tsclient\WebFile";
        internal static string uninstalledFilePath = Path.Combine(@"C:\wsession\sendtoclient", "uninstalled");
        /// <summary>
        /// Accepted names for the first field of a list line; List.Contains compares them
        /// case-sensitively.
        /// </summary>
        internal static List<string> destinations = new List<string>() { "Desktop", "MyDocuments", "Download", "Custom" };


        internal static bool isFileDownloadListEmpty()
        {
            // True when the list is absent or zero bytes, and only in that case is an error
            // logged.
            bool isEmpty = !File.Exists(downloadListFilePath) || new FileInfo(downloadListFilePath).Length == 0;
            if (isEmpty)
                log.Error("Download list file is empty or doesn't exist.");
            return isEmpty;
        }

        //On attend que le DL Liste est bien fini de s'écrire par AutoIt(temps d'attente variable selon la connexion entre machine et AutoIT)
        internal static void WaitForDownloadList()
        {
            log.Debug("Waiting for list to finish creating!");
            // The first length is read outside the try, so a missing list throws to the caller
            // here.
            long currentLengthList = new FileInfo(downloadListFilePath).Length;
            bool isListChanging = true;

            try
            {
                while (isListChanging)
                {
                    //1sec attente loop
                    Thread.Sleep(1 * 1000);

                    // Stops once two reads one second apart give the same length, so the wait
                    // lasts at least one second. For example, lengths 100, 250, 250 end after two
                    // sleeps.
                    long newLengthList = new FileInfo(downloadListFilePath).Length;
                    if (newLengthList == currentLengthList)
                        isListChanging = false;
                    else
                        currentLengthList = newLengthList;
                }
            }
            catch (Exception ex)
            {
                log.Error("An error occured while waiting for downloadlist file");
                log.Error(ex);
            }

            log.Debug("Finished waiting!");
        }

        internal static string GetUsername()
        {
            //Username clientside récupéré au démarrage de la session dans wsession
            string UsernameClientside = "";
            if (File.Exists(usernameClientsideFilePath))
            {
                try
                {
                    using (StreamReader readText = new StreamReader(usernameClientsideFilePath))
                    {
                        // Only the first line is used as the user name. ReadLine gives null on an
                        // empty file, and any read error is swallowed, leaving an empty string.
                        UsernameClientside = readText.ReadLine();
                    }
                }
                catch
                {
                }
            }
            return UsernameClientside;
        }

        internal static string GetLocalPath(Environment.SpecialFolder folder)
        {
            string pathToDestinationOnLocal;
            string userName = GetUsername();
            if (!string.IsNullOrEmpty(userName))
            {
                string[] paths;
                // Swaps the user segment of this machine's special folder path for the client's:
                // C:\Users\name\Desktop splits into C:, Users, name, Desktop; the third part
                // becomes the client name, and the join without the colon gives
                // \\tsclient\C\Users\<client>\Desktop. This relies on the folder lying one level
                // below the profile.
                paths = Environment.GetFolderPath(folder).Split(Path.DirectorySeparatorChar);
                //-2 car on a besoin de l'index et pas la longueur. Et -1 pour le nom d'utilisateur
                int userPathIndex = paths.Length - 2;
                paths[userPathIndex] = userName;
                pathToDestinationOnLocal = @"\\tsclient\" + String.Join(@"\", paths).Replace(":", "");
            }
            else
                pathToDestinationOnLocal = "";

            return pathToDestinationOnLocal;
        }

        internal static string GetCustomFolderPath()
        {
            string path = "";
            using (FolderBrowserDialog selectDest = new FolderBrowserDialog
            {
                ShowNewFolderButton = true,
                SelectedPath = @"\\tsclient\"
            })
            using (Form f = new Form() { TopMost = true })
            {
                f.BringToFront();

                if (selectDest.ShowDialog(f) == DialogResult.OK)
                {
                    path = selectDest.SelectedPath;
                }
            }

            return path;
        }

        internal static bool TryParseDownloadListLine(string line, out string destinationOnLocal, out string pathOnRemote)
        {
            destinationOnLocal = "";
            pathOnRemote = "";

            // Exactly one '|' is allowed: Desktop|C:\a.txt gives two parts, while a line with no
            // separator, or with a '|' inside the path, is rejected.
            var splittedLine = line.Split('|');

            if (splittedLine.Length != 2)
            {
                log.Error("Invalid number of arguments (" + splittedLine.Length + " instead of 2)  in line: " + line);
                return false;
            }

            destinationOnLocal = splittedLine[0];
            pathOnRemote = splittedLine[1];

            if (!destinations.Contains(destinationOnLocal))
            {
                log.Error("Invalid destination on local: " + destinationOnLocal);
                return false;
            }

            // The remote path must exist at parse time as either a folder or a file.
            if (!Directory.Exists(pathOnRemote) && !File.Exists(pathOnRemote))
            {
                log.Error("Path on remote doesn't exist: " + pathOnRemote);
                return false;
            }

            return true;
        }

        internal static void RemoveHKCUKeys()
        {
            // Removes the SendToClient entries under the current user's shell keys for all files
            // (*) and for folders; RegDeleteKey ignores any failure, such as a key that is already
            // gone.
            const string dir1 = @"Software\Classes\*\shell";
            const string dir2 = @"Software\Classes\Directory\shell";
            Utils.RegDeleteKey(Registry.CurrentUser, dir1, "SendToClient");
            Utils.RegDeleteKey(Registry.CurrentUser, dir2, "SendToClient");
        }
    }
}
