/*
 * Runs the sender end to end under Mono and also calls its Send method directly. The end-to-end
 * test builds a stubbed tree under a random temp root, sends one item per destination from the
 * session folder, and polls until the copy exists and the list is gone. The direct tests check
 * that arguments and destinations are validated and that Send waits until the list is free.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;
using Sender = SendToClient.SendToClient;

// The programs' paths are fixed and resolve in the working folder, so the tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class SendToClientTests
    {
        internal static string Mono(string folder, string arguments)
        {
            // Output is read to the end before WaitForExit, so a child that fills the pipe never
            // blocks waiting for a reader.
            using (Process process = Process.Start(new ProcessStartInfo("mono", arguments)
            {
                WorkingDirectory = folder,
                UseShellExecute = false,
                RedirectStandardOutput = true
            }))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        [Fact]
        public void SentFileAndFolderAreCopiedToTheClientAndTheListIsDeleted()
        {
            string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            // Walks four folders up from the test binaries to the repository root, where the stub
            // script lives.
            string repository = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
            Process.Start("bash", "\"" + repository + "/stubs/rdserver.sh\" \"" + root + "\" alice").WaitForExit();
            File.WriteAllText(Path.Combine(root, "a.txt"), "hello");
            Directory.CreateDirectory(Path.Combine(root, "folder", "sub"));
            File.WriteAllText(Path.Combine(root, "folder", "sub", "b.txt"), "world");
            string wsession = Path.Combine(root, "wsession");
            string list = Path.Combine(wsession, Sender.downloadListFilePath);
            // A sent file is expected under client/WebFile for Download, and a sent folder under
            // client/Desktop with its subfolders kept.
            string copiedFile = Path.Combine(root, "client", "WebFile", "a.txt");
            string copiedFolderFile = Path.Combine(root, "client", "Desktop", "folder", "sub", "b.txt");

            // Each run waits for its manager to finish, as under Mono the managers do not see each other.
            foreach (var (destination, sent, copy) in new[] { ("Download", "a.txt", copiedFile), ("Desktop", "folder", copiedFolderFile) })
            {
                Mono(wsession, "SendToClient.exe " + destination + " \"" + Path.Combine(root, sent) + "\"");
                // Polls every 100 ms for at most 300 rounds, about 30 seconds.
                for (int i = 0; i < 300 && (File.Exists(list) || !File.Exists(copy)); i++)
                    Thread.Sleep(100);
                Assert.False(File.Exists(list));
            }
            Assert.Equal("hello", File.ReadAllText(copiedFile));
            Assert.Equal("world", File.ReadAllText(copiedFolderFile));
        }

        [Fact]
        public void WrongNumberOfArgumentsIsReported()
        {
            Assert.Contains("Wrong number of arguments", Mono(AppDomain.CurrentDomain.BaseDirectory, "SendToClient.exe Download"));
        }

        [Fact]
        public void SendWaitsWhileTheManagerHoldsTheListAndThenQueuesTheLine()
        {
            string file = Path.GetTempFileName();
            Directory.CreateDirectory(Sender.sessionFolderPath);
            // A running manager, so that Send starts none.
            using (Process manager = SendToClientManagerTests.StartProcessNamed("SendToClientManager"))
            {
                try
                {
                    // Runs on its own thread because Send should block while the list is locked.
                    Thread send = new Thread(() => Sender.Send("Download", file));
                    // Held as the manager holds it while it copies.
                    using (new FileStream(Sender.downloadListFilePath, FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        send.Start();
                        Thread.Sleep(1500);
                    }
                    // The lock is released after 1500 ms when the stream is disposed, which lets
                    // the waiting Send finish.
                    send.Join();
                }
                finally
                {
                    manager.Kill();
                }
            }
            // FileMode.Create left the list empty, so a single line shows that Send wrote its
            // entry once, after the lock ended.
            Assert.Equal(new[] { "Download|" + file }, File.ReadAllLines(Sender.downloadListFilePath));
        }

        [Fact]
        public void UnknownOrWronglyCasedDestinationQueuesNothing()
        {
            File.Delete(Sender.downloadListFilePath);
            Sender.Send("Nowhere", Path.GetTempFileName());
            // The lowercase name is rejected too, so destinations match case-sensitively.
            Sender.Send("download", Path.GetTempFileName());
            Assert.False(File.Exists(Sender.downloadListFilePath));
        }
    }
}
