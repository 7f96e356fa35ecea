namespace eMonLib
{
	using System;
	using System.Windows.Forms;
	using System.IO;
	using System.Text;
	using System.Reflection;
	using System.Data;
	using System.Diagnostics;
	using Microsoft.Win32;

	/// <summary>
	/// It is a fancy LogFile write object.  This provides both file write and RichTextBox display output.  This uses a global
	/// registry entry for this appliction (Product) to define the output file.
	/// </summary>
	public class LogFile
	{
		/// <summary>
		/// Get name of output file.
		/// </summary>
		private string sFilename;

        /// <summary>
        /// Logging file writer object.
        /// </summary>
        private StreamWriter log;

        /// <summary>
        /// Logging file writer open object.
        /// </summary>
        private FileStream fsLog;

        /// <summary>
        /// RichTextBox Logging target object pointer.
        /// </summary>
        private RichTextBox rtb;

        /// <summary>
        /// Current logging level.
        /// </summary>
        private int iLogLevel;

        /// <summary>
        /// Number of log lines written to log file.
        /// </summary>
        private int logCount;

        /// <summary>
        /// Number of lines allowed in the log before log is truncated and old
        /// log file is saved.
        /// </summary>
        private int maxLogLines;

        /// <summary>
        /// Name of eventLog to send to (or "" if none).
        /// </summary>
        private string eventSrc = "";

        /// <summary>
        /// Enable or disable file logging.
        /// </summary>
        private bool bFileLogging = true;

        /// <summary>
        /// Initializes a new instance of the LogFile class.  
        /// </summary>
        public LogFile()
        {
			initialize();
        }

        /// <summary>
        /// Flushes and closes the log file.
        /// </summary>
        public void Dispose()
        {
			if (log != null)
			{
				log.Flush();
				log.Close();
				fsLog.Close();
				log = null;
			}
        }

        /// <summary>
        /// Initializes a new instance of the LogFile class that will take 
        /// takes the RichTextBox object pointer for log display.
        /// </summary>
        /// <param name="r">A RichTextBox object that we will use for operational logging.</param>
		public LogFile(RichTextBox r)
		{
			rtb = r;
			initialize();
		}

		/// <summary>
        /// Initializes a new instance of the LogFile class.  The settings are
        /// read from the registry.
        /// </summary>
		/// <param name="filename">Not used.</param>
		/// <param name="_eventSrc">Not used.</param>
		public LogFile(string filename, string _eventSrc)
        {
			initialize();
        }

		/// <summary>
		/// Initializes a new instance of the LogFile class.  
		/// </summary>
		/// <returns>'true' if log file opened sucessfully.</returns>
		private bool initialize()
		{
			// Sets the working directory to the executable's folder so a relative logFile path in
			// the registry resolves there and not where the process was launched.
			Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
			if (Environment.UserInteractive)
			{
				Console.Write("pwd=" + Environment.CurrentDirectory + "\r\n");
			}

			// Clean up (if needed)
			log = null;
			eventSrc = "";

			// Use the registry if available.
			RegistryKey envRoot = null;
			try 
			{
				// Opens with write access, which needs administrator rights on HKLM; any failure
				// leaves envRoot null and ends the process below.
				envRoot = Registry.LocalMachine.OpenSubKey("Software\\eMonitor\\Settings", true);
			}
			catch (Exception)
			{
				envRoot = null;
			}

			if (envRoot == null)
			{
				MessageBox.Show("Unable to open Registry, User Controls may be enabled.  Try right clicking on program and selecting \"Run as administrator\"");
				// Exits with code 1, so nothing after this runs when the settings key cannot be
				// opened.
				Environment.Exit(1);
			}
			if (envRoot != null)
			{
				sFilename = (string)envRoot.GetValue("logFile", "");
				// The cast assumes the registry value is a DWORD; a string value would throw here.
				maxLogLines = (int)envRoot.GetValue("logFileMaxLines", 5000);
				eventSrc = (string)envRoot.GetValue("logEventsName", "");
				envRoot.Close();
			}

			// If the filename is blank, disable file logging.
			if (string.IsNullOrEmpty(sFilename) == false)
			{
				// Count the number of lines in the file before we start.
				try {
					// Counts the existing lines so that truncation accounts for what earlier runs
					// already wrote; a missing or unreadable file leaves the count at zero.
					StreamReader finit = File.OpenText(sFilename);
					while (finit.ReadLine() != null)
						logCount++;
					finit.Close();
				}
				catch {
				}
				// Open the logfile again.
		        fsLog = new FileStream(sFilename, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
		        // The log file is opened with FileShare.ReadWrite so other processes can read or
		        // write it while it is open here.
		        log = new StreamWriter(fsLog, Encoding.UTF8);
				log.AutoFlush = true;
			}

			if (rtb != null)
	            rtb.Clear();
			// Every constructor resets the level to 1, the least verbose, so only level-1 messages
			// are written until logLevel is raised.
			iLogLevel = 1;

			if (Environment.UserInteractive == false)
			{
				Assembly thisExe = System.Reflection.Assembly.GetExecutingAssembly();
				FileVersionInfo file = thisExe != null ? FileVersionInfo.GetVersionInfo(thisExe.Location) : null;
				// Produces, for example, "Product Version (2.3)" when the file version is 2.3.
				string myString = thisExe != null ? string.Format("{0} Version ({1:0}.{2:0})", file.ProductName, file.FileMajorPart.ToString(), file.FileMinorPart.ToString()) : "Unknown";
	
				// Only a non-interactive process, such as a service, writes the start banner, and
				// it goes through the normal output paths.
				AppendText(1, "Log Started: " + myString);
			}

            return true;
		}

		/// <summary>
		/// operation LogLevel getter and setter.
		/// </summary>
        public int logLevel
        {
			get
			{
				return iLogLevel;
			}
            // Clamps to the range 1 to 9, so setting 0 stores 1 and setting 12 stores 9.
            set
            {
                iLogLevel = value;
                if (iLogLevel > 9)
                    iLogLevel = 9;
                if (iLogLevel < 1)
                    iLogLevel = 1;
            }
        }

		/// <summary>
		/// operation FileLogging getter and setter.
		/// </summary>
        public bool FileLogging
        {
			get
			{
				return bFileLogging;
			}
			set
			{
				bFileLogging = value;
			}
        }

        /// <summary>
        /// Appended logging line.  Add to both RichTextBox object pointer (if exists),
        /// add to logfile (if active), and add to EventLog (if supplied).
        /// </summary>
        /// <param name="i">Logging level.  Output if less than or equal to current level, don't display otherwise.  (1) Should be basic log status, (9) should be verbose logging.</param>
        /// <param name="s">String to output.</param>
		public void AppendText(int i, string s)
        {
            // The message level is clamped to the same 1 to 9 range as the logging level before it
            // is compared.
            if (i > 9)
                i = 9;
            if (i < 1)
                i = 1;

            if (bFileLogging && log != null && i <= iLogLevel)
            {
                // Moves to the end before every write because the stream is shared and others may
                // have appended to the file.
                fsLog.Seek(0, SeekOrigin.End);
                log.Write(System.DateTime.Now + ": " + s + "\r\n");
                logCount++;
                // With the default of 5000, the 5001st line triggers a rollover.
                if (logCount > maxLogLines)
                    truncateLog();
            }
            if (rtb != null && i <= iLogLevel)
                rtb.AppendText(System.DateTime.Now + ": " + s + "\r\n");

            // Event log output also depends on FileLogging, so turning off file logging silences
            // it too.
            if (bFileLogging && !string.IsNullOrEmpty(eventSrc) && i <= iLogLevel)
            {
                EventLogEntryType myEvent = EventLogEntryType.Information;
                // The entry type and event ID come from the message level: levels 1 to 3 give
                // Error, 4 to 6 Warning, and 7 to 9 Information.
                if (i <= 3) { myEvent = EventLogEntryType.Error; }
                else if (i <= 6) { myEvent = EventLogEntryType.Warning; }
                try
                {
                    EventLog.WriteEntry(eventSrc, s,
                        myEvent,
                        i);
                }
                catch { }
            }

			// Console output ignores both the level and FileLogging; every message is echoed when
			// the process is interactive.
			if (Environment.UserInteractive)
			{
				Console.Write(s + "\r\n");
			}
        }

        /// <summary>
        /// Trashed the old log file and start a new one when the old log file gets
        /// too large.
        /// </summary>
        private void truncateLog()
        {
            try
            {
                // Closes the writer so the file can be copied and deleted.
                log.Close();
                string filePath = Path.GetDirectoryName(sFilename);
                string fileName = Path.GetFileNameWithoutExtension(sFilename);
                string extension = Path.GetExtension(sFilename);
                string fileSave = filePath;
                if (string.IsNullOrEmpty(filePath) == false)
                    fileSave = fileSave + @"\";
                // For C:\logs\mon.txt this gives C:\logs\mon-1.txt, and only that single previous
                // file is kept.
                fileSave = fileSave + fileName + "-1" + extension;
                try { File.Delete(fileSave); }
                catch { }
                // If the copy fails, the old log is opened again below.
                File.Copy(sFilename, fileSave);
                try
                {
                    File.Delete(sFilename);

                    fsLog = new FileStream(sFilename, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                    log = new StreamWriter(fsLog, Encoding.UTF8);
                    log.AutoFlush = true;

                    // The count restarts only after the new file opens successfully.
                    logCount = 0;
                }
                catch { }
            }
            catch { }
            // A rollover that failed goes on writing to the old log.
            if (log.BaseStream == null)
            {
                fsLog = new FileStream(sFilename, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                log = new StreamWriter(fsLog, Encoding.UTF8);
                log.AutoFlush = true;
            }
        }
	}
}
