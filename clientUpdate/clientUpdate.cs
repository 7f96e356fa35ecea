/*
 * Updates a Windows service's binaries in place. For each listed file that has a "new." copy
 * beside it, the current file is backed up under a "save." prefix and then replaced by the new
 * file. Main runs the steps in order: a pause, saveOldFile for each file (which records backups in
 * savedFiles), StopService, copyNewFiles, then StartService. restoreSavedFiles copies the backups
 * back when a move fails or the service will not start. A "/restart" first argument skips updating
 * and only stops and starts the service. All progress goes through one shared LogFile, and
 * relative paths resolve against the executable's folder, which LogFile makes the current
 * directory.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.ServiceProcess;
using Microsoft.Win32;

namespace clientUpdate
{
    /// <summary>
    /// Appends timestamped lines to a log file whose name comes from the settings registry key; the
    /// constructor opens the file and records the start.
    /// </summary>
    public class LogFile
    {
        private String sFilename;
        private StreamWriter log;
        /// <summary>
        /// Kept alongside the writer so AppendText can seek the underlying stream to the end before
        /// each write.
        /// </summary>
        private FileStream fsLog;

        public LogFile()
        {
            initialize();
        }

        private Boolean initialize()
        {
            // Because LogFile is built in a static field initializer of clientUpdate, this runs
            // before Main, so the relative log name and every relative file name used by the
            // updater resolve against the executable's folder.
            Environment.CurrentDirectory = Path.GetDirectoryName(Application.ExecutablePath);
            if (Environment.UserInteractive)
                Console.Write("pwd=" + Environment.CurrentDirectory + "\r\n");
            log = null;
            RegistryKey regKey = Registry.LocalMachine.OpenSubKey(@"Software\eMonitor\Settings", true);
            if (regKey != null)
            {
                sFilename = (String)regKey.GetValue("logFile", "");
                // The default name is used only when the registry key exists but its value is
                // empty.
                if (sFilename.Length == 0) sFilename = "clientupdate.log";
                regKey.Close();
            }
            try
            {
                // Append creates the file if it is missing, and ReadWrite sharing lets other
                // processes keep the same log open.
                fsLog = new FileStream(sFilename,
                    FileMode.Append,
                    FileAccess.Write,
                    FileShare.ReadWrite);
                log = new StreamWriter(fsLog, System.Text.Encoding.UTF8);
                // Each line reaches disk at once, so nothing buffered is lost when Main ends
                // through Environment.Exit.
                log.AutoFlush = true;

                // Level 1, so this is echoed to the console but not written to the file.
                AppendText(1, "Client Update Started");
                return true;
            }
            catch
            {
                if (Environment.UserInteractive)
                    Console.WriteLine("Error creating logfile " + sFilename);
                return false;
            }
        }

        /// <summary>
        /// The level is clamped to 1..2 (0 becomes 1, 5 becomes 2), and only level 2 goes to the
        /// file. Every message is echoed when running interactively.
        /// </summary>
        public void AppendText(int i, String s)
        {
            if (i > 2) i = 2;
            if (i < 1) i = 1;

            if (log != null && i > 1)
            {
                // Another writer sharing the file may have extended it, so the position is moved
                // to the current end first.
                fsLog.Seek(0, SeekOrigin.End);
                log.Write(DateTime.Now + " clientupdate: " + s + "\r\n");
            }
            if (Environment.UserInteractive)
                Console.Write(s + "\r\n");
        }
    }

    class clientUpdate
    {
        private static LogFile log = new LogFile(); 
        /// <summary>
        /// Both saveOldFile and copyNewFiles walk this list, looking for each name with a "new." or
        /// "save." prefix.
        /// </summary>
        private static string[] fileList = new String[] { "eMonLib.dll",
                                                          "eMonSvc.exe",
                                                          "eMonSvcConfig.exe"
                                                        };
        /// <summary>
        /// Names backed up during this run; restoreSavedFiles restores only these.
        /// </summary>
        private static List<string> savedFiles = new List<string>();

        static void Main(string[] args)
        {
            bool restartNeeded = false;
            int installed = 0;

            // Index 0 is the executable path, hence the length check and the join starting at 1.
            string[] arguments = Environment.GetCommandLineArgs();

            if (arguments.Length > 1)
            {
                log.AppendText(2, "Welcome to clientUpdate for eMonitor - Args=" + string.Join(", ", arguments, 1, arguments.Length - 1));
                if (arguments[1].Equals("/restart"))
                {
                    restartService();
                    return;
                }

            }
            else
            {
                log.AppendText(2, "Welcome to clientUpdate for eMonitor");
            }

            // Nine one-second sleeps, logged at level 1 so only the console shows them.
            log.AppendText(1, "Sleeping for 10 seconds");
            for (int i = 9; i > 0; --i)
            {
                log.AppendText(1, "sleeping " + i);
                System.Threading.Thread.Sleep(1000);
            }

            log.AppendText(2, "Checking for new updates:");
            foreach (string file in fileList)
            {
                // 0 means no "new." file, 1 means an update is pending (with a backup made if an
                // original existed), and 2 means the backup failed.
                switch (saveOldFile(file))
                {
                    case 0:
                        log.AppendText(2, file + " No updates");
                        break;

                    case 1:
                        log.AppendText(2, file + " New update to install");
                        // Only these two files force a stop and restart; a new config tool is
                        // installed with the service left running.
                        if (file.Equals("eMonLib.dll") || file.Equals("eMonSvc.exe"))
                            restartNeeded = true;
                        installed++;
                        break;

                    default:
                        log.AppendText(2, file + "Error saving file - aborting");
                        // No file has been moved yet, so only the service state needs settling
                        // before exiting with code 1.
                        StartService("eMonitor", 50000);
                        Environment.Exit(1);
                        break;
                }
            }

            if(restartNeeded) StopService("eMonitor", 50000);
            // If any move fails, every file this update saved is restored, including files
            // already replaced earlier in this loop.
            if (!copyNewFiles())
                restoreSavedFiles();

            if (restartNeeded)
            {
                // If the start fails, backups are restored and one more start is tried; a second
                // failure is only logged.
                if (StartService("eMonitor", 50000) != 0)
                {
                    restoreSavedFiles();
                    if (StartService("eMonitor", 50000) != 0)
                        log.AppendText(2, "Failed starting server after restoring saved files");
                }
            }

            // Waiting for a key only in an interactive session lets unattended runs finish on
            // their own.
            if (Environment.UserInteractive)
            {
                Console.Write("Press any key to exit"); 
                Console.ReadKey();
            }
        }

        /// <summary>
        /// Handles the "/restart" argument. It returns 0 whatever the stop and start calls report.
        /// </summary>
        public static int restartService()
        {
            log.AppendText(2, "Restarting eMonitor service - Sleeping for 10 seconds");
            for (int i = 9; i > 0; --i)
            {
                log.AppendText(1, "sleeping " + i);
                System.Threading.Thread.Sleep(1000);
            }
            StopService("eMonitor", 50000);
            StartService("eMonitor", 50000);
            return 0;
        }

        /// <summary>
        /// A pending update with no existing original returns 1 without entering savedFiles. For
        /// example, with "new.eMonSvc.exe" and "eMonSvc.exe" both present, the old file is copied
        /// over any earlier "save.eMonSvc.exe" and 1 is returned.
        /// </summary>
        public static int saveOldFile(string file)
        {
            if (!File.Exists("new." + file))
                return 0;

            try
            {
                if (File.Exists(file))
                {
                    File.Copy(file, "save." + file, true);
                    savedFiles.Add(file);
                }
                return 1;
            }
            catch (Exception e)
            {
                log.AppendText(2, "Failed saving file " + file + " - " + e.Message);
                return 2;
            }
        }

        public static bool copyNewFiles()
        {
            foreach (string file in fileList)
            {
                if (File.Exists("new." + file))
                {
                    try
                    {
                        // The old file is deleted first because File.Move fails when the
                        // destination exists. On the first failure the method returns false, and
                        // files earlier in the list are already replaced.
                        if (File.Exists(file))
                            File.Delete(file);
                        File.Move("new." + file, file);
                        log.AppendText(2, file + " new file copied over.");
                    }
                    catch (Exception e)
                    {
                        log.AppendText(2, file + "Failed copying new file - " + e.Message);
                        return false;
                    }
                }
            }
            return true;
        }

        public static void restoreSavedFiles()
        {
            log.AppendText(2, "Aborting Install, restoring saved files");
            foreach (string file in fileList)
            {
                // Only files saved by this update are restored; a file that was new in this
                // update, or that it did not touch, stays in place.
                if (savedFiles.Contains(file))
                {
                    try
                    {
                        // Copying rather than moving leaves the "save." backups in place after a
                        // restore.
                        File.Copy("save." + file, file, true);
                        log.AppendText(2, file + " Restored");
                    }
                    catch (Exception e)
                    {
                        log.AppendText(2, file + " Failed restoring file - " + e.Message);
                    }
                }
            }
        }
        /// <summary>
        /// Returns 0 when the service is stopped or already stopped, 1 on a timeout and 2 on any
        /// other error. A successful stop is followed by a nine-second pause.
        /// </summary>
        public static int StopService(string serviceName, int timeoutMilliseconds)
        {
            log.AppendText(2, "Stopping " + serviceName + " Service");

            ServiceController service = new ServiceController(serviceName);
            try
            {
                // Reading Status throws InvalidOperationException for a service that is not
                // installed, which the general catch turns into 2.
                if (service.Status == ServiceControllerStatus.Stopped)
                {
                    log.AppendText(2, "Service already stopped");
                    return 0;
                }

                TimeSpan timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);

                service.Stop();
                service.WaitForStatus(ServiceControllerStatus.Stopped, timeout);

                log.AppendText(2, "Service stopped, Sleeping for 10 seconds");
                for (int i = 9; i > 0; --i)
                {
                    log.AppendText(1, "sleeping " + i);
                    System.Threading.Thread.Sleep(1000);
                }
            }
            catch (System.ServiceProcess.TimeoutException te)
            {
                log.AppendText(2, "Error: Timeout waiting for service to stop" + te.Message);
                return 1;
            }
            catch (Exception e)
            {
                log.AppendText(2, "Error: " + e.Message);
                return 2;
            }
            return 0;
        }

        /// <summary>
        /// Returns the same codes as StopService, except that a service that is not installed
        /// counts as success.
        /// </summary>
        public static int StartService(string serviceName, int timeoutMilliseconds)
        {
            log.AppendText(2, "Starting " + serviceName + " Service");

            ServiceController service = new ServiceController(serviceName);
            try
            {
                if (service.Status == ServiceControllerStatus.Running)
                {
                    log.AppendText(2, "Service already running");
                    return 0;
                }

                TimeSpan timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);

                service.Start();
                service.WaitForStatus(ServiceControllerStatus.Running, timeout);
            }
            catch (System.ServiceProcess.TimeoutException te)
            {
                log.AppendText(2, "Error: Timeout waiting for service to start" + te.Message);
                return 1;
            }
            catch (Exception e)
            {
                // The inner exception's message is compared with a fixed English string. A match
                // returns 0, so Main does not restore files just because the service is missing.
                if (e.InnerException.Message.Equals("The specified service does not exist as an installed service"))
                {
                    log.AppendText(2, "Start Service: " + e.InnerException.Message);
                    return 0;
                }

                log.AppendText(2, "Error: " + e.Message);
                return 2;
            }
            return 0;
        }

    }
}
