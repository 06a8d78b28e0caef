/*
 * Tests the manager's parts one at a time: parsing download-list lines, mapping server folders to
 * client paths, cancelling in the download form, removing the context-menu registry keys, and the
 * check for a running process of the same name. The tests share the manager's fixed session paths,
 * so each one creates the folders it needs and deletes any file whose absence it relies on.
 */
using Microsoft.Win32;
using SendToClientManager;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using Manager = SendToClientManager.SendToClientManager;

namespace Tests
{
    public class SendToClientManagerTests
    {
        // A process is named after its executable file, once the started process has loaded it.
        internal static Process StartProcessNamed(string name)
        {
            // Each call copies into a fresh random temp folder, so copies of the same name never
            // collide, and the copy has no extension, so its process name equals name exactly.
            string other = Path.Combine(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName, name);
            File.Copy("/bin/sleep", other);
            Process process = Process.Start(other, "30");
            // Polls for up to 5000 ms until a lookup by name finds this process id, and returns
            // once it does or the time runs out.
            System.Threading.SpinWait.SpinUntil(() => Process.GetProcessesByName(name).Any(started => started.Id == process.Id), 5000);
            return process;
        }

        [Fact]
        public void ListLineNeedsOneSeparatorAKnownDestinationAndAnExistingPath()
        {
            string file = Path.GetTempFileName();
            // Three rejections: a second separator, a destination outside the known set, and a
            // path that does not exist.
            Assert.False(Manager.TryParseDownloadListLine("Download|" + file + "|x", out _, out _));
            Assert.False(Manager.TryParseDownloadListLine("Nowhere|" + file, out _, out _));
            Assert.False(Manager.TryParseDownloadListLine("Download|" + file + ".missing", out _, out _));
            Assert.True(Manager.TryParseDownloadListLine("Download|" + file, out string destination, out string path));
            Assert.Equal("Download", destination);
            Assert.Equal(file, path);
        }

        [Fact]
        public void LocalPathPutsTheClientUserInPlaceOfTheServerUser()
        {
            Directory.CreateDirectory(Manager.sessionFolderPath);
            File.Delete(Manager.usernameClientsideFilePath);
            // With no username file on record, the result is the empty string.
            Assert.Equal("", Manager.GetLocalPath(Environment.SpecialFolder.DesktopDirectory));

            File.WriteAllText(Manager.usernameClientsideFilePath, "alice");
            string desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            // Worked example: a desktop of /home/bob/Desktop becomes /home/alice/Desktop, with
            // only the user folder swapped.
            string expected = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(desktop)), "alice", Path.GetFileName(desktop));
            // The expected value has backslashes and the \\tsclient\ prefix, here
            // \\tsclient\\home\alice\Desktop.
            Assert.Equal(@"\\tsclient\" + expected.Replace('/', '\\'), Manager.GetLocalPath(Environment.SpecialFolder.DesktopDirectory));
        }

        [Fact]
        public void CancelledCustomFolderDropsTheWholeListAndCopiesNothing()
        {
            string file = Path.GetTempFileName();
            Directory.CreateDirectory(Manager.sessionFolderPath);
            Directory.CreateDirectory(Manager.clientWebFolderPath);
            // The Download line comes first, so an empty web folder shows that cancelling the
            // Custom line stops even the earlier copy.
            File.WriteAllLines(Manager.downloadListFilePath, new[] { "Download|" + file, "Custom|" + file });

            // Answers the folder dialog with Cancel once it is open.
            Timer timer = new Timer { Interval = 500 };
            timer.Tick += (sender, e) =>
            {
                // Ticks run on the UI thread and close every open form except the downloading
                // form; ToList takes a snapshot because closing forms changes the collection.
                foreach (Form form in Application.OpenForms.Cast<Form>().Where(form => !(form is DownloadingForm)).ToList())
                    form.Close();
            };
            timer.Start();
            Application.Run(new DownloadingForm(Manager.downloadListFilePath));
            timer.Stop();

            Assert.False(File.Exists(Manager.downloadListFilePath));
            Assert.Empty(Directory.GetFiles(Manager.clientWebFolderPath));
        }

        [Fact]
        public void UninstallRemovesBothContextMenuKeysAndKeepsTheirParents()
        {
            string[] parents = { @"Software\Classes\*\shell", @"Software\Classes\Directory\shell" };
            foreach (string parent in parents)
                Registry.CurrentUser.CreateSubKey(parent + @"\SendToClient").Close();

            Manager.RemoveHKCUKeys();

            foreach (string parent in parents)
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(parent))
                {
                    // The parent shell keys must survive, and only their SendToClient child is
                    // gone.
                    Assert.NotNull(key);
                    Assert.Null(key.OpenSubKey("SendToClient"));
                }
        }

        [Fact]
        public void RunningCheckSeesAnotherProcessOfTheNameButNotTheCaller()
        {
            Assert.False(Utils.IsRunningInCurrentSession(Process.GetCurrentProcess().ProcessName));

            using (Process process = StartProcessNamed("SendToClientManager"))
            {
                try
                {
                    Assert.True(Utils.IsRunningInCurrentSession("SendToClientManager"));
                }
                finally
                {
                    // Killed in finally so the 30-second sleeper does not outlive a failed
                    // assertion.
                    process.Kill();
                }
            }
        }
    }
}
