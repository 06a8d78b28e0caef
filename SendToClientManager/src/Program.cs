/*
 * Entry point. It exits at once if another SendToClientManager process runs in the same session.
 * If the uninstalled marker file exists, it tells the user and removes the context-menu registry
 * keys instead of downloading; otherwise it runs DownloadingForm on this session's download list.
 */
using log4net;
using System;
using System.IO;
using System.Windows.Forms;

[assembly: log4net.Config.XmlConfigurator]

namespace SendToClientManager
{
    static class Program
    {
        static readonly ILog log = LogManager.GetLogger("SendToClientManager");

        /// <summary>
        /// Point d'entrée principal de l'application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            log.Info("Starting SendToClientManager.exe");
            if (Utils.IsRunningInCurrentSession("SendToClientManager"))
            {
                log.Debug("SendToClientManager.exe already started - quitting...");
                return;
            }

            // Only the existence of the marker matters; its content is never read.
            if(File.Exists(SendToClientManager.uninstalledFilePath))
            {
                MessageBox.Show("The function isn't available anymore. This contextual menu will be removed.", "Error");
                SendToClientManager.RemoveHKCUKeys();
                return;
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new DownloadingForm(SendToClientManager.downloadListFilePath));
        }
    }
}
