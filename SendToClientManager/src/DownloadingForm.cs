/*
 * Copies each entry of a per-session download list to a local destination while a progress bar is
 * shown, then deletes the list and closes. The constructor waits for the list to stop growing and
 * counts its lines. When the form is shown, CheckAndRefreshCustomPath asks for a folder on the UI
 * thread if any line targets Custom, and only then is the background worker started. DoWork reads
 * the list line by line and passes each line to ProcessDownloadListLine, which resolves the
 * destination, copies a file or folder and reports a fixed percentage. ProgressChanged adds that
 * percentage to the bar, capped at 100.
 */
using log4net;
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace SendToClientManager
{
    public partial class DownloadingForm : Form
    {
        static readonly ILog log = LogManager.GetLogger(typeof(DownloadingForm).Name);

        /// <summary>
        /// Path of the list being processed; each line has the form destination|remote path.
        /// </summary>
        internal string dlFilePath;
        internal string customPath;
        /// <summary>
        /// Base caption of the window; ProgressChanged appends the current percentage to it.
        /// </summary>
        internal static string title = "Download in progress";
        /// <summary>
        /// Line count taken in the constructor; it stays 0 if the list is missing, empty or
        /// unreadable, and DoWork then treats it as one line.
        /// </summary>
        internal int totalLine;
        /// <summary>
        /// Set together with customPath by CheckAndRefreshCustomPath before the worker starts; the
        /// worker only reads it afterwards.
        /// </summary>
        internal bool isCustom = false;
        internal readonly Object lockProgress = new Object();
        
        public DownloadingForm(string downloadListFilePath)
        {
            InitializeComponent();
            this.Text = title;
            this.dlFilePath = downloadListFilePath;
            // A missing or empty list skips the wait and leaves totalLine at 0.
            if (File.Exists(dlFilePath) && new FileInfo(dlFilePath).Length > 0)
            {
                //on ajoute une pause en attendnat que Autoit ait tout écrit dans downlaodlist.txt
                SendToClientManager.WaitForDownloadList();
                try
                {
                    totalLine = File.ReadAllLines(dlFilePath).Count();
                }
                catch (Exception ex)
                {
                    log.Error("An error occured while counting download list file line.");
                    log.Error(ex);
                }
            }
        }
        
        private void DownloadingForm_Shown(object sender, EventArgs e)
        {
            log.Debug("Showing form");
            CheckAndRefreshCustomPath();
            // The designer sets Marquee; Continuous is needed so the Value increments from
            // ProgressChanged are visible.
            progressBar.Style = ProgressBarStyle.Continuous;
            // Started only after the custom path is known, because the folder dialog runs on the
            // UI thread while DoWork reads isCustom and customPath.
            backgroundWorkerCopy.RunWorkerAsync();
        }

        private void backgroundWorkerCopy_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // A Custom line whose folder dialog was cancelled or failed drops the whole list. The
            // return comes before the try, so the form is closed by RunWorkerCompleted rather than
            // by the finally block.
            if(isCustom && string.IsNullOrEmpty(customPath))
            {
                log.Warn("customPath selected is null, closing window");
                log.Debug("Deleting downloadlist.txt");
                File.Delete(dlFilePath);
                return;
            }

            try
            {
                // FileShare.Delete keeps other processes from opening the list while its lines are
                // processed, until it is deleted, so no line can be added after the last one is read.
                using (FileStream fileStream = new FileStream(dlFilePath, FileMode.Open, FileAccess.Read, FileShare.Delete))
                {
                    StreamReader streamReader = new StreamReader(fileStream);
                    string line;
                    // Equal share of 100 per line, rounded: 3 lines give 33 each (99 in total),
                    // and 4 lines give 25. With totalLine 0, the Max makes the share 100.
                    int purcentProgressPerLine = (int)Math.Round((1.0 / Math.Max(totalLine, 1)) * 100);
                    while ((line = streamReader.ReadLine()) != null)
                    {
                        ProcessDownloadListLine(line, purcentProgressPerLine);
                    }

                    log.Debug("Deleting downloadlist.txt");
                    // The list is deleted while still open, which FileShare.Delete permits; a
                    // failure before this point leaves the list in place.
                    File.Delete(dlFilePath);
                    streamReader.Close();
                }
            }
            catch (Exception ex)
            {
                log.Error("An error occured while copying file.");
                log.Error(ex);
            } finally {
                // Close has to run on the UI thread, so it is marshalled with Invoke; it runs both
                // on success and after a logged failure.
                this.Invoke(new MethodInvoker(this.Close));
            }
        }
        
        private void ProcessDownloadListLine(string line, int purcentProgressPerLine)
        {
            string destinationOnLocal;
            string pathOnRemote;
            string defaultFileName;
            // Lines that cannot be parsed return without reporting progress, so the bar can finish
            // below 100.
            if (!SendToClientManager.TryParseDownloadListLine(line, out destinationOnLocal, out pathOnRemote))
            {
                log.Error("An error occured while parsing line: " + line);
                return;
            }

            string pathToDestinationOnLocal = "";
            switch (destinationOnLocal)
            {
                case "Desktop":
                    pathToDestinationOnLocal = SendToClientManager.GetLocalPath(Environment.SpecialFolder.DesktopDirectory);
                    break;
                case "MyDocuments":
                    pathToDestinationOnLocal = SendToClientManager.GetLocalPath(Environment.SpecialFolder.MyDocuments);
                    break;
                case "Download":
                    pathToDestinationOnLocal = SendToClientManager.clientWebFolderPath;
                    break;
                case "Custom":
                    pathToDestinationOnLocal = customPath;
                    break;
                default:
                    log.Debug("Unknown destination parameter: " + destinationOnLocal);
                    break;
            }

            // Also catches an empty path, which comes from an unknown destination, a cancelled
            // custom folder, or GetLocalPath finding no client user name.
            if (!Directory.Exists(pathToDestinationOnLocal))
            {
                log.Error("Error: destination path doesn't exist." + Environment.NewLine + pathToDestinationOnLocal);
                backgroundWorkerCopy.ReportProgress(purcentProgressPerLine);
                return;
            }

            try
            {
                // A folder is copied as a subfolder of the same name under the destination; a file
                // keeps its name and overwrites any existing copy.
                if (Directory.Exists(pathOnRemote))
                {
                    defaultFileName = new DirectoryInfo(pathOnRemote).Name;

                    Utils.CopyDir.Copy(pathOnRemote, Path.Combine(pathToDestinationOnLocal, defaultFileName));
                }
                else if (File.Exists(pathOnRemote))
                {
                    defaultFileName = new FileInfo(pathOnRemote).Name;

                    File.Copy(pathOnRemote, Path.Combine(pathToDestinationOnLocal, defaultFileName), true);
                }
                else
                {
                    log.Error("Invalid file path: " + pathOnRemote);
                }
            }
            catch (Exception ex)
            {
                log.Error("An error occured while copying file: ");
                log.Error(ex);
            }
            // Progress advances for every line that reaches this point, whether or not the copy
            // succeeded.
            backgroundWorkerCopy.ReportProgress(purcentProgressPerLine);
        }

        private void CheckAndRefreshCustomPath()
        {
            log.Debug("Asking for custom Path");
            try
            {
                // Reads the list once, separately from DoWork, only to learn whether any line
                // targets Custom.
                using (StreamReader streamReader = new StreamReader(dlFilePath))
                {
                    string line;
                    while ((line = streamReader.ReadLine()) != null)
                    {
                        //if line contains custom key
                        if (line.Contains("Custom|"))
                        {
                            // The dialog is shown once, at the first Custom line, and that folder
                            // serves every Custom line; a cancel yields an empty path.
                            customPath = SendToClientManager.GetCustomFolderPath();
                            isCustom = true;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("An error occured while asking for custom Path");
                log.Error(ex);
                customPath = "";
            }

            log.Debug("Custom Path selected: " + customPath);
        }

        private void backgroundWorkerCopy_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            lock (lockProgress)
            {
                // Clamps the running total at 100: at 99, adding 33 shows 100.
                progressBar.Value = progressBar.Value + e.ProgressPercentage > 100 ? 100 : progressBar.Value + e.ProgressPercentage;
                this.Text = title + " (" + progressBar.Value + "%)";
            }
        }

        private void backgroundWorkerCopy_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // Also closes the form after the early return in DoWork, which skips the Invoke in the
            // finally block.
            this.Close();
        }
    }
}
