/*
 * Queues a send request for a per-session helper process. It checks the command-line arguments and
 * uses a named mutex so runs in the same Windows session happen one at a time. It then appends a
 * destination and file line to a per-session download list, and starts SendToClientManager.exe if
 * no process of that name runs in this session. Program.Main holds the mutex around Send, which
 * relies on the static session paths and IsRunningInCurrentSession.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Threading;

namespace SendToClient
{
    static class Program
    {
        /// <summary>
        /// The session id is part of the mutex name, so only processes in the same session wait on
        /// each other; each other session gets its own mutex.
        /// </summary>
        static Mutex mutex = new Mutex(false, "JALBEBEX.melvovo.session." + Process.GetCurrentProcess().SessionId + " SendToClient");

        [STAThread]
        static void Main(string[] args)
        {
            // Exactly two arguments are needed, the destination and the file text; any other count
            // prints a message and exits before the mutex is touched.
            if (args.Length != 2)
            {
                Console.WriteLine("Wrong number of arguments");
                return;
            }

            // Waits up to ten seconds for another run to finish; on timeout it exits silently and
            // nothing is queued.
            if (!mutex.WaitOne(10000))
            {
                return;
            }

            try
            {
                SendToClient.Send(args[0], args[1]);
            }
            finally
            {
                // Released in finally so that a throwing Send still frees the mutex for the next
                // waiting run.
                mutex.ReleaseMutex();
            }
        }
    }

    static class SendToClient
    {
        internal static int sessionId = Process.GetCurrentProcess().SessionId;
        internal static string sessionFolderPath = Path.Combine(@"C:\wsession\sendtoclient", sessionId.ToString());
        internal static string downloadListFilePath = Path.Combine(sessionFolderPath, "downloadlist.txt");
        /// <summary>
        /// Only these four destination names are accepted, and the check is case-sensitive, so
        /// "desktop" is dropped without any message.
        /// </summary>
        internal static List<string> destinations = new List<string> { "Desktop", "MyDocuments", "Download", "Custom" };

        internal static void Send(string param, string filesToSend)
        {
            if (!(destinations.Contains(param)))
            {
                return;
            }
            if (!(Directory.Exists(sessionFolderPath)))
            {
                Directory.CreateDirectory(sessionFolderPath);
            }
            while (true)
            {
                try
                {
                    // Each call appends one line, for example "Desktop|a.txt". While the manager holds
                    // the list open (a sharing violation), it tries again each second; if the file
                    // cannot be opened for another reason, the error is printed and the manager is
                    // still started.
                    using (FileStream stream = new FileStream(downloadListFilePath, FileMode.Append, FileAccess.Write, FileShare.None))
                    {
                        StreamWriter write = new StreamWriter(stream);
                        write.WriteLine(param + "|" + filesToSend);
                        write.Close();
                    }
                    break;
                } catch (IOException e) when (e.HResult == unchecked((int)0x80070020))
                {
                    Thread.Sleep(1000);
                } catch (Exception e)
                {
                    Console.WriteLine("An error occured while writing to download list file");
                    Console.WriteLine(e);
                    break;
                }
            }
            

            // The check is per session, so a manager running in another session does not stop one
            // from being started here.
            if (!IsRunningInCurrentSession("SendToClientManager"))
            {
                Process.Start(new ProcessStartInfo("SendToClientManager.exe", String.Empty)
                {
                    RedirectStandardOutput = true,
                    RedirectStandardError = false,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    ErrorDialog = false,
                    WindowStyle = ProcessWindowStyle.Hidden,
                    WorkingDirectory = @"C:\wsession"
                });
            }
        }


        internal static bool IsRunningInCurrentSession(string processName)
        {
            foreach (Process existingProcess in Process.GetProcessesByName(processName))
            {
                if (existingProcess.SessionId == Process.GetCurrentProcess().SessionId)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
