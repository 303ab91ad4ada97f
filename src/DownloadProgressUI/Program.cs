/*
 * Downloads the file at the URL given as the first command-line argument into the folder that
 * SHGetKnownFolderPath resolves for KnownFolder.Downloads, and records progress in
 * downloadprogress.txt beside the executable. Main must set assemblyPath before Run, because every
 * progress write combines with it. Run blocks on an AutoResetEvent until the completion handler
 * fires. On a download with no error that was not cancelled, the handler calls RunInstaller, which
 * picks a branch from the saved file name, waits for the matching process to exit, asks for
 * confirmation through frmMessageBox and then launches the file.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace AutoUpdatePlugin
{
    internal class Program
    {
        public static class KnownFolder
        {
            /// <summary>
            /// GUID passed to SHGetKnownFolderPath to resolve the folder the download is saved in.
            /// </summary>
            public static readonly Guid Downloads = new Guid("374DE290-123F-4565-9164-39C4925E467B");
        }

        public enum PluginType
        {
            Revit = 0,
            Naviswork = 1,
            AutoCAD = 2
        }

        /// <summary>
        /// Directory of the running executable, set once in Main; the progress file lives here.
        /// </summary>
        private static string assemblyPath;

        /// <summary>
        /// Last percentage seen by the progress handler; the completion handler resets it to 0.
        /// </summary>
        private static int progressPercentage;

        /// <summary>
        /// Run passes flags 0 and a null token, so the folder is resolved for the current user.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern int SHGetKnownFolderPath([MarshalAs(UnmanagedType.LPStruct)] Guid rfid, uint dwFlags, IntPtr hToken, out string pszPath);

        private static void Main(string[] args)
        {
            // CodeBase is a file URI. Its Path is still escaped, so it is unescaped (for example,
            // %20 becomes a space) and then cut down to its directory.
            UriBuilder uriBuilder = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
            assemblyPath = Uri.UnescapeDataString(uriBuilder.Path);
            assemblyPath = Path.GetDirectoryName(assemblyPath);
            Program program = new Program();
            program.Run(args[0]);
        }

        public void Run(string downloadLink)
        {
            SHGetKnownFolderPath(KnownFolder.Downloads, 0u, IntPtr.Zero, out var downloadsPath);
            // The saved name is the last segment of the link, so ".../Setup_Revit.exe" becomes
            // Downloads\Setup_Revit.exe; RunInstaller later chooses its branch from this name.
            string filePath = Path.Combine(downloadsPath, Path.GetFileName(downloadLink));
            using (WebClient webClient = new WebClient())
            {
                using (AutoResetEvent completedSignal = new AutoResetEvent(initialState: false))
                {
                    // Fires whether the download succeeded, failed or was cancelled, and writes
                    // "100" in every case. Set comes last, so WaitOne in Run returns only after
                    // RunInstaller, with its waits and dialog, has finished.
                    webClient.DownloadFileCompleted += delegate (object s, AsyncCompletedEventArgs e)
                    {
                        try { File.WriteAllText(Path.Combine(assemblyPath, "downloadprogress.txt"), "100"); } catch { progressPercentage = 0; }
                        progressPercentage = 0;

                        // The target path reaches the handler through the QueryString entry added
                        // below, so that entry must exist before the download starts.
                        string path = ((WebClient)s).QueryString["filePath"];
                        if (e.Error == null && !e.Cancelled)
                        {
                            RunInstaller(path);
                        }
                        completedSignal.Set();
                    };

                    // Empties the progress file before the download. This write has no try block,
                    // so an I/O failure here ends Run before anything is downloaded.
                    File.WriteAllText(Path.Combine(assemblyPath, "downloadprogress.txt"), "");

                    webClient.QueryString.Add("filePath", filePath);
                    webClient.DownloadProgressChanged += Client_DownloadProgressChanged;
                    webClient.DownloadFileAsync(new Uri(downloadLink), filePath);
                    // Keeps the process alive until the completion handler signals.
                    completedSignal.WaitOne();
                }
            }
        }

        /// <summary>
        /// Writes to the file only when the percentage differs from the last one seen and is a
        /// multiple of 10. For example, 19→20 writes "20", a repeated 20 writes nothing, and 18→21
        /// skips 20 entirely. The assignment at the end records every value, so each comparison is
        /// against the latest report, whether or not it was written.
        /// </summary>
        private void Client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            if (progressPercentage != e.ProgressPercentage && e.ProgressPercentage % 10 == 0)
            {
                try
                {
                    progressPercentage = e.ProgressPercentage;
                    File.WriteAllText(Path.Combine(assemblyPath, "downloadprogress.txt"), e.ProgressPercentage.ToString());
                }
                catch
                {
                    progressPercentage = e.ProgressPercentage;
                }
            }
            progressPercentage = e.ProgressPercentage;
        }

        /// <summary>
        /// Returns true only when the dialog returns DialogResult.Yes, which btnYes carries.
        /// Clicking No or closing the window gives false. A value outside the three cases keeps the
        /// dialog's default "Setup" title and "label" text.
        /// </summary>
        public bool ConfirmPluginAutoUpdate(PluginType pluginType)
        {
            bool result = false;
            frmMessageBox messageBox = new frmMessageBox();

            switch (pluginType)
            {
                case PluginType.Naviswork:
                    messageBox.setHeaderText("Setup - Seldedex Navisworks Plugin");
                    messageBox.setLabelText("Are you sure you want to update Seldedex Navisworks Plugin and all of its components?");
                    break;
                case PluginType.Revit:
                    messageBox.setHeaderText("Setup - Seldedex Revit Plugin");
                    messageBox.setLabelText("Are you sure you want to update Seldedex Revit Plugin and all of its components?");
                    break;
                case PluginType.AutoCAD:
                    messageBox.setHeaderText("Setup - Seldedex AutoCAD Plugin");
                    messageBox.setLabelText("Are you sure you want to update Seldedex AutoCAD Plugin and all of its components?");
                    break;
            }
            messageBox.Activate();
            if (messageBox.ShowDialog() == DialogResult.Yes)
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Tests the substrings in order, "Revit" then "Navisworks" then "AutoCAD", so a path
        /// containing several takes the first match, and a path containing none returns without
        /// action. Each branch polls once a second while its process runs. If the process is still
        /// running after five minutes, nothing is launched. Otherwise the user is asked, and on Yes
        /// the file is started after a 4-second pause.
        /// </summary>
        public void RunInstaller(string pathName)
        {
            if (pathName.Contains("Revit"))
            {
                bool revitRunning = false;
                if (IsRevitRunning())
                {
                    revitRunning = true;
                    DateTime waitStart = DateTime.Now;
                    TimeSpan maxWait = TimeSpan.FromMinutes(5.0);
                    // Leaves revitRunning false only when the loop exits because the process
                    // ended; the timeout path sets it to true before breaking.
                    do
                    {
                        if (DateTime.Now - waitStart > maxWait)
                        {
                            revitRunning = true;
                            break;
                        }
                        revitRunning = false;
                        Task.Delay(1000).Wait();
                    }
                    while (IsRevitRunning());
                }
                if (!revitRunning && ConfirmPluginAutoUpdate(PluginType.Revit))
                {
                    Task.Delay(4000).Wait();
                    Process.Start(pathName);
                }
            }
            else if (pathName.Contains("Navisworks"))
            {
                bool navisworksRunning = false;
                if (IsNavisworksRunning())
                {
                    navisworksRunning = true;
                    DateTime waitStart = DateTime.Now;
                    TimeSpan maxWait = TimeSpan.FromMinutes(5.0);
                    do
                    {
                        if (DateTime.Now - waitStart > maxWait)
                        {
                            navisworksRunning = true;
                            break;
                        }
                        navisworksRunning = false;
                        Task.Delay(1000).Wait();
                    }
                    while (IsNavisworksRunning());
                }
                if (!navisworksRunning && ConfirmPluginAutoUpdate(PluginType.Naviswork))
                {
                    Task.Delay(4000).Wait();
                    Process.Start(pathName);
                }
            }
            else
            {
                if (!pathName.Contains("AutoCAD"))
                {
                    return;
                }
                bool autoCADRunning = IsAutoCADRunning();
                if (autoCADRunning)
                {
                    DateTime waitStart = DateTime.Now;
                    TimeSpan maxWait = TimeSpan.FromMinutes(5.0);
                    // Same wait as the other branches, but the flag is re-read at the top of each
                    // pass, so a timeout leaves it true and blocks the install.
                    do
                    {
                        autoCADRunning = IsAutoCADRunning();
                        if (autoCADRunning)
                        {
                            Task.Delay(1000).Wait();
                            if (DateTime.Now - waitStart > maxWait)
                            {
                                break;
                            }
                        }
                    }
                    while (autoCADRunning);
                }
                if (!autoCADRunning && ConfirmPluginAutoUpdate(PluginType.AutoCAD))
                {
                    Task.Delay(4000).Wait();
                    Process.Start(pathName);
                }
            }
        }

        public static bool IsAutoCADRunning()
        {
            string processName = "acad";
            bool result = false;
            if (IsProcessRunning(processName))
            {
                result = true;
            }
            else
            {
                result = false;
            }
            return result;
        }

        public static bool IsRevitRunning()
        {
            string processName = "Revit";
            bool result = false;
            if (IsProcessRunning(processName))
            {
                result = true;
            }
            else
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Requires both a running "Roamer" process and a main window title containing "Navisworks
        /// Manage". Only the first matching process's title is examined, and with no process the
        /// title is empty, so the result is false.
        /// </summary>
        public static bool IsNavisworksRunning()
        {
            string processName = "Roamer";
            bool result = false;
            Process[] processes = Process.GetProcessesByName(processName);
            string mainWindowTitle = processes.Length > 0 ? processes[0].MainWindowTitle : string.Empty;
            if (IsProcessRunning(processName) && mainWindowTitle.Contains("Navisworks Manage"))
            {
                result = true;
            }
            else
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Matches the process name without its extension against processes on the local machine.
        /// </summary>
        public static bool IsProcessRunning(string processName)
        {
            return Process.GetProcessesByName(processName).Length > 0;
        }
    }
}
