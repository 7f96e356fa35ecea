/*
 * Runs a once-a-minute monitoring agent. It gathers machine, drive, SQL instance, database and
 * job, BUEX job, watched-file and event-log data and passes each as a packet to a call on ws.
 * Settings, per-item poll intervals, force flags, status lines, a persisted loop counter and a
 * ring of unsent notices all live under the Software\eMonitor registry tree, so this state
 * survives restarts. A minute timer runs getSettings and then doPoll, which checks for client
 * updates, refreshes the event-log watch list and calls every poller in turn. Each poller asks
 * doWePoll whether it is due, skips unchanged data on change polls, and on a reply writes the
 * returned intervals and status back to the registry. A thirty-minute watchdog relaunches the
 * process through clientUpdate.exe when no progress was counted.
 */
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using System.Threading;
using System.Diagnostics;
using System.ServiceProcess;
using System.Management;
using System.Data;
using System.Data.SqlClient;
using Microsoft.Win32;
using System.Security.Cryptography;
using System.Reflection;
using System.Net;
using eMonLib.eWebService;

namespace eMonLib
{
    /// <summary>
    /// One instance holds all polling state. The three constructors differ only in how the LogFile
    /// sink is built, and each then runs initialize. A host drives the instance through OnStart,
    /// OnStop, OnPause, OnContinue and OnShutdown, or calls doPoll and the individual poll methods
    /// directly.
    /// </summary>
    public class monitor
    {
        /// <summary>
        /// Prefix joined with item ids such as Ping, Drives\C or
        /// SQL\&lt;instance&gt;\DB\&lt;database&gt; to form the per-item keys under
        /// HKEY_LOCAL_MACHINE. doWePoll, setForcePoll, resetForcePoll, pollUpdateSettings and
        /// pollUpdateStatus all open their keys through it.
        /// </summary>
        private const String RegBase = "Software\\eMonitor\\";

        private LogFile log;
        /// <summary>
        /// Loop counter that doPoll reads from the registry value loop and writes back each pass,
        /// so it keeps counting across restarts. Every schedule in this class is a modulus of it: %
        /// 5 drains the message queue, % 15 gates the missing-setting errors, % 1400 runs the
        /// client-update and event-list checks, and item intervals are tested as iLoop % poll.
        /// </summary>
        private int iLoop;
        /// <summary>
        /// Progress counter for the watchdog. doPoll increments it on every pass, and EventLogPoll
        /// increments it after every 100 event ids. OnTimedEventWatchdog zeroes it, so finding it
        /// already zero means no progress was counted during the last thirty minutes.
        /// </summary>
        private int iWatchdogLoop;
        /// <summary>
        /// Recursion depth of doPoll: 1 in the outer pass and 2 in the single nested pass. It is
        /// reset to 0 when doPoll leaves.
        /// </summary>
        private int idoPollLoopCount;
        /// <summary>
        /// Consecutive send failures. Every poller increments it when its web call throws and
        /// resets it to 0 when a call returns. Above 5, doPoll treats the link as down and forces a
        /// full poll. OnStart seeds it with 999 so the first pass after a start is a full poll.
        /// </summary>
        private int iSendErrorCount;

        /// <summary>
        /// Per-item settings loaded by the latest doWePoll call. Each caller copies them into its
        /// packet, and pollUpdateSettings compares the server reply against them. They must
        /// therefore be used right after doWePoll for the same id, before the next id is queried.
        /// </summary>
        private short      iPoll;
        private short      iChangePoll;
        private short      iChangePercent;
        private Boolean    bNewValues;


        private Boolean bCheckClientUpdates;
        private Boolean bForceClientUpdates;

        /// <summary>
        /// Last packets the server accepted with status OK, one per item. Change polls (doWePoll
        /// result 2) compare against them to skip sending unchanged data. The lists are indexed by
        /// the position at which registry subkeys are enumerated, and they only grow. A new slot
        /// starts as an empty packet, so the first change poll for an item compares against blank
        /// values and sends.
        /// </summary>
        private SystemPacket packetSystemSave = new SystemPacket();
        private ArrayList packetDriveSaveList = new ArrayList();
        /// <summary>
        /// Percent-full history of the last five readings per drive, kept parallel to
        /// packetDriveSaveList. DrivePoll compares the oldest of the five against the current
        /// reading to notice gradual growth.
        /// </summary>
        private ArrayList drivePercentFullSaveList = new ArrayList();
        private ArrayList packetSqlInfoSaveList = new ArrayList();
        private ArrayList packetSqlDBSaveList = new ArrayList();
        private ArrayList packetSqlJobSaveList = new ArrayList();
        private ArrayList packetBuexJobSaveList = new ArrayList();
        private ArrayList packetFilesSaveList = new ArrayList();


        /// <summary>
        /// timer1min fires OnTimedEvent5 every minute and timerwatchdog fires OnTimedEventWatchdog
        /// every thirty minutes. Neither timer runs until OnStart or OnContinue enables it.
        /// </summary>
        private System.Timers.Timer timer1min;
        private System.Timers.Timer timerwatchdog;

        /// <summary>
        /// Identity values and endpoint that getSettings reloads on every tick and that every
        /// outgoing packet carries. All four must be non-empty for doPoll to run.
        /// </summary>
        private String accountId;
        private String customerId;
        private String locationId;
        private String webUrl;

        /// <summary>
        /// When true, every poller treats any item that is not disabled as due (result 1), and
        /// PingPoll runs even if other data went out. doPoll sets it when the link was down and
        /// clears it at the end of a pass that did not throw.
        /// </summary>
        private Boolean _pollAll;

        /// <summary>
        /// Created in initialize. getSettings assigns its Url from the registry webUrl before each
        /// doPoll, and each poller counts an exception from its call as a send failure.
        /// </summary>
        private eMonLib.eWebService.eWebService ws;
        /// <summary>
        /// Lock flags that pollUpdateStatus raises from the server's status text: Access Denied or
        /// Account Locked, Customer Disabled, Location Disabled and Device Disabled. While a flag
        /// is set, getSettings returns false, except on a call where iLoop is a multiple of 480,
        /// 240, 240 or 120 respectively; that call clears the flag.
        /// </summary>
        private Boolean bAcctLocked;
        private Boolean bCustDisabled;
        private Boolean bLocDisabled;
        private Boolean bDeviceDisabled;

        public monitor()
        {
            // Uses the default LogFile target. initialize runs next so the timers, the settings
            // check and ws exist before OnStart.
            log = new LogFile();
            initialize();
        }
        public monitor(RichTextBox rtb)
        {
            // Sends log output to the given RichTextBox, for use from an interactive window.
            log = new LogFile(rtb);
            initialize();
        }
        public monitor(String logfile, String eventSrc)
        {
            // The log file path and the event source name are handed to LogFile unchanged.
            log = new LogFile(logfile , eventSrc);
            initialize();
        }

        /// <summary>
        /// Releases only the log and leaves both timers alone. Call OnPause first if no more timer
        /// callbacks may arrive, since OnPause stops both timers.
        /// </summary>
        public void Dispose()
        {
            if (log != null)
            {
                log.Dispose();
            }
        }
        public Boolean pollAll
        {
            get { return _pollAll; }
            set { _pollAll = value; }
        }

        /// <summary>
        /// Wires both timers to their handlers and sets their intervals without starting them. The
        /// Settings key is opened for writing and created if absent, so the registry reads in
        /// getSettings find it. Each missing accountId, customerId, locationId or webUrl is logged
        /// here once; getSettings repeats the same checks on every tick.
        /// </summary>
        private void initialize()
        {
            timer1min = new System.Timers.Timer();
            timerwatchdog = new System.Timers.Timer();
            iWatchdogLoop = 0;
            timer1min.Elapsed += new System.Timers.ElapsedEventHandler(OnTimedEvent5);
            timerwatchdog.Elapsed += new System.Timers.ElapsedEventHandler(OnTimedEventWatchdog);

            timer1min.Interval = 1 * 60000;           // this is a minute
            timerwatchdog.Interval = 30 * 60000;      // this is 30 minutes

            String regKeyName = @"Software\eMonitor\Settings";
            RegistryKey rk = Registry.LocalMachine.OpenSubKey(regKeyName, true);
            if (rk == null) //Registry key not found, create one
            {
                rk = Registry.LocalMachine.CreateSubKey(regKeyName);
            }

            if (rk.GetValue("accountId", "").ToString().Length == 0)
            {
                log.AppendText(1, "ERROR: Missing accountId in registry - " + regKeyName);
            }
            if (rk.GetValue("customerId", "").ToString().Length==0)
            {
                log.AppendText(1, "ERROR: Missing customerId in registry - " + regKeyName);
            }
            if (rk.GetValue("locationId", "").ToString().Length==0)
            {
                log.AppendText(1, "ERROR: Missing locationId in registry - " + regKeyName);
            }
            if (rk.GetValue("webUrl", "").ToString().Length==0)
            {
                log.AppendText(1, "ERROR: Missing webUrl in registry - " + regKeyName);
            }
            rk.Close();

            ws = new eMonLib.eWebService.eWebService();
        }
        /// <summary>
        /// The start notice goes into the registry queue instead of being sent at once.
        /// checkMessageQueue, or a later successful notifyMessage, delivers it.
        /// </summary>
        public void OnStart()
        {
            // 999 is above the limit of 5 that doPoll tests, so the first pass sets _pollAll and
            // sends a full snapshot of every item.
            iSendErrorCount = 999;

            queueMessage("eMonitor Service Started - " + DateTime.Now, "S100", 0);

            // The timers start only when the process is not running interactively. An interactive
            // host has to call doPoll itself.
            if (Environment.UserInteractive == false)
            {
                timer1min.Enabled = true;
                timerwatchdog.Enabled = true;
            }
        }

        /// <summary>
        /// Stops only the minute timer. timerwatchdog stays enabled.
        /// </summary>
        public void OnStop()
        {
            timer1min.Enabled = false;
        }
        /// <summary>
        /// Stops the minute timer, then sends the shutdown notice at once with count 1 and alert
        /// level 0. If that send fails, notifyMessage puts the notice in the registry queue.
        /// </summary>
        public void OnShutdown()
        {
            timer1min.Enabled = false;
            notifyMessage("System Shutdown initiated - " + DateTime.Now, "S102", 1,0);
        }
        /// <summary>
        /// Both timers stop, so the watchdog cannot relaunch a paused process.
        /// </summary>
        public void OnPause()
        {
            timer1min.Enabled = false;
            timerwatchdog.Enabled = false;
        }

        /// <summary>
        /// Restarts both timers. Unlike OnStart, it does not reset iSendErrorCount and does not
        /// queue a start notice.
        /// </summary>
        public void OnContinue()
        {
            timer1min.Enabled = true;
            timerwatchdog.Enabled = true;
        }
        public void OnPowerEvent(PowerBroadcastStatus powerStatus)
        {
        }

        /// <summary>
        /// Turns its own timer off for the duration of a pass, so a slow pass (SQL connect
        /// timeouts, large event logs) cannot overlap the next Elapsed event. doPoll runs only when
        /// getSettings finds every identity value present and no lock flag blocks the tick.
        /// </summary>
        private void OnTimedEvent5(object source, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                timer1min.Enabled = false;
                if (Environment.UserInteractive == true)
                {
                    Console.WriteLine("The Elapsed event was raised at {0}", e.SignalTime);
                }

                if (getSettings())
                {
                    doPoll();
                }
                // Re-enabling restarts the one-minute countdown. The next tick therefore comes a
                // minute after this pass ends, not on a fixed beat.
                timer1min.Enabled = true;
            }
            catch (Exception ex)
            {
                // Fallback chain for errors: first the normal log (which also re-enables the
                // timer), then the Windows event log under source eMonitor with event id 9. Any
                // failure in that last step is swallowed, so no exception leaves the timer
                // callback.
                try
                {
                    log.AppendText(1, "Exception caught in OnTimedEvent5: " + ex.Message);
                    timer1min.Enabled = true;
                }
                catch (Exception ex1)
                {
                    try
                    {
                        EventLog.WriteEntry("eMonitor", "Severe Error caught in OnTimedEvent5 " + ex1.Message, EventLogEntryType.Error, 9);
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// A non-zero iWatchdogLoop means progress was counted since the last check, so the counter
        /// is zeroed and nothing else happens. Zero means thirty minutes passed without a doPoll
        /// pass. That also happens while getSettings keeps returning false, since doPoll is not
        /// called then. In that case clientUpdate.exe /restart is launched.
        /// </summary>
        private void OnTimedEventWatchdog(object source, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                if (iWatchdogLoop > 0)
                {
                    iWatchdogLoop = 0;
                    return;
                }
                //  it seems that we are hung - call clientUpdate /restart

                Process p;

                // If the helper cannot be started, the watchdog logs the error and returns,
                // leaving this process running. The check thirty minutes later tries again if no
                // progress was counted in between.
                try
                {
                    p = Process.GetCurrentProcess();
                    try
                    {
                        log.AppendText(9, "watchdog: Restart initiated. pid=" + p.Id + " started at " + p.StartTime);
                    }
                    catch
                    {
                    }

                    // Started by relative name with /restart as its only argument. This process
                    // does not wait for the helper to finish.
                    Process.Start("clientUpdate.exe", "/restart");
                }
                catch (Exception ex)
                {
                    log.AppendText(9, "watchdog: Failed running clientUpdate /restart " + ex.Message);
                    return;
                }

                // The process name decides what happens after the launch. Under eMonSvc,
                // eMonSvc.vshost or mono-service, a Watchdog Restart notice with count 1 and alert
                // level 2 is sent. Any other host exits with code 0.
                p = Process.GetCurrentProcess();

                // if the caller is the service, then only notify
                if (    p.ProcessName.Equals("eMonSvc")
                    ||  p.ProcessName.Equals("eMonSvc.vshost") || p.ProcessName.Equals("mono-service"))
                {
                    notifyMessage("eMonitor Watchdog Restart - " + DateTime.Now, "S040", 1, 2);
                }
                else
                {
                    Application.Exit();
                    Environment.Exit(0);    // Exit with a 0 return code.
                    log.AppendText(3, "watchdog: This is the end of the application/routine and we should never be here");
                }


            }
            catch (Exception ex)
            {

                try
                {
                    log.AppendText(1, "Exception caught in OnTimedEventWatchdog: " + ex.Message);
                }
                catch (Exception ex1)
                {
                    try
                    {
                        EventLog.WriteEntry("eMonitor", "Severe Error caught in OnTimedEventWatchdog " + ex1.Message, EventLogEntryType.Error, 9);
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// getSettings reloads logLevel from the registry on every tick, so a value set here lasts
        /// only until the next getSettings call.
        /// </summary>
        public void setLogLevel(int loglevel)
        {
            log.logLevel = loglevel;
        }
        public void setFileLogging(Boolean value)
        {
            log.FileLogging = value;
        }
        /// <summary>
        /// Reloads the log level, the three ids and webUrl from Software\eMonitor\Settings. It
        /// returns false, and the tick skips doPoll, when the key or any value is missing, when a
        /// lock flag is still waiting, or when assigning ws.Url throws WebException. Errors about
        /// missing values are logged only on calls where iLoop % 15 == 0.
        /// </summary>
        public Boolean getSettings()
        {
            String regKeyName = @"Software\eMonitor\Settings";

            RegistryKey rk = Registry.LocalMachine.OpenSubKey(regKeyName, true);
            if (rk == null)
            {
                log.AppendText(1, "ERROR: registry key is missing - " + regKeyName);
                return false;
            }

            // The (int) cast requires logLevel to be stored as a DWORD, and a missing value gives
            // 1. A string value throws InvalidCastException, which OnTimedEvent5 catches and logs.
            log.logLevel = (int)rk.GetValue("logLevel", 1);

            // The (String) casts require string-kind registry values. Each failing check closes
            // the key before it returns.
            accountId = (String)rk.GetValue("accountId", "");
            if (accountId.Length == 0)
            {
                if (iLoop % 15 == 0)
                {
                    log.AppendText(1, "ERROR: Missing accountId in registry - " + regKeyName);
                }
                rk.Close();
                return false;
            }

            customerId = (String)rk.GetValue("customerId", "");
            if (customerId.Length == 0)
            {
                if (iLoop % 15 == 0)
                {
                    log.AppendText(1, "ERROR: Missing customerId in registry - " + regKeyName);
                }
                rk.Close();
                return false;
            }

            locationId = (String)rk.GetValue("locationId", "");
            if (locationId.Length == 0)
            {
                if (iLoop % 15 == 0)
                {
                    log.AppendText(1, "ERROR: Missing locationId in registry - " + regKeyName);
                }
                rk.Close();
                return false;
            }

            webUrl = (String)rk.GetValue("webUrl", "");
            if (webUrl.Length == 0)
            {
                if (iLoop % 15 == 0)
                {
                    log.AppendText(1, "ERROR: Missing webUrl in registry - " + regKeyName);
                }
                rk.Close();
                return false;
            }

            rk.Close();

            //
            // if account Locked, then reset every 8 hours and restart checking
            //
            if (bAcctLocked)
            {
                // 60 * 8 = 480. Only a call where iLoop is an exact multiple of 480 clears the
                // flag. That call then goes on to the next checks and may poll.
                if (iLoop % (60 * 8) == 0)
                {
                    bAcctLocked = false;
                }
                else
                {
                    return false;
                }
            }
            //
            // if customer Disabled, then reset every 4 hours and restart checking
            //
            if (bCustDisabled)
            {
                if (iLoop % (60 * 4) == 0)
                {
                    bCustDisabled = false;
                }
                else
                {
                    return false;
                }
            }
            //
            // if location Disabled, then reset every 4 hours and restart checking
            //
            if (bLocDisabled)
            {
                if (iLoop % (60 * 4) == 0)
                {
                    bLocDisabled = false;
                }
                else
                {
                    return false;
                }
            }
            //
            // if customer unit disabled, then reset every 2 hours and restart checking
            //
            if (bDeviceDisabled)
            {
                // The flags are tested in the order account, customer, location, device. A call
                // that clears one flag still returns false if a later flag is set and iLoop is not
                // at that flag's multiple.
                if (iLoop % (60 * 2) == 0)
                {
                    bDeviceDisabled = false;
                }
                else
                {
                    return false;
                }
            }

            try
            {
                // Assigned on every successful read. A new webUrl written by pollUpdateSettings
                // therefore takes effect on the next tick.
                ws.Url = webUrl;
            }
            catch (WebException ex)
            {
                log.AppendText(1, "ERROR: Unable to set webUrl >>" + webUrl + " - " + ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Runs one pass. It bumps the persisted loop counter, checks for client updates and
        /// refreshes the event-log watch list. It then runs SystemPoll, DrivePoll, SqlInfoPoll,
        /// SqlDbPoll, SqlJobPoll, BuexPoll, EventLogPoll and FilesPoll in that order, and each
        /// decides for itself whether it is due. PingPoll runs only when none of them returned 0,
        /// or on a full poll. Any exception is logged and ends the pass.
        /// </summary>
        public void doPoll()
        {
            try
            {
                iWatchdogLoop++;
                idoPollLoopCount++;
                Boolean bLinkDown = false;
                // More than five consecutive send failures mark the link as down and force every
                // poller to run, so the server gets a full snapshot once a send works again.
                if (iSendErrorCount > 5)
                {
                    _pollAll = true;
                    bLinkDown = true;
                }

                String regKeyName = @"Software\eMonitor\Settings";

                RegistryKey rk = Registry.LocalMachine.OpenSubKey(regKeyName, true);

                // getSettings has just confirmed that the Settings key exists. A missing loop
                // value starts the count at 1, and the value is written back as a DWORD so the
                // (int) cast works on the next pass.
                iLoop = (int)(rk.GetValue("loop", 0)) + 1;
                rk.SetValue("loop", iLoop, RegistryValueKind.DWord);

                rk.Close();
                log.AppendText(9, "doPoll called, loop=" + iLoop +" iSendErroCount="+iSendErrorCount+ " bLinkDown=" + bLinkDown);

                bCheckClientUpdates = false;
                bForceClientUpdates = false;

                Boolean bOkToPing = false;

                // Runs only every 1400 loops unless _pollAll is set. If it installs an update it
                // can end the process before anything below runs.
                ClientUpdate(_pollAll, false);

                // Runs before EventLogPoll in the same pass, because it rebuilds the registry list
                // of event ids that EventLogPoll reads.
                getEventLogsToMonitor(_pollAll);

                // bOkToPing records whether any poller returned 0, which each returns only when
                // the server accepted data.
                if (SystemPoll(_pollAll) == 0)
                {
                    bOkToPing = true;
                }
                // A SystemPoll call that reached the server resets iSendErrorCount to 0. That
                // clears bLinkDown, so the nested repeat below is not needed.
                if (iSendErrorCount == 0)
                {
                    bLinkDown = false;
                }



                if (DrivePoll(_pollAll)==0)
                {
                    bOkToPing = true;
                }

                if (SqlInfoPoll(_pollAll) ==0)
                {
                    bOkToPing = true;
                }

                if (SqlDbPoll(_pollAll)==0)
                {
                    bOkToPing = true;
                }

                if (SqlJobPoll(_pollAll)==0)
                {
                    bOkToPing = true;
                }

                if (BuexPoll(_pollAll)==0)
                {
                    bOkToPing = true;
                }

                if (EventLogPoll(_pollAll) == 0)
                {
                    bOkToPing = true;
                }

                if (FilesPoll(_pollAll) == 0)
                {
                    bOkToPing = true;
                }

                // With _pollAll set, PingPoll runs even when other data went out, and it then
                // treats Ping as due.
                if (bOkToPing == false || _pollAll == true)
                {
                    PingPoll(_pollAll);
                }

                // The whole pass repeats once when all of these hold: the pass started with the
                // link down, SystemPoll did not clear bLinkDown, and a later poller did reach the
                // server. idoPollLoopCount is 1 only in the outer call, because the nested call
                // raises it to 2, so the recursion goes at most one level deep. _pollAll is still
                // set during the nested call.
                if (iSendErrorCount == 0)
                {
                    if (bLinkDown && idoPollLoopCount == 1)
                    {
                        doPoll();
                    }
                }


                // Every fifth loop the registry queue is drained, so queued notices go out even
                // when nothing new is reported.
                if (iLoop % 5 == 0)
                {
                    checkMessageQueue();
                }
                // Skipped when the pass throws. _pollAll then stays set, and the next pass is a
                // full poll again.
                _pollAll = false;
            }
            catch (Exception ex)
            {
                log.AppendText(1, "Exception caught in doPoll: " + ex.Message);
            }
            // Reset on both the normal and the exception path, so the next timer tick starts at
            // depth 1.
            idoPollLoopCount = 0;
            return;
        }

        /// <summary>
        /// Decides whether the item under RegBase + id is due and loads iPoll, iChangePoll,
        /// iChangePercent and bNewValues. The results, checked in this order, are: -1 disabled; 3
        /// forcePoll set after a failed send; 1 full poll (_pollAll, iLoop % poll == 0, or poll 0
        /// and iLoop % 1400 == 0); 2 change poll (iLoop % changePoll == 0); 0 not due. Example with
        /// poll 60 and changePoll 5: iLoop 120 gives 1, 125 gives 2, 126 gives 0. Callers skip the
        /// item for any value &lt;= 0.
        /// </summary>
        private int doWePoll(String id)
        {
            RegistryKey key = null;
            key = Registry.LocalMachine.OpenSubKey(RegBase + id);

            if (key == null)
            {
                /* Key is not found in registry, so create */
                if (id.Equals("EventLog"))
                {
                    try
                    {
                        key = Registry.LocalMachine.CreateSubKey(RegBase + id);
                        key.SetValue("poll", 60, Microsoft.Win32.RegistryValueKind.DWord);
                        key.SetValue("changePoll", 5, Microsoft.Win32.RegistryValueKind.DWord);
                    }
                    catch (Exception e)
                    {
                        log.AppendText(1, "Exception caught in doWePoll adding key: " + id + " >>" + e.Message);
                        return 0;
                    }
                }
                else
                {
                    return 0;
                }
            }

            // Values are read through Convert, so both DWORD and string registry values work.
            // changePercent defaults to 1, and only DrivePoll sends it.
            Boolean disabled = Convert.ToBoolean(key.GetValue("disabled", 0));
            Boolean forcePoll = Convert.ToBoolean(key.GetValue("forcePoll", 0));
            iPoll = Convert.ToInt16(key.GetValue("poll", 0));
            iChangePoll = Convert.ToInt16(key.GetValue("changePoll", 0));
            iChangePercent = Convert.ToInt16(key.GetValue("changePercent", 1));       // drives only
            bNewValues = Convert.ToBoolean(key.GetValue("newValues", 0));

            key.Close();

            if (disabled)
            {
                return -1;
            }
            if (forcePoll)
            {
                return 3;
            }
            if (_pollAll)
            {
                return 1;
            }
            if (iPoll > 0 && (iLoop % iPoll) == 0)
            {
                return 1;
            }
            if (iChangePoll > 0 && (iLoop % iChangePoll) == 0)
            {
                return 2;
            }
            // make certain we poll about once a day
            if (iPoll == 0 && (iLoop % 1400) == 0)
            {
                return 1;
            }

            return 0;
        }

        /// <summary>
        /// Marks an item for a re-send. doWePoll then returns 3 for it on every tick until a poller
        /// reaches the server for it and calls resetForcePoll. Nothing happens if the item key does
        /// not exist.
        /// </summary>
        private void setForcePoll(String id)
        {
            RegistryKey key = null;

            key = Registry.LocalMachine.OpenSubKey(RegBase + id, true);

            if (key == null)
            {
                return;
            }
            log.AppendText(8, id + "Poll: Setting forced poll");
            key.SetValue("forcePoll", 1, Microsoft.Win32.RegistryValueKind.DWord);

            key.Close();
            return;
        }
        /// <summary>
        /// Pollers call this after reaching the server for an item whose doWePoll result was 3,
        /// whatever the reply status. notifyMessage calls it after every successful send. Normal
        /// scheduling then resumes.
        /// </summary>
        private void resetForcePoll(String id)
        {
            RegistryKey key = null;
            key = Registry.LocalMachine.OpenSubKey(RegBase + id, true);

            if (key == null)
            {
                return;
            }
            log.AppendText(8, id + "Poll: Resetting forced poll");
            key.SetValue("forcePoll", 0, Microsoft.Win32.RegistryValueKind.DWord);

            key.Close();
            return;
        }
        /// <summary>
        /// Applies the intervals the server returned. poll is rewritten when it differs from the
        /// iPoll loaded by the last doWePoll. changePoll is rewritten when the loaded iChangePoll
        /// is not -1 and differs. A non-empty URL that differs from webUrl replaces webUrl in the
        /// Settings key, and getSettings picks it up on the next tick. newValues is cleared, so
        /// later packets carry bNewValues false. This relies on doWePoll having just run for the
        /// same id.
        /// </summary>
        private void pollUpdateSettings(String id, int poll, int changePoll, String Url)
        {
            RegistryKey key = null;

            key = Registry.LocalMachine.OpenSubKey(RegBase + id, true);

            if (key == null)
            {
                return;
            }
            if (iPoll != poll)
            {
                log.AppendText(8, id + "Poll: New poll value, old=" + iPoll + " new=" + poll);
                key.SetValue("poll", poll, Microsoft.Win32.RegistryValueKind.DWord);
            }

            if (iChangePoll != -1 && iChangePoll != changePoll)
            {
                log.AppendText(8, id + "Poll: New changePoll value, old=" + iChangePoll + " new=" + changePoll);
                key.SetValue("changePoll", changePoll, Microsoft.Win32.RegistryValueKind.DWord);
            }
            if (Url != null && Url.Length > 0 && webUrl.Equals(Url) == false)
            {
                log.AppendText(8, id + "Poll: New webUrl value, old=" + webUrl + " new=" + Url);
                RegistryKey settings = Registry.LocalMachine.OpenSubKey(RegBase + "Settings", true);
                settings.SetValue("webUrl", Url, Microsoft.Win32.RegistryValueKind.ExpandString);
                settings.Close();
            }

            key.SetValue("newValues", 0, Microsoft.Win32.RegistryValueKind.DWord);
            key.Close();
            return;
        }

        /// <summary>
        /// Records the outcome of the last exchange for an item as a status value (local time, then
        /// the text) and logs it. OK is logged at level 8 and anything else at level 1. A null
        /// status is recorded as ERROR no status returned. The four prefixes listed below also
        /// raise the lock flags that make getSettings hold off polling. If the item key is missing,
        /// the method returns before any flag is set or anything is logged.
        /// </summary>
        private void pollUpdateStatus(String id, String status)
        {
            RegistryKey key = null;

            key = Registry.LocalMachine.OpenSubKey(RegBase + id, true);
            if (key == null)
            {
                return;
            }
            String statusOut = status;
            int level;

            if (status == null)
            {
                level = 1;
                statusOut = "ERROR no status returned";
            }
            else if (status.Equals("OK"))
            {
                level = 8;
            }
            else if (status.StartsWith("Access Denied") || status.StartsWith("Account Locked"))
            {
                bAcctLocked = true;
                level = 1;
            }
            else if (status.StartsWith("Customer Disabled"))
            {
                bCustDisabled = true;
                level = 1;
            }
            else if (status.StartsWith("Location Disabled"))
            {
                bLocDisabled = true;
                level = 1;
            }
            else if (status.StartsWith("Device Disabled"))
            {
                bDeviceDisabled = true;
                level = 1;
            }
            else
            {
                level = 1;
            }

            log.AppendText(level, id + " pollUpdateStatus: " + id + "=" + statusOut);

            // DateTime.Now is formatted with the current culture and placed in front of the status
            // text.
            key.SetValue("status", DateTime.Now + " " + statusOut, Microsoft.Win32.RegistryValueKind.ExpandString);

            key.Close();
            return;
        }

        /// <summary>
        /// Acts on the update flags in a server reply. A force request fetches every file whatever
        /// its local version; a plain check compares versions. Both go through ClientUpdate with
        /// forcePoll true, which bypasses its 1400-loop schedule, and both can exit the process.
        /// </summary>
        private void checkUpdates(Boolean bCheckClientUpdates, Boolean bForceClientUpdates)
        {
            if (bForceClientUpdates)
            {
                ClientUpdate(true, true);
            }
            else if (bCheckClientUpdates)
            {
                ClientUpdate(true, false);
            }
        }

        /// <summary>
        /// Dumps every public property through reflection, one line each: the property's type and
        /// name, its value, then a closing &lt; so trailing blanks are visible. Callers run it only
        /// when logLevel is above 8.
        /// </summary>
        private void logPacket(object o, int iLevel, String prefix)
        {
            Type t = o.GetType();
            PropertyInfo[] p = t.GetProperties();
            if (p.Length > 0)
            {
                foreach (PropertyInfo x in p)
                {
                    log.AppendText(
                        iLevel,
                        prefix + x.ToString() + " = " + x.GetValue(o, null) + "<");

                }
            }
        }
        /// <summary>
        /// Builds "&lt;ProductName&gt; Version (&lt;major&gt;.&lt;minor&gt;)" from the file version
        /// resource of this assembly's file; for example, major 3 and minor 7 give "... Version
        /// (3.7)". The parts are passed as strings, so the {1:0} and {2:0} format specifiers leave
        /// them as they are. SystemPoll sends this text in each SystemPacket.
        /// </summary>
        public String eMonLibVersion()
        {
            Assembly myAssembly = Assembly.GetExecutingAssembly();

            if (myAssembly == null)
            {
                return "Unknown";
            }
            FileVersionInfo FVI = FileVersionInfo.GetVersionInfo(myAssembly.Location);

            String version = String.Format("{0} Version ({1:0}.{2:0})", FVI.ProductName, FVI.FileMajorPart.ToString(), FVI.FileMinorPart.ToString());

            return version;
        }

        /// <summary>
        /// Returns true when every public property of o equals the property at the same position in
        /// o2, so both objects must be of the same packet type for the positions to line up. A type
        /// with no properties counts as different. A null value on the left makes Equals throw, and
        /// the catch then treats two nulls as equal and a null against a value as a change. For
        /// example, status null against null continues, and null against OK returns false.
        /// </summary>
        private Boolean comparePackets(object o, object o2)
        {
            Type t = o.GetType();
            PropertyInfo[] p = t.GetProperties();

            Type t2 = o2.GetType();
            PropertyInfo[] p2 = t2.GetProperties();
            if (p.Length == 0)
            {
                return false;
            }
            for (int i = 0; i < p.Length; i++)
            {
                try
                {
                    if (p[i].GetValue(o, null).Equals(p2[i].GetValue(o2, null)) == false)
                    {
                        return false;
                    }
                }
                catch
                {
                    if (p[i].GetValue(o, null) == null && p2[i].GetValue(o2, null) == null)
                    {
                        continue;
                    }
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Estimates how many expected runs were missed since dtLastRun: elapsed minutes divided by
        /// the item's maxTime in minutes, after adjustMaxTime has stretched maxTime over days the
        /// schedule leaves out. Returns -1 in four cases: the key is missing, it is disabled (a
        /// missing disabled value counts as disabled), maxTime is 0, or checkSchedule rejects the
        /// current time. Example: a last run 1500 minutes ago with maxTime 720 gives 1500 / 720 =
        /// 2.
        /// </summary>
        private int checkForMissedBackups(DateTime dtLastRun, String key)
        {
            RegistryKey rk = Registry.LocalMachine.OpenSubKey(RegBase + key);
            if (rk == null)
            {
                return -1;
            }

            if (Convert.ToBoolean(rk.GetValue("disabled", 1)))
            {
                rk.Close();
                return -1;
            }
            int maxtime = adjustMaxTime(key, Convert.ToInt32(rk.GetValue("maxTime", 0)), dtLastRun);

            rk.Close();
            if (maxtime == 0)
            {
                return -1;
            }
            if (!checkSchedule(key))
            {
                return -1;
            }
            // Spans over 60 days count whole days only, so the partial day is dropped. A last run
            // still at the placeholder date the pollers set before querying yields a very large
            // count.
            TimeSpan ts = DateTime.Now.Subtract(dtLastRun);
            if (ts.Days > 60)
            {
                return (ts.Days * 24 * 60 / maxtime);
            }
            return (int)ts.TotalMinutes / maxtime;
        }
        /// <summary>
        /// Returns true when there is no schedule key or the schedule is disabled (a missing
        /// disabled value counts as disabled), so a window applies only when a schedule is enabled
        /// explicitly. Otherwise today's weekday flag must be set, and the current minute of the
        /// day must lie between start and end, both ends included. Example: 08:30 to 17:00 gives
        /// 510 to 1020; at 17:01 iNow is 1021 and the result is false.
        /// </summary>
        private Boolean checkSchedule(String key)
        {
            RegistryKey rk = Registry.LocalMachine.OpenSubKey(RegBase + key + "\\schedule");
            if (rk == null)
            {
                return true;
            }

            if (Convert.ToBoolean(rk.GetValue("disabled", 1)))
            {
                rk.Close();
                return true;
            }

            // Thursday is held in H, Saturday in A and Sunday in R.
            Boolean M = Convert.ToBoolean(rk.GetValue("Mon", 0));
            Boolean T = Convert.ToBoolean(rk.GetValue("Tue", 0));
            Boolean W = Convert.ToBoolean(rk.GetValue("Wed", 0));
            Boolean H = Convert.ToBoolean(rk.GetValue("Thu", 0));
            Boolean F = Convert.ToBoolean(rk.GetValue("Fri", 0));
            Boolean A = Convert.ToBoolean(rk.GetValue("Sat", 0));
            Boolean R = Convert.ToBoolean(rk.GetValue("Sun", 0));

            int stime = Convert.ToInt32(rk.GetValue("startHour", 0));
            int sMin = Convert.ToInt32(rk.GetValue("startMin", 0));
            int etime = Convert.ToInt32(rk.GetValue("endHour", 0));
            int eMin = Convert.ToInt32(rk.GetValue("endMin", 0));

            rk.Close();

            switch (DateTime.Now.DayOfWeek)
            {
                case System.DayOfWeek.Monday:       { if (!M) { return false; } break;}
                case System.DayOfWeek.Tuesday:      { if (!T) { return false; } break;}
                case System.DayOfWeek.Wednesday:    { if (!W) { return false; } break;}
                case System.DayOfWeek.Thursday:     { if (!H) { return false; } break;}
                case System.DayOfWeek.Friday:       { if (!F) { return false; } break;}
                case System.DayOfWeek.Saturday:     { if (!A) { return false; } break;}
                case System.DayOfWeek.Sunday:       { if (!R) { return false; } break;}
            }
            int iNow = (DateTime.Now.Hour * 60) + DateTime.Now.Minute;
            int iStart = stime * 60 + sMin;
            int iEnd = etime * 60 + eMin;

            if (iNow < iStart ||
                iNow > iEnd)
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// Only intervals of a full day or more are stretched. The loop walks back from yesterday
        /// over up to six days, adding one day (1440 minutes) for each day the schedule leaves
        /// disabled, and stops at the first enabled day. Example: on a Monday with Mon to Fri
        /// enabled and maxTime 1440, Sunday and Saturday are disabled and Friday is enabled, which
        /// gives 4320. A Friday run is therefore not counted as missed over the weekend. A missing
        /// or disabled schedule leaves maxtime unchanged.
        /// </summary>
        private int adjustMaxTime(String key, int maxtime, DateTime dtLastRun)
        {
            if (maxtime < 24*60)   // since only time is 24hrs, then no adjustment necessary.
            {
                return maxtime;
            }

            RegistryKey rk = Registry.LocalMachine.OpenSubKey(RegBase + key + "\\schedule");
            if (rk == null)
            {
                return maxtime;
            }

            if (Convert.ToBoolean(rk.GetValue("disabled", 1)))
            {
                rk.Close();
                return maxtime;
            }

            String[] days = {"", "", "", "", "", ""};

            DateTime checkDate = DateTime.Now;
            String   EnabledDay = "";
            switch (dtLastRun.DayOfWeek)
            {
                case System.DayOfWeek.Monday:       { EnabledDay = "Mon"; break; }
                case System.DayOfWeek.Tuesday:      { EnabledDay = "Tue"; break; }
                case System.DayOfWeek.Wednesday:    { EnabledDay = "Wed"; break; }
                case System.DayOfWeek.Thursday:     { EnabledDay = "Thu"; break; }
                case System.DayOfWeek.Friday:       { EnabledDay = "Fri"; break; }
                case System.DayOfWeek.Saturday:     { EnabledDay = "Sat"; break; }
                case System.DayOfWeek.Sunday:       { EnabledDay = "Sun"; break; }
            }

            Boolean enabled = Convert.ToBoolean(rk.GetValue(EnabledDay, 0));
            if (enabled == false &&  checkDate.DayOfWeek != DateTime.Now.DayOfWeek)
            {    // lets see if we have run yesterday
                checkDate=checkDate.AddDays(-1);
            }
            // Each row lists the six days before checkDate, nearest first.
            switch (checkDate.DayOfWeek)
            {
                case System.DayOfWeek.Monday:       { days = new string[] { "Sun", "Sat", "Fri", "Thu", "Wed", "Tue" }; break; }
                case System.DayOfWeek.Tuesday:      { days = new string[] { "Mon", "Sun", "Sat", "Fri", "Thu", "Wed" }; break; }
                case System.DayOfWeek.Wednesday:    { days = new string[] { "Tue", "Mon", "Sun", "Sat", "Fri", "Thu" }; break; }
                case System.DayOfWeek.Thursday:     { days = new string[] { "Wed", "Tue", "Mon", "Sun", "Sat", "Fri" }; break; }
                case System.DayOfWeek.Friday:       { days = new string[] { "Thu", "Wed", "Tue", "Mon", "Sun", "Sat" }; break; }
                case System.DayOfWeek.Saturday:     { days = new string[] { "Fri", "Thu", "Wed", "Tue", "Mon", "Sun" }; break; }
                case System.DayOfWeek.Sunday:       { days = new string[] { "Sat", "Fri", "Thu", "Wed", "Tue", "Mon" }; break; }
            }

            foreach (String day in days)
            {
                enabled = Convert.ToBoolean(rk.GetValue(day, 0));
                if (enabled)
                {
                    break;
                }
                maxtime += (24*60);      // just throw a day into the maxTimeComparison.
            }
            rk.Close();

            return maxtime;
        }

        /// <summary>
        /// Lightweight contact that sends only the identity values, the poll interval and
        /// bNewValues. Returns 1 when not due or on an unexpected exception. Returns 2 when the
        /// send throws, which also sets forcePoll so Ping is retried on the next tick, or when the
        /// reply is not OK. Returns 0 on OK, after storing the server's poll interval and any new
        /// URL and acting on its update flags.
        /// </summary>
        public int PingPoll(Boolean forcePoll)
        {
            try
            {
                int poll = doWePoll("Ping");

                // forcePoll turns any due result into 1 but leaves -1 (disabled) and 3 (forced
                // re-send) as they are. Disabled items therefore stay skipped, and a result of 3
                // still leads to resetForcePoll. Every poller repeats this rule.
                if (forcePoll && poll != -1 && poll != 3)
                {
                    poll = 1;
                }
                log.AppendText(7, "PingPoll called, poll= " + poll);

                if (poll <= 0)
                {
                    return 1;
                }
                PingPacket packet = new PingPacket();

                packet.accountId = accountId;
                packet.customerId = customerId;
                packet.locationId = locationId;
                packet.machineName = Environment.MachineName;
                packet.poll = iPoll;
                packet.bNewValues = bNewValues;

                if (log.logLevel > 8)
                {
                    logPacket(packet, 9, "PingPoll Packet: ");
                }

                PingPacketRtn packetReturn;
                try
                {
                    packetReturn = ws.Ping(packet);
                }
                catch (Exception ex)
                {
                    // Every exception from the call counts toward iSendErrorCount. More than five
                    // in a row make the next doPoll a full poll.
                    iSendErrorCount++;
                    setForcePoll("Ping");
                    log.AppendText(4, "PingPoll: ERROR sending data - " + ex.Message);
                    pollUpdateStatus("Ping", "ERROR sending data - " + ex.Message);
                    return 2;
                }
                // Reset as soon as the call returns; a non-OK reply still counts as contact with
                // the server.
                iSendErrorCount = 0;

                if (poll == 3)
                {
                    resetForcePoll("Ping");
                }

                // A null status is replaced by an empty string so the log line below can still be
                // built.
                if (packetReturn.status == null || packetReturn.status.Equals("OK") == false)
                {
                    if (packetReturn.status == null)
                    {
                        packetReturn.status = "";
                        pollUpdateStatus("Ping", "ERROR no status returned");
                    }
                    else
                    {
                        pollUpdateStatus("Ping", packetReturn.status);
                    }
                    log.AppendText(4, "PingPoll: ERROR=" + packetReturn.status);
                    return 2;
                }


                log.AppendText(7, "PingPoll: data sent");
                pollUpdateSettings("Ping", packetReturn.poll, -1, packetReturn.newUrl);
                pollUpdateStatus("Ping", packetReturn.status);

                checkUpdates(packetReturn.bCheckUpdates, packetReturn.bForceUpdates);
                return 0;
            }
            catch (Exception ex)
            {
                log.AppendText(1, "Exception caught in PingPoll: " + ex.Message);
                return 1;
            }
        }

        /// <summary>
        /// ClientUpdate will compile a list of the current version numbers, gets files from the server
        /// and starts clientUpdate when new files were received.
        /// 
        /// Exit codes are:
        /// 0   - No new files to install
        /// 1   - Not due for a check, or Error
        /// </summary>
        /// <param name="forcePoll"></param>
        /// <param name="forceUpdate"></param>
        public int ClientUpdate(Boolean forcePoll, Boolean forceUpdate)
        {
            try
            {
                if (!forcePoll && !forceUpdate)
                {
                    if (iLoop % 1400 != 0) // check about every 24 hours
                    {
                        return 1;   // don't poll
                    }
                }
                // Set when the library or the service binary has a new copy. An update of
                // eMonSvcConfig.exe alone leaves it false, and then a service host keeps running
                // after launching clientUpdate.exe.
                Boolean bNewFilesForUpdate = false;

                log.AppendText(7, "ClientUpdate called");

                ClientUpdatePacket packet = new ClientUpdatePacket();

                packet.accountId = accountId;
                packet.customerId = customerId;
                packet.locationId = locationId;
                packet.machineName = Environment.MachineName;
                int filesToGet = 0;
                switch (getClientUpdate("eMonLib.dll", packet, forceUpdate))
                {
                    case 1:     // New file
                        bNewFilesForUpdate = true;
                        filesToGet++;
                        goto case 0;
                    case 0:     //No new file
                    case 10:
                        break;
                    default:
                        return 1;
                }

                switch (getClientUpdate("eMonSvc.exe", packet, forceUpdate))
                {
                    case 1:     // New file
                        bNewFilesForUpdate = true;
                        filesToGet++;
                        goto case 0;
                    case 0:     //No new file
                    case 10:
                        break;
                    default:
                        return 1;
                }

                // eMonSvcConfig.exe counts toward filesToGet but not toward bNewFilesForUpdate.
                switch (getClientUpdate("eMonSvcConfig.exe", packet, forceUpdate))
                {
                    case 1:     // New file
                        filesToGet++;
                        goto case 0;
                    case 0:     //No new file
                    case 10:    
                        break;            
                    default:
                        return 1;
                }

                // clientUpdate.exe itself is requested only when at least one of the three files
                // above has a new copy waiting.
                if (filesToGet == 0)
                {
                    log.AppendText(7, "ClientUpdate: no updates to install");
                    return 0;
                }

                // A new clientUpdate.exe replaces the old one before launch, so the helper started
                // below is the updated one. If the swap fails, nothing is launched and 1 is
                // returned.
                switch (getClientUpdate("clientUpdate.exe", packet, forceUpdate))
                {
                    case 1:     // New file
                        try
                        {
                            if (File.Exists("clientUpdate.exe"))
                            {
                                File.Delete("clientUpdate.exe");
                            }
                            // new.clientUpdate.exe was just written and checked against its MD5
                            // sum by getClientUpdate. The old file is deleted first because
                            // File.Move throws when the destination exists.
                            File.Move("new.clientUpdate.exe","clientUpdate.exe");
                            goto case 0;
                        }
                        catch (Exception ex)
                        {
                            log.AppendText(3, "Error renaming clientupdate.exe msg=" + ex.Message);
                            return 1;
                        }
                    case 0:     //No new file
                    case 10:    //File not found
                        // Every outcome that reaches here needs an existing clientUpdate.exe to
                        // launch. File.Exists and File.Move resolve the relative name against the
                        // current working directory.
                        if (File.Exists("clientUpdate.exe") == false)
                        {
                            log.AppendText(3, "clientupdate.exe is missing to run");
                            return 1;
                        }

                        try
                        {
                            // Started without arguments and not waited on; compare the /restart
                            // argument the watchdog passes.
                            Process.Start("clientUpdate.exe");
                        }
                        catch (Exception ex)
                        {
                            log.AppendText(3, "ClientUpdate: Failed running clientUpdate. " + ex.Message);
                            return 1;
                        }
                        // Under a service host name with only eMonSvcConfig.exe changed, the
                        // service keeps running and returns 0. Otherwise the process exits with
                        // code 0 right after starting clientUpdate.exe.
                        Process p = Process.GetCurrentProcess();
                        if ( p.ProcessName.Equals("eMonSvc") ||
                             p.ProcessName.Equals("eMonSvc.vshost") || p.ProcessName.Equals("mono-service"))
                        {
                            if (bNewFilesForUpdate == false)
                            {
                                return 0;
                            }
                        }
                        Application.Exit();
                        Environment.Exit(0);    // Exit with a 0 return code.
                        log.AppendText(3,"ClientUpdate: This is the end of the application/routine and we should never be here");
                        return 1;
                    default:
                        return 1;
                }
            }
            catch (Exception ex)
            {
                log.AppendText(1, "Exception caught in ClientUpdate: " + ex.Message);
                return 1;
            }
        }
        private int getClientUpdate(String file, ClientUpdatePacket packet, Boolean forceUpdate)
        {
            log.AppendText(6, "getClientUpdate: " + file + " Force=" + forceUpdate);

            packet.file = file;
            String newFile = "new." + file;

            // Forcing sends -1 for both version parts. The same value goes out when the version
            // cannot be read, for example when the file is not there.
            if (forceUpdate)
            {
                packet.iVersionMajor = -1;
                packet.iVersionMinor = -1;
            }
            else
            {
                try
                {
                    // GetVersionInfo reads the version resource of the named file in the working
                    // directory and throws when the file is missing, which leads to the -1 values
                    // below.
                    FileVersionInfo FVI = FileVersionInfo.GetVersionInfo(file);
                    packet.iVersionMajor = FVI.FileMajorPart;
                    packet.iVersionMinor = FVI.FileMinorPart;
                }
                catch (Exception ex)
                {
                    try
                    {
                        if (File.Exists(file))
                        {
                            log.AppendText(4, "getClientUpdate: Local File Exists, but Unable to get fileVersion for file " + file + "<<<  setting version to -1 anyway");
                        }
                        packet.iVersionMajor = -1;
                        packet.iVersionMinor = -1;
                    }
                    catch (Exception)
                    {
                        log.AppendText(4, "getClientUpdate: Unable to get fileVersion for file " + file + "<<<  e=" + ex.Message);
                    }

                }
            }
            try
            {
                File.Delete(newFile);
            }
            catch
            {
            }

            if (log.logLevel > 8)
            {
                logPacket(packet, 9, "getClientUpdate Packet: ");
            }



            ClientUpdatePacketRtn packetReturn;

            try
            {
                packetReturn = ws.ClientUpdate(packet);
            }
            catch (Exception ex)
            {
                // Only here, where the request itself throws, does the failure count toward
                // iSendErrorCount. A bad status in a returned reply still counts as contact.
                iSendErrorCount++;
                log.AppendText(1, "getClientUpdate: ERROR sending data - " + ex.Message);
                pollUpdateStatus("getClientUpdate","ERROR sending data - " + ex.Message);
                return 5;
            }

            iSendErrorCount = 0;    // we have successfully sent data

            if (packetReturn.status == null || packetReturn.status.Equals("OK") == false)
            {
                if (packetReturn.status == null)
                {
                    packetReturn.status = "";
                    pollUpdateStatus("getClientUpdate","ERROR no status returned for file " + file);
                }
                else
                {
                    pollUpdateStatus("getClientUpdate", "file=" + file + "status=" + packetReturn.status);
                }
                log.AppendText(3, "getClientUpdate: file=" + file + " ERROR=" + packetReturn.status);
                // FileNotFound gives 10, which ClientUpdate treats like no update, so a file the
                // server does not offer does not hold back the others.
                if (packetReturn.status.Equals("FileNotFound"))
                {
                    return 10;      // dont look for future file updates
                }
                return 6;
            }
            if (String.IsNullOrEmpty(packetReturn.checksum))
            {
                log.AppendText(1, "ClientUpdate: Missing Checksum for file \"" + file + "\"");
                return 9;
            }
            // The checksum text NoUpdate means the local version is current, and no bytes are
            // written.
            if (packetReturn.checksum.Equals("NoUpdate") )
            {
                log.AppendText(8, "ClientUpdate: no update for file \"" + file + "\"");
                return 0;
            }
            FileStream fs;
            try
            {
                fs = null;
                // The catch also covers a null bytestream, which makes Length throw, and reports
                // it as a write failure.
                fs = new FileStream(newFile, FileMode.Create);
                fs.Write(packetReturn.bytestream, 0, packetReturn.bytestream.Length);
                fs.Close();
            }
            catch
            {
                log.AppendText(3, "ClientUpdate: Failed saving new file \"" + newFile + "\"");
                return 7;
            }
            if (packetReturn.checksum.Equals(GetMD5HashFromFile(newFile)) == false)
            {
                log.AppendText(3, "ClientUpdate: Checksum mismatch - server=" + packetReturn.checksum + " Received=" + GetMD5HashFromFile(newFile) + "<<<");
                try
                {
                    File.Move(newFile,"bad."+file);
                }
                catch
                {
                    try
                    {
                        File.Delete(newFile);
                    }
                    catch
                    {
                    }
                }
                return 4;
            }

            log.AppendText(7, "ClientUpdate: new file \"" + file + "\" received");
            return 1;
        }

        /// <summary>
        /// Hashes the file on disk and formats the result as 32 upper-case hex digits: BitConverter
        /// gives text like 9E-10-... and removing the dashes gives 9E10.... Any failure, such as a
        /// missing file or no read access, returns an empty string. An empty string cannot match
        /// the server checksum, which was checked for emptiness earlier.
        /// </summary>
        private String GetMD5HashFromFile(string fileName)
        {
            try
            {
                FileStream file = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                MD5 md5 = new MD5CryptoServiceProvider();
                byte[] retVal = md5.ComputeHash(file);
                file.Close();

                return BitConverter.ToString(retVal).Replace("-", string.Empty);
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Collects host identity, OS and hardware details from Environment and two WMI classes and
        /// sends them as one SystemPacket. Returns 1 when not due, when a WMI query fails, when a
        /// change poll finds nothing different from the last accepted packet, or on an unexpected
        /// exception. Returns 2 when the send throws or the reply is not OK, and 0 when the server
        /// accepts it. Only an accepted packet replaces packetSystemSave.
        /// </summary>
        public int SystemPoll(Boolean forcePoll)
        {
            try
            {
                int poll = doWePoll("System");

                if (forcePoll && poll != -1 && poll != 3)
                {
                    poll = 1;
                }

                log.AppendText(7, "SystemPoll called, poll= " + poll);

                if (poll <= 0)
                {
                    return 1;
                }
                SystemPacket packet = new SystemPacket();

                packet.accountId = accountId;
                packet.customerId = customerId;
                packet.locationId = locationId;
                packet.machineName = Environment.MachineName;
                packet.poll = iPoll;
                packet.changePoll = iChangePoll;
                packet.bNewValues = bNewValues;
                packet.eMonVersion = eMonLibVersion();
                packet.domainName = Environment.UserDomainName;
                packet.osVersion = Environment.OSVersion.ToString();
                packet.processorCount = Environment.ProcessorCount;

                // If either WMI query fails, the failing class name is written to the System
                // status and the method returns 1 without sending.
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_ComputerSystem");

                ManagementObjectCollection oReturnCollection;
                try
                {
                    oReturnCollection = searcher.Get();
                    // Each returned instance overwrites the same fields, so with several instances
                    // the last one wins.
                    foreach (ManagementObject oReturn in oReturnCollection)
                    {
                        packet.domainRole = Convert.ToInt16(oReturn["DomainRole"]);
                        packet.manufacture = Convert.ToString(oReturn["Manufacturer"]);
                        packet.model = Convert.ToString(oReturn["Model"]);
                        try
                        {
                            // A PartOfDomain value that cannot be converted is recorded as false
                            // instead of failing the whole query.
                            packet.partOfDomain = Convert.ToBoolean(oReturn["PartOfDomain"]);
                        }
                        catch
                        {
                            packet.partOfDomain = false;
                        }

                        packet.systemType = Convert.ToString(oReturn["SystemType"]);
                        // Bytes are divided by 1024 * 1024 to give MB; for example, 8589934592
                        // becomes 8192.
                        packet.totalPhysicalMemory = (int)(Convert.ToUInt64(oReturn["TotalPhysicalMemory"]) / (1024 * 1024));
                    }
                }
                catch (Exception ex)
                {
                    log.AppendText(4, "SystemPoll: ERROR getting Data for Win32_ComputerSystem " + ex.Message);
                    pollUpdateStatus("System", "ERROR getting Data for Win32_ComputerSystem ");
                    return 1;
                }

                // Properties are read by name through Convert.ToString, which turns a null
                // property into an empty string.
                searcher = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem");

                try
                {
                    oReturnCollection = searcher.Get();
                    foreach (ManagementObject oReturn in oReturnCollection)
                    {
                        packet.osBuildNumber = Convert.ToString(oReturn["BuildNumber"]);
                        packet.osVersionNumber = Convert.ToString(oReturn["Version"]);
                        packet.osBuildType = Convert.ToString(oReturn["BuildType"]);
                        packet.csdVersion = Convert.ToString(oReturn["CSDVersion"]);
                        // InstallDate and LastBootUpTime arrive as DMTF datetime strings, which
                        // ManagementDateTimeConverter turns into DateTime values. A null property
                        // makes ToString throw, and that fails this query block.
                        packet.osInstallDate = ManagementDateTimeConverter.ToDateTime(oReturn["InstallDate"].ToString());
                        packet.lastBootTime = ManagementDateTimeConverter.ToDateTime(oReturn["LastBootUpTime"].ToString());
                        packet.osSerialNumber = Convert.ToString(oReturn["SerialNumber"]);
                        packet.osCaption = Convert.ToString(oReturn["Caption"]);
                        packet.osStatus = Convert.ToString(oReturn["Status"]);
                    }
                }
                catch (Exception ex)
                {
                    log.AppendText(4, "SystemPoll: ERROR getting Data for Win32_OperatingSystem " + ex.Message);
                    pollUpdateStatus("System", "ERROR getting Data for Win32_OperatingSystem ");
                    return 1;
                }

                if (log.logLevel > 8)
                {
                    logPacket(packet, 9, "SystemPoll Packet: ");
                }

                // On a change poll an identical packet is not sent: the status is left as it was
                // and 1 is returned.
                if (poll == 2 && comparePackets(packet, packetSystemSave))
                {
                    return 1;
                }

                SystemPacketRtn packetReturn = new SystemPacketRtn();

                try
                {
                    packetReturn = ws.SystemInfo(packet);
                }
                catch (Exception ex)
                {
                    iSendErrorCount++;
                    setForcePoll("System");
                    log.AppendText(4, "SystemPoll: ERROR sending data - " + ex.Message);
                    pollUpdateStatus("System", "ERROR sending data - " + ex.Message);
                    return 2;
                }
                iSendErrorCount = 0;
                if (poll == 3)
                {
                    resetForcePoll("System");
                }

                if (packetReturn.status == null || packetReturn.status.Equals("OK") == false)
                {
                    if (packetReturn.status == null)
                    {
                        packetReturn.status = "";
                        pollUpdateStatus("System", "ERROR no status returned");
                    }
                    else
                    {
                        pollUpdateStatus("System", packetReturn.status);
                    }
                    log.AppendText(4, "SystemPoll: ERROR=" + packetReturn.status);
                    return 2;
                }

                log.AppendText(7, "SystemPoll: data sent");
                pollUpdateSettings("System", packetReturn.poll, packetReturn.changePoll, packetReturn.newUrl);
                pollUpdateStatus("System", packetReturn.status);

                // Saved only after an OK reply. A failed send is therefore compared against the
                // older baseline and sent again next time.
                packetSystemSave = packet;

                checkUpdates(packetReturn.bCheckUpdates, packetReturn.bForceUpdates);
                return 0;
            }
            catch (Exception ex)
            {
                log.AppendText(1, "Exception caught in SystemPoll: " + ex.Message);
                return 1;
            }
        }

        /// <summary>
        /// Polls each drive listed as a subkey of Software\eMonitor\Drives; subkey C is looked up
        /// as WMI Win32_LogicalDisk C:. Each drive has its own schedule under Drives\&lt;name&gt;.
        /// Returns 2 when the Drives key is missing, 0 when at least one drive was accepted, and 1
        /// otherwise. A send exception stops the remaining drives for this pass.
        /// </summary>
        public int DrivePoll(Boolean forcePoll)
        {
            try
            {
                int poll;

                RegistryKey rk = Registry.LocalMachine.OpenSubKey(@"Software\eMonitor\Drives");
                if (rk == null) // does not exist yet
                {
                    return 2;
                }

                int okCount = 0;
                int iDrive = -1;

                foreach (String subkey in rk.GetSubKeyNames())
                {
                    iDrive++;
                    if (packetDriveSaveList.Count < (iDrive + 1))
                    {
                        packetDriveSaveList.Add(new DrivePacket());
                        drivePercentFullSaveList.Add(new DrivePercent());
                    }

                    String id1 = subkey + ":";
                    // id1 is the drive letter plus a colon, for WMI. id is the registry item path
                    // used for the schedule, the status and the force flag.
                    String id = @"Drives\" + subkey;

                    // doWePoll leaves this drive's settings in the shared fields, which the packet
                    // below copies.
                    poll = doWePoll(id);
                    if (forcePoll && poll != -1 && poll != 3)
                    {
                        poll = 1;
                    }

                    log.AppendText(7, "DrivePoll " + id1 + "  poll= " + poll);

                    if (poll <= 0)
                    {
                        continue;
                    }
                    // The WMI object path embeds id1, for example Win32_LogicalDisk.DeviceID="C:".
                    // Get throws when no such disk exists; that case is written to the drive's
                    // status and the drive is skipped.
                    ManagementObject mo = new ManagementObject(
                        "Win32_LogicalDisk.DeviceID=\"" + id1 + "\"");

                    try
                    {
                        mo.Get();
                    }
                    catch
                    {
                        log.AppendText(4, "DrivesPoll: ERROR no Data found for drive " + id1);
                        pollUpdateStatus(id, "ERROR no Data found for drive " + id1);
                        continue;
                    }

                    DrivePacket packet = new DrivePacket();

                    packet.accountId = accountId;
                    packet.customerId = customerId;
                    packet.locationId = locationId;
                    packet.machineName = Environment.MachineName;
                    packet.poll = iPoll;
                    packet.changePoll = iChangePoll;
                    packet.changePercent = iChangePercent;
                    packet.bNewValues = bNewValues;

                    packet.availability = Convert.ToUInt16(mo["availability"]);
                    packet.ConfigManagerErrorCode = Convert.ToUInt32(mo["ConfigManagerErrorCode"]);
                    packet.ErrorCleared = Convert.ToBoolean(mo["ErrorCleared"]);
                    packet.driveId = Convert.ToString(mo["deviceId"]);
                    packet.errorDescription = Convert.ToString(mo["errorDescription"]);

                    packet.fileSystem = Convert.ToString(mo["fileSystem"]);
                    packet.free = Convert.ToUInt64(mo["FreeSpace"]);
                    packet.lastErrorCode = Convert.ToUInt32(mo["lastErrorCode"]);
                    packet.size = Convert.ToUInt64(mo["size"]);
                    packet.status = Convert.ToString(mo["status"]);
                    try
                    {
                        packet.volumeDirty = Convert.ToBoolean(mo["volumeDirty"]);
                    }
                    catch
                    {
                        packet.volumeDirty = false;
                    }

                    // percentFull is the used share of the disk, rounded. Size 500 and free 125
                    // give 100 * 375 / 500 = 75. Math.Round on a decimal rounds halves to even, so
                    // 74.5 becomes 74 and 75.5 becomes 76. A size of 0 gives -1 and avoids
                    // dividing by zero.
                    if (packet.size > 0)
                    {
                        decimal freeSpace = Convert.ToDecimal(mo["FreeSpace"]);
                        decimal size = Convert.ToDecimal(mo["Size"]);
                        packet.percentFull = (int)Math.Round(100 * ((size - freeSpace) / size), 0);
                    }
                    else
                    {
                        packet.percentFull = -1;
                    }

                    //
                    // shuffle the percentFull history
                    //
                    DrivePercent t = (DrivePercent)drivePercentFullSaveList[iDrive];
			
                    // The history runs from i1 (newest) to i5 (oldest). An i1 of -1 means there is
                    // no history yet, and all five slots are seeded with the current reading.
                    // Otherwise the values shift one place and i1 takes the new reading, so i5
                    // then holds the reading from four polls ago.
                    if (t.i1 == -1)
                    {
                        t.i1 = t.i2 = t.i3 = t.i4 = t.i5 = packet.percentFull;				
                    }
                    else
                    {
                        t.i5 = t.i4;
                        t.i4 = t.i3;
                        t.i3 = t.i2;
                        t.i2 = t.i1;	
                        t.i1 = packet.percentFull;					
                    }

                    if (log.logLevel > 8)
                    {
                        logPacket(packet, 9, "DrivePoll " + id1 + " packet: ");
                    }

                    //
                    // if poll = 2 then see if we need to send the data to the server
                    //
                    if (poll == 2)
                    {
                        try
                        {
                            DrivePacket saveServer = (DrivePacket)packetDriveSaveList[iDrive];

                            Boolean changePercent = false;
                            if (Math.Abs(t.i5 - packet.percentFull) >= iChangePercent)
                            {
                                // After the reset, the next comparison starts from the value just
                                // reported, so a slow steady climb triggers again only after
                                // another iChangePercent points.
                                t.i1 = t.i2 = t.i3 = t.i4 = t.i5 = packet.percentFull;
                                changePercent = true;
                            }

                            if (changePercent == false  && packet.percentFull < 97)
                            {
                                // Health fields compared: availability, ConfigManagerErrorCode,
                                // ErrorCleared, lastErrorCode, status and volumeDirty. Below 97%,
                                // a change in free space alone triggers a send only through the
                                // percentage rule above.
                                if (saveServer.availability.Equals(packet.availability) &&
                                    saveServer.ConfigManagerErrorCode == packet.ConfigManagerErrorCode &&
                                    saveServer.ErrorCleared == packet.ErrorCleared &&
                                    saveServer.lastErrorCode == packet.lastErrorCode &&
                                    saveServer.status.Equals(packet.status) &&
                                    saveServer.volumeDirty == packet.volumeDirty)
                                {
                                    continue;
                                }
                            }
                        }
                        catch
                        {
                        }
                    }

                    DrivePacketRtn packetReturn = new DrivePacketRtn();

                    try
                    {
                        packetReturn = ws.DriveInfo(packet);
                    }
                    catch (Exception ex)
                    {
                        iSendErrorCount++;
                        setForcePoll(id);
                        log.AppendText(4, "DrivesPoll: ERROR sending data - " + ex.Message);
                        pollUpdateStatus(id, "ERROR sending data - " + ex.Message);

                        break;  // skip all drives polled for now
                    }
                    iSendErrorCount = 0;

                    // A send that reached the server clears the forced flag. A throwing send was
                    // re-flagged by setForcePoll above, so doWePoll keeps returning 3 until a send
                    // gets through.
                    if (poll == 3)
                    {
                        resetForcePoll(id);
                    }

                    // A non-OK reply is recorded in the drive's status and not counted as
                    // accepted, but the remaining drives are still polled.
                    if (packetReturn.status == null || packetReturn.status.Equals("OK") == false)
                    {
                        if (packetReturn.status == null)
                        {
                            packetReturn.status = "";
                            pollUpdateStatus(id, "ERROR no status returned");
                        }
                        else
                        {
                            pollUpdateStatus(id, packetReturn.status);
                        }
                        log.AppendText(4, "DiskPoll: ERROR=" + packetReturn.status);
                    }
                    else
                    {
                        log.AppendText(7, "DrivesPoll: data sent");
                        pollUpdateSettings(id, packetReturn.poll, packetReturn.changePoll, "");
                        pollUpdateStatus(id, packetReturn.status);

                        // Only accepted packets become the baseline for later change polls.
                        packetDriveSaveList[iDrive] = packet;

                        checkUpdates(packetReturn.bCheckUpdates, packetReturn.bForceUpdates);

                        okCount++; // we found a drive and polled something
                    }
                }

                rk.Close();

                if (okCount > 0)
                {
                    return 0;
                }
            }
            catch (Exception ex)
            {
                log.AppendText(1, "Exception caught in DrivePoll: " + ex.Message);
            }
            return 1;
        }

        /// <summary>
        /// For each SQL instance subkey under Software\eMonitor\SQL, connects with the stored
        /// settings and sends server properties plus a per-database size summary in a
        /// SqlInfoPacket_V2. A SqlException does not stop the send: it is turned into a short
        /// status text, and the packet goes out with that text. Returns 2 if the SQL key is missing
        /// or disabled or an instance key is missing; 0 if any instance was accepted; 1 otherwise.
        /// </summary>
        public int SqlInfoPoll(Boolean forcePoll)
        {
            try
            {
                int poll;

                RegistryKey rk = Registry.LocalMachine.OpenSubKey(@"Software\eMonitor\SQL");
                if (rk == null) // does not exist yet
                {
                    return 2;
                }

                if (Convert.ToBoolean(rk.GetValue("disabled", 0)))
                {
                    return 2;
                }
                int okCount = 0;
                int iInstances = -1;

                // The order from GetSubKeyNames indexes packetSqlInfoSaveList. Each instance is
                // scheduled by its own key, SQL\<instance>\Info.
                foreach (String subkey in rk.GetSubKeyNames())
                {
                    iInstances++;
                    if (packetSqlInfoSaveList.Count < (iInstances + 1))
                    {
                        packetSqlInfoSaveList.Add(new SqlInfoPacket_V2());
                    }
                    String sInst1 = subkey;    // this is the "instancename" in the registry


                    String id = @"SQL\" + subkey + @"\Info";
                    poll = doWePoll(id);
                    if (forcePoll && poll != -1 && poll != 3)
                    {
                        poll = 1;
                    }

                    log.AppendText(7, "SQLInfoPoll " + sInst1 + "  poll= " + poll);

                    if (poll <= 0)
                    {
                        continue;
                    }



                    RegistryKey rk1 = Registry.LocalMachine.OpenSubKey(@"Software\eMonitor\SQL\" + subkey);
                    if (rk1 == null) // does not exist yet
                    {
                        return 2;
                    }
                    // Per-instance connection settings: connectionString holds only the data
                    // source part, and ntAuth selects integrated security.
                    String connectionString = Convert.ToString(rk1.GetValue("connectionString", ""));
                    Boolean NTAuth = Convert.ToBoolean(rk1.GetValue("ntAuth", 0));
                    String login = Convert.ToString(rk1.GetValue("login", ""));
                    String passwd = Convert.ToString(rk1.GetValue("password", ""));
                    rk1.Close();



                    // connect to SQL here
                    String sConnString;
                    // The connection string is built by concatenation. ntAuth gives integrated
                    // security=true, which logs in as the account this process runs under;
                    // otherwise the stored SQL login and password are used. Connect Timeout=20
                    // caps how long an unreachable server holds up the pass.
                    sConnString = "workstation id=\"" + SystemInformation.ComputerName + "\";packet size=4096;integrated security=";
                    if (NTAuth)
                    {
                        sConnString += "true";
                    }
                    else
                    {
                        sConnString = sConnString + "false;user id=" + login + ";password=" + passwd;
                    }
                    sConnString = sConnString + ";data source=" + connectionString + ";persist security info=False;Connect Timeout=20";

                    SqlConnection mySqlConnection = new SqlConnection(sConnString);

                    SqlInfoPacket_V2 packet = new SqlInfoPacket_V2();
                    packet.accountId = accountId;
                    packet.customerId = customerId;
                    packet.locationId = locationId;
                    packet.machineName = Environment.MachineName;
                    packet.id1 = subkey;
                    packet.poll = iPoll;
                    packet.changePoll = iChangePoll;
                    packet.bNewValues = bNewValues;
                    // Every occurrence of the password text is replaced by ***** in the copy sent
                    // to the server. The connection itself uses sConnString unchanged.
                    packet.connectionString = hidePassword(sConnString, passwd);

                    try
                    {
                        mySqlConnection.Open();

                        //query table version to set version number, sql management studio mgmt data, sql server express db size limit
                        String mySelectQuery;
                        mySelectQuery = @"SELECT  SERVERPROPERTY('productversion'), SERVERPROPERTY ('productlevel'), SERVERPROPERTY ('edition'), ";
                        mySelectQuery += "SERVERPROPERTY('IsFullTextInstalled'), SERVERPROPERTY ('LicenseType'), SERVERPROPERTY ('NumLicenses'), ";
                        mySelectQuery += "SERVERPROPERTY('serverName'), @@version, @@servicename";

                        SqlCommand myCommand = new SqlCommand(mySelectQuery, mySqlConnection);
                        SqlDataReader myReader = myCommand.ExecuteReader();
                        // Server properties are cast directly. A NULL or a differently typed value
                        // in any column except NumLicenses throws an exception that is not a
                        // SqlException, which ends the whole poll in the outer catch.
                        if (myReader.HasRows)
                        {
                            myReader.Read();

                            packet.productVersion = (String)myReader[0];
                            packet.productLevel = (String)myReader[1];
                            packet.edition = (String)myReader[2];
                            packet.fullTextInstalled = Convert.ToBoolean(myReader.GetInt32(3));
                            packet.licenseType = (String)myReader[4];
                            if (myReader.IsDBNull(5))
                            {
                                packet.numberOfLicenses = 0;
                            }
                            else
                            {
                                packet.numberOfLicenses = myReader.GetInt32(5);
                            }
                            packet.serverName = (String)myReader[6];

                            packet.version = (String)myReader[7];
                            packet.serviceName = (String)myReader[8];

                            packet.status = "OK";
                        }
                        myReader.Close();


                        //Query Tables DatabaseInfo
                        mySelectQuery = @"select d.dbid, d.name , d.cmptlevel compatibility_level , DATABASEPROPERTYEX(d.name,'Recovery') AS recovery_model_desc ";
                        // Sizes come from sysaltfiles pages. size * 8 gives KB because pages are 8
                        // KB, and dividing by 1024 gives MB, so 1280 pages give 10.00 MB. Data
                        // files have groupid > 0, and the subquery sums the log files with groupid
                        // 0.
                        mySelectQuery += @" ,convert(decimal(18,2),(sum(size)*8)/1024.0) as db_size_in_mb";
                        mySelectQuery += @" ,(select (sum(size)*8)/1024.0 from master.dbo.sysaltfiles where groupid=0 and dbid=d.dbid)  as log_size_in_mb ";
                        mySelectQuery += @" from master.dbo.sysaltfiles saf ";
                        mySelectQuery += @" join master.dbo.sysdatabases d on saf.dbid=d.dbid ";
                        mySelectQuery += @" where groupid>0 group by d.dbid,d.name ,d.cmptlevel ";
                        mySelectQuery += @" order by d.dbid ";

                        myCommand.CommandText = mySelectQuery;
                        myReader = myCommand.ExecuteReader();
                        if (myReader.HasRows)
                        {
                            // Each database becomes one tab-separated line ending in a newline:
                            // dbid, name, compatibility level, recovery model, data MB, log MB.
                            // For example, the row 5, Sales, 100, FULL, 10.00, 2.50 appends
                            // 5<TAB>Sales<TAB>100<TAB>FULL<TAB>10.00<TAB>2.50 and a newline.
                            // String concatenation treats a null dbinfo as empty.
                            while (myReader.Read())
                            {
                                packet.dbinfo = packet.dbinfo + Convert.ToString(myReader.GetInt16(0)) + "\t";
                                packet.dbinfo = packet.dbinfo + (String)myReader[1] + "\t";
                                packet.dbinfo = packet.dbinfo + Convert.ToString(myReader.GetByte(2)) + "\t";
                                packet.dbinfo = packet.dbinfo + (String)myReader[3] + "\t";
                                packet.dbinfo = packet.dbinfo + Convert.ToString(myReader.GetDecimal(4)) + "\t";
                                packet.dbinfo = packet.dbinfo + Convert.ToString(myReader.GetDecimal(5)) + "\n";
                            }
                        }
                        myReader.Close();


                        mySqlConnection.Close();
                    }
                    catch (SqlException ex)
                    {
                        // Error numbers 17 and 18456 map to short fixed texts. Any other message
                        // is cut to at most 250 characters, so a 300-character message keeps its
                        // first 250.
                        switch (ex.Number)

                        {
                            case 17:
                                {
                                    packet.status = "Unable to connect to server";
                                    break;
                                }
                            case 18456:
                                {
                                    packet.status = "Invalid Login";
                                    break;
                                }
                            default:
                                {
                                    packet.status = ex.Message.Substring(0, Math.Min(250, ex.Message.Length));
                                    break;
                                }
                        }
                    }

                    if (log.logLevel > 8)
                    {
                        logPacket(packet, 9, "SQLInfo " + sInst1 + " packet: ");
                    }

                    if (poll == 2 && comparePackets(packet, packetSqlInfoSaveList[iInstances]))
                    {
                        continue;
                    }
                    SqlInfoPacketRtn packetReturn;

                    try
                    {
                        packetReturn = ws.SqlInfo_V2(packet);
                    }
                    catch (Exception ex)
                    {
                        iSendErrorCount++;
                        setForcePoll(id);
                        log.AppendText(4, "SQLInfoPoll: ERROR sending data - " + ex.Message);
                        pollUpdateStatus(id, "ERROR sending data - " + ex.Message);
                        break;  // skip all sql polls
                    }
                    iSendErrorCount = 0;
                    if (poll == 3)
                    {
                        resetForcePoll(id);
                    }
                    if (packetReturn.status == null || packetReturn.status.Equals("OK") == false)
                    {
                        if (packetReturn.status == null)
                        {
                            packetReturn.status = "";
                            pollUpdateStatus(id, "ERROR no status returned");
                        }
                        else
                        {
                            pollUpdateStatus(id, packetReturn.status);
                        }
                        log.AppendText(4, "SQLInfoPoll: ERROR=" + packetReturn.status);
                    }
                    else
                    {
                        log.AppendText(7, "SQLInfoPoll: data sent");
                        pollUpdateSettings(id, packetReturn.poll, packetReturn.changePoll, "");
                        pollUpdateStatus(id, packetReturn.status);

                        packetSqlInfoSaveList[iInstances] = packet;

                        checkUpdates(packetReturn.bCheckUpdates, packetReturn.bForceUpdates);

                        okCount++;
                    }
                }
                rk.Close();

                if (okCount > 0)
                {
                    return 0;
                }
            }
            catch (Exception ex)
            {
                log.AppendText(1, "Exception caught in SqlInfoPoll: " + ex.Message);
            }
            return 1;
        }

        /// <summary>
        /// Walks the SQL\&lt;instance&gt;\DB\&lt;database&gt; subkeys. For each database that is
        /// due, it reports state, recovery model, last full and last log backup times, and how many
        /// backups the schedule says were missed. iInstances counts databases across all instances,
        /// so each database keeps one slot in packetSqlDBSaveList as long as the enumeration order
        /// holds. Return values follow SqlInfoPoll.
        /// </summary>
        public int SqlDbPoll(Boolean forcePoll)
        {
            try
            {
                int poll;

                RegistryKey rk = Registry.LocalMachine.OpenSubKey(@"Software\eMonitor\SQL");
                if (rk == null) // does not exist yet
                {
                    return 2;
                }

                if (Convert.ToBoolean(rk.GetValue("disabled", 0)))
                {
                    return 2;
                }
                int okCount = 0;
                int iInstances = -1;

                //
                // loop thru each SQL Instance
                //
                foreach (String subkey in rk.GetSubKeyNames())
                {
                    // Connection settings are read for every instance before its databases, even
                    // when none of them is due.
                    RegistryKey rk1 = Registry.LocalMachine.OpenSubKey(@"Software\eMonitor\SQL\" + subkey);
                    if (rk1 == null) // does not exist yet
                    {
                        return 2;
                    }
                    String connectionString = Convert.ToString(rk1.GetValue("connectionString", ""));
                    Boolean NTAuth = Convert.ToBoolean(rk1.GetValue("ntAuth", 0));
                    String login = Convert.ToString(rk1.GetValue("login", ""));
                    String passwd = Convert.ToString(rk1.GetValue("password", ""));
                    rk1.Close();

                    String sBase = @"SQL\" + subkey + @"\DB";
                    rk1 = Registry.LocalMachine.OpenSubKey(RegBase + sBase);
                    if (rk1 != null)    // database info exists for this SQL Instance
                    {
                        //
                        // loop thru each database
                        //
                        foreach (String database in rk1.GetSubKeyNames())
                        {
                            iInstances++;
                            if (packetSqlDBSaveList.Count < (iInstances + 1))
                            {
                                packetSqlDBSaveList.Add(new SqlDbPacket());
                            }
                            // Per-database schedule key SQL\<instance>\DB\<database>; its backup
                            // and log subkeys feed checkForMissedBackups.
                            String id = sBase + @"\" + database;
                            poll = doWePoll(id);
                            if (forcePoll && poll != -1 && poll != 3)
                            {
                                poll = 1;
                            }

                            log.AppendText(7, "SQLDbPoll " + id + "  poll= " + poll);

                            if (poll <= 0)
                            {
                                continue;
                            }

                            // connect to SQL here
                            String sConnString;
                            sConnString = "workstation id=\"" + SystemInformation.ComputerName + "\";packet size=4096;integrated security=";
                            if (NTAuth)
                            {
                                sConnString += "true";
                            }
                            else
                            {
                                sConnString = sConnString + "false;user id=" + login + ";password=" + passwd;
                            }
                            sConnString = sConnString + ";data source=" + connectionString + ";persist security info=False;Connect Timeout=20";


                            SqlConnection mySqlConnection = new SqlConnection(sConnString);

                            SqlDbPacket packet = new SqlDbPacket();
                            packet.accountId = accountId;
                            packet.customerId = customerId;
                            packet.locationId = locationId;
                            packet.machineName = Environment.MachineName;
                            packet.id1 = subkey;
                            packet.poll = iPoll;
                            packet.changePoll = iChangePoll;
                            packet.bNewValues = bNewValues;
                            packet.dbName = database;

                            // The -1 counts and the placeholder dates are what the server receives
                            // when the connection or a query fails before these fields are filled.
                            packet.missedBackups = -1;
                            packet.missedTlogs = -1;
                            packet.dtDbBackup = new DateTime(1900, 1, 1);
                            packet.dtLogBackup = new DateTime(1900, 1, 1);

                            try
                            {
                                mySqlConnection.Open();

                                //
                                // First lets get information kept in sysdatabases
                                //
                                String mySelectQuery = "SELECT DATABASEPROPERTYEX(@dbName, 'STATUS'),DATABASEPROPERTYEX(@dbName, 'RECOVERY')"; 

                                SqlCommand myCommand = new SqlCommand(mySelectQuery, mySqlConnection);
                                // The database name is passed as a parameter. The two backup
                                // queries reuse the same command object and parameter while only
                                // CommandText changes.
                                myCommand.Parameters.AddWithValue("@dbName", database);
                                SqlDataReader myReader = myCommand.ExecuteReader();
                                if (myReader.HasRows)
                                {
                                    myReader.Read();

                                    packet.status = (String)myReader[0];
                                    packet.recoveryMode = (String)myReader[1];
                                }
                                myReader.Close();

                                //
                                // Next lets get db backup information
                                // 
                                mySelectQuery = "select max(backup_finish_date) from msdb..backupset (nolock) where type = 'D' and database_name = @dbName";

                                // In msdb backupset, type D marks a full database backup and L a
                                // log backup. MAX over no rows returns one NULL row, and the
                                // IsDBNull check then leaves the placeholder in place.
                                myCommand.CommandText = mySelectQuery;
                                myReader = myCommand.ExecuteReader();
                                if (myReader.HasRows)
                                {
                                    myReader.Read();

                                    if (!myReader.IsDBNull(0))
                                    {
                                        packet.dtDbBackup = (DateTime)myReader[0];
                                    }
                                }
                                myReader.Close();


                                //
                                // Next lets get the last transaction log backup information
                                // 
                                mySelectQuery = "select max(backup_finish_date) from msdb..backupset (nolock) where type = 'L' and database_name = @dbName";

                                myCommand.CommandText = mySelectQuery;
                                myReader = myCommand.ExecuteReader();
                                if (myReader.HasRows)
                                {
                                    myReader.Read();

                                    if (!myReader.IsDBNull(0))
                                    {
                                        packet.dtLogBackup = (DateTime)myReader[0];
                                    }
                                }
                                myReader.Close();

                                // The connection is closed before the missed-run checks, which
                                // read only the registry.
                                mySqlConnection.Close();

                                // Each check uses its own key, <id>\backup or <id>\log, with
                                // maxTime, disabled and an optional schedule subkey. -1 means not
                                // configured or outside the schedule.
                                packet.missedBackups = checkForMissedBackups(packet.dtDbBackup, id + "\\backup");
                                packet.missedTlogs = checkForMissedBackups(packet.dtLogBackup, id + "\\log");

                            }
                            catch (SqlException ex)
                            {
                                switch (ex.Number)

                                {
                                    case 17:
                                        {
                                            packet.status = "Unable to connect to server";
                                            break;
                                        }
                                    case 18456:
                                        {
                                            packet.status = "Invalid Login";
                                            break;
                                        }
                                    default:
                                        {
                                            packet.status = ex.Message.Substring(0, Math.Min(250, ex.Message.Length));
                                            break;
                                        }
                                }
                            }

                            if (log.logLevel > 8)
                            {
                                logPacket(packet, 9, "SQLDB " + id + " packet: ");
                            }

                            if (poll == 2 && comparePackets(packet, packetSqlDBSaveList[iInstances]))
                            {
                                continue;
                            }
                            SqlDbPacketRtn packetReturn;

                            try
                            {
                                packetReturn = ws.SqlDb(packet);
                            }
                            catch (Exception ex)
                            {
                                iSendErrorCount++;
                                setForcePoll(id);
                                log.AppendText(4, "SQLDbPoll: ERROR sending data - " + ex.Message);
                                pollUpdateStatus(id, "ERROR sending data - " + ex.Message);
                                // break leaves only this instance's database loop. The outer loop
                                // goes on to the next SQL instance and may try to send again.
                                break;  // skip all sql Dp polls
                            }
                            iSendErrorCount = 0;
                            if (poll == 3)
                            {
                                resetForcePoll(id);
                            }
                            if (packetReturn.status == null || packetReturn.status.Equals("OK") == false)
                            {
                                if (packetReturn.status == null)
                                {
                                    packetReturn.status = "";
                                    pollUpdateStatus(id, "ERROR no status returned");
                                }
                                else
                                {
                                    pollUpdateStatus(id, packetReturn.status);
                                }
                                log.AppendText(4, "SQLDbPoll: ERROR=" + packetReturn.status);
                            }
                            else
                            {
                                log.AppendText(7, "SQLDbPoll: data sent");
                                pollUpdateSettings(id, packetReturn.poll, packetReturn.changePoll, "");
                                pollUpdateStatus(id, packetReturn.status);

                                packetSqlDBSaveList[iInstances] = packet;

                                checkUpdates(packetReturn.bCheckUpdates, packetReturn.bForceUpdates);
                                okCount++;
                            }
                        }
                    }
                }

                rk.Close();

                if (okCount > 0)
                {
                    return 0;
                }
            }
            catch (Exception ex)
            {
                log.AppendText(1, "Exception caught in SqlDBPoll: " + ex.Message);
            }
            return 1;
        }

        /// <summary>
        /// Walks the SQL\&lt;instance&gt;\Jobs\&lt;job&gt; subkeys. For each job that is due, it
        /// reads the definition through msdb..sp_help_job and the latest successful run from
        /// msdb..sysjobhistory, then counts missed runs against the job's schedule keys. Status is
        /// OK when the job is found with history, No Job History when it has never succeeded, or
        /// the mapped SQL error. Return values follow SqlInfoPoll.
        /// </summary>
        public int SqlJobPoll(Boolean forcePoll)
        {
            try
            {
                int poll;

                RegistryKey rk = Registry.LocalMachine.OpenSubKey(@"Software\eMonitor\SQL");
                if (rk == null) // does not exist yet
                {
                    return 2;
                }

                if (Convert.ToBoolean(rk.GetValue("disabled", 0)))
                {
                    return 2;
                }
                int okCount = 0;
                int iInstances = -1;

                //
                // loop thru each SQL Instance
                //
                foreach (String subkey in rk.GetSubKeyNames())
                {
                    RegistryKey rk1 = Registry.LocalMachine.OpenSubKey(@"Software\eMonitor\SQL\" + subkey);
                    if (rk1 == null) // does not exist yet
                    {
                        return 2;
                    }
                    String connectionString = Convert.ToString(rk1.GetValue("connectionString", ""));
                    Boolean NTAuth = Convert.ToBoolean(rk1.GetValue("ntAuth", 0));
                    String login = Convert.ToString(rk1.GetValue("login", ""));
                    String passwd = Convert.ToString(rk1.GetValue("password", ""));
                    rk1.Close();

                    // The jobs of this instance are the subkeys of SQL\<instance>\Jobs; an
                    // instance without that key is skipped. iInstances counts jobs across all
                    // instances and indexes packetSqlJobSaveList.
                    String sBase = @"SQL\" + subkey + @"\Jobs";
                    rk1 = Registry.LocalMachine.OpenSubKey(RegBase + sBase);
                    if (rk1 != null)    // job info exists for this SQL Instance
                    {
                        //
                        // loop thru each job
                        //
                        foreach (String job in rk1.GetSubKeyNames())
                        {
                            iInstances++;
                            if (packetSqlJobSaveList.Count < (iInstances + 1))
                            {
                                packetSqlJobSaveList.Add(new SqlJobPacket());
                            }
                            String id = sBase + @"\" + job;

                            poll = doWePoll(id);

                            if (forcePoll && poll != -1 && poll != 3)
                            {
                                poll = 1;
                            }

                            log.AppendText(7, "SQLJobPoll " + id + "  poll= " + poll);

                            if (poll <= 0)
                            {
                                continue;
                            }

                            // connect to SQL here
                            String sConnString;
                            sConnString = "workstation id=\"" + SystemInformation.ComputerName + "\";packet size=4096;integrated security=";
                            if (NTAuth)
                            {
                                sConnString += "true";
                            }
                            else
                            {
                                sConnString = sConnString + "false;user id=" + login + ";password=" + passwd;
                            }
                            sConnString = sConnString + ";data source=" + connectionString + ";persist security info=False;Connect Timeout=20";

                            SqlConnection mySqlConnection = new SqlConnection(sConnString);
                            // The numbered Test lines written at level 9 trace progress through
                            // this method in the log.
                            log.AppendText(9, "SQLJobPoll Test 1: " + hidePassword(sConnString, passwd));

                            SqlJobPacket packet = new SqlJobPacket();
                            packet.accountId = accountId;
                            packet.customerId = customerId;
                            packet.locationId = locationId;
                            packet.machineName = Environment.MachineName;
                            packet.id1 = subkey;
                            packet.poll = iPoll;
                            packet.changePoll = iChangePoll;
                            packet.bNewValues = bNewValues;
                            packet.jobName = job;
                            packet.jobDescription = "";
                            packet.jobMessage = "";
                            packet.dtJobLastRun = new DateTime(1900, 1, 1);
                            packet.dtCreated = new DateTime(1900, 1, 1);
                            packet.dtModified = new DateTime(1900, 1, 1);
                            packet.dtNextRun = new DateTime(1900, 1, 1);

                            try
                            {
                                log.AppendText(9, "SQLJobPoll Test 2 b4 open" );
                                mySqlConnection.Open();

                                // Only the first row of the first result set returned by
                                // sp_help_job is read.
                                String mySelectQuery = "exec msdb..sp_help_job @job_name = @jobName";

                                SqlCommand myCommand = new SqlCommand(mySelectQuery, mySqlConnection);
                                myCommand.Parameters.AddWithValue("@jobName", job);

                                log.AppendText(9, "SQLJobPoll Test 3 b4 executeReader");
                                Guid jobId = Guid.Empty;
                                SqlDataReader myReader = myCommand.ExecuteReader();
                                if (myReader.HasRows)
                                {
                                    log.AppendText(9, "SQLJobPoll Test 4 b4 Read");
                                    myReader.Read();
                                    log.AppendText(9, "SQLJobPoll Test 5 after Read");
                                    // Columns are read by their position in that first result set.
                                    // A cast that does not match the column type throws an
                                    // exception that is not a SqlException, and the outer catch
                                    // turns it into a failed poll.
                                    jobId = (Guid)myReader[0];

                                    packet.status = "OK";
                                    packet.jobDescription = (String)myReader[4];
                                    packet.dtCreated = (DateTime)myReader[16];
                                    packet.dtModified = (DateTime)myReader[17];
                                    packet.iVersionNumber = (int)myReader[18];

                                    //
                                    // convert next_run_date and next_run_time to local format and save
                                    //
                                    String RunDate = Convert.ToString((int)myReader[22]);
                                    String RunTime = Convert.ToString((int)myReader[23]);

                                    // msdb stores dates as yyyymmdd integers and times as hhmmss
                                    // integers without leading zeros, so both are left-padded;
                                    // time 93000 becomes 093000, which is 09:30:00. A date of 0,
                                    // meaning no next run, pads to year 0. DateTime then throws,
                                    // and dtNextRun keeps its placeholder.
                                    try
                                    {
                                        RunDate = RunDate.PadLeft(8, '0');
                                        int y1 = Convert.ToInt16(RunDate.Substring(0, 4));
                                        int m1 = Convert.ToInt16(RunDate.Substring(4, 2));
                                        int d1 = Convert.ToInt16(RunDate.Substring(6, 2));
                                        RunTime = RunTime.PadLeft(6, '0');
                                        int t1 = Convert.ToInt16(RunTime.Substring(0, 2));
                                        int t2 = Convert.ToInt16(RunTime.Substring(2, 2));
                                        int t3 = Convert.ToInt16(RunTime.Substring(4, 2));
                                        packet.dtNextRun = new DateTime(y1, m1, d1, t1, t2, t3);

                                    }
                                    catch (Exception ex)
                                    {
                                        log.AppendText(9, "SQLJobPoll Test 6 excep=" + ex.Message);
                                    }
                                    log.AppendText(9, "SQLJobPoll Test 7 b4 close");
                                    myReader.Close();

                                    // Rows with step_id 0 hold the job outcome, and run_status 1
                                    // means succeeded. Ordering by run_date and run_time
                                    // descending puts the latest successful run first, and only
                                    // that row is read.
                                    mySelectQuery = "select message, run_status, run_date, run_time,run_duration from msdb..sysjobhistory (nolock) WHERE job_id = '" + jobId.ToString();
                                    mySelectQuery += "' and step_id='0' and run_status = '1' order by run_date desc, run_time desc";

                                    myCommand = new SqlCommand(mySelectQuery, mySqlConnection);
                                    log.AppendText(9, "SQLJobPoll Test 8 b4 ExecuteReader");
                                    myReader = myCommand.ExecuteReader();
                                    if (myReader.HasRows)
                                    {
                                        log.AppendText(9, "SQLJobPoll Test 9 b4 Read");
                                        myReader.Read();
                                        log.AppendText(9, "SQLJobPoll Test 10 after Read");

                                        //
                                        // lets convert the run date and time to a DateTime
                                        //
                                        packet.jobMessage = (String)myReader[0];
                                        packet.iRunStatus = (int)myReader[1];
                                        String RunDate1 = Convert.ToString((int)myReader[2]);
                                        String RunTime1 = Convert.ToString((int)myReader[3]);

                                        try
                                        {
                                            RunDate1 = RunDate1.PadLeft(8, '0');
                                            int y1 = Convert.ToInt16(RunDate1.Substring(0, 4));
                                            int m1 = Convert.ToInt16(RunDate1.Substring(4, 2));
                                            int d1 = Convert.ToInt16(RunDate1.Substring(6, 2));
                                            RunTime1 = RunTime1.PadLeft(6, '0');
                                            int t1 = Convert.ToInt16(RunTime1.Substring(0, 2));
                                            int t2 = Convert.ToInt16(RunTime1.Substring(2, 2));
                                            int t3 = Convert.ToInt16(RunTime1.Substring(4, 2));
                                            packet.dtJobLastRun = new DateTime(y1, m1, d1, t1, t2, t3);

                                        }
                                        catch (Exception ex)
                                        {
                                            log.AppendText(9, "SQLJobPoll Test 11 excep=" + ex.Message);
                                        }
  
                                        log.AppendText(9, "SQLJobPoll Test 12");
                                        // run_duration is also an hhmmss integer: 13542 pads to
                                        // 013542 and is shown as 01:35:42.
                                        RunTime = Convert.ToString((int)myReader[4]);
                                        RunTime = RunTime.PadLeft(6, '0');
                                        packet.runDuration = RunTime.Substring(0, 2) + ":" + RunTime.Substring(2, 2) + ":" + RunTime.Substring(4, 2);

                                        // Missed runs use the maxTime and schedule under
                                        // <job>\Job. A job without successful history never
                                        // reaches this line.
                                        packet.iMissedRuns = checkForMissedBackups(packet.dtJobLastRun, id + "\\Job");
                                    }
                                    else
                                    {
                                        packet.status = "No Job History";
                                    }
                                    log.AppendText(9, "SQLJobPoll Test 13");
                                }
                            }
                            catch (SqlException ex)
                            {
                                log.AppendText(9, "SQLJobPoll Test 14 excep=" + ex.Message);
                                switch (ex.Number)
                                {
                                    case 17:            // server not up
                                        {
                                            packet.status = "Unable to connect to server";
                                            break;
                                        }
                                    case 18456:
                                        {
                                            packet.status = "Invalid Login";
                                            break;
                                        }
                                    default:
                                        {
                                            packet.status = ex.Message.Substring(0, Math.Min(250, ex.Message.Length));
                                            break;
                                        }
                                }
                            }
                            // Also runs after a SqlException, so a failed query releases the
                            // connection too. Closing a connection that never opened does nothing.
                            mySqlConnection.Close();
                            log.AppendText(9, "SQLJobPoll Test 15 b4 logpacket");
                            if (log.logLevel > 8)
                            {
                                logPacket(packet, 9, "SQLJOB " + id + " packet: ");
                            }

                            log.AppendText(9, "SQLJobPoll Test 16 b4 comparePackets");
                            if (poll == 2 && comparePackets(packet, packetSqlJobSaveList[iInstances]))
                            {
                                continue;
                            }
                            SqlJobPacketRtn packetReturn;

                            try
                            {
                                log.AppendText(9, "SQLJobPoll Test 16 b4 sending data");
                                packetReturn = ws.SqlJob(packet);
                            }
                            catch (Exception ex)
                            {
                                iSendErrorCount++;
                                setForcePoll(id);
                                log.AppendText(4, "SQLJobPoll: ERROR sending data - " + ex.Message);
                                pollUpdateStatus(id, "ERROR sending data - " + ex.Message);
                                // break leaves this instance's job loop, and the next instance is
                                // still processed.
                                break;  // skip all sql Job polls
                            }
                            iSendErrorCount = 0;
                            if (poll == 3)
                            {
                                resetForcePoll(id);
                            }

                            log.AppendText(9, "SQLJobPoll Test 17 after sending data");
                            if (packetReturn.status == null || packetReturn.status.Equals("OK") == false)
                            {
                                if (packetReturn.status == null)
                                {
                                    packetReturn.status = "";
                                    pollUpdateStatus(id, "ERROR no status returned");
                                }
                                else
                                {
                                    pollUpdateStatus(id, packetReturn.status);
                                }
                                log.AppendText(4, "SQLJobPoll: ERROR=" + packetReturn.status);
                            }
                            else
                            {
                                log.AppendText(7, "SQLJobPoll: data sent");
                                pollUpdateSettings(id, packetReturn.poll, packetReturn.changePoll, "");
                                pollUpdateStatus(id, packetReturn.status);

                                packetSqlJobSaveList[iInstances] = packet;

                                checkUpdates(packetReturn.bCheckUpdates, packetReturn.bForceUpdates);

                                okCount++;
                            }
                        }
                    }
                }

                rk.Close();

                if (okCount > 0)
                {
                    return 0;
                }
            }
            catch (Exception ex)
            {
                log.AppendText(1, "Exception caught in SQLJobPoll: " + ex.Message);
            }
            return 1;
        }

        /// <summary>
        /// Reports each backup job listed under Software\eMonitor\BUEX\JOBS, using a single
        /// connection defined on the BUEX key. For each job it reads the latest finished run from
        /// BEDB.dbo.vwJobHistorySummary and the server version from BEDB.dbo.Version. Per-job alert
        /// thresholds for skipped, in-use and corrupt files come from the job's settings subkey and
        /// travel with the results. Returns 2 when the BUEX or JOBS key is missing or disabled, or
        /// when any job enumerated lacks a settings subkey; 0 when any job was accepted; 1
        /// otherwise.
        /// </summary>
        public int BuexPoll(Boolean forcePoll)
        {
            int poll;

            RegistryKey rk;

            int okCount;
            int iInstances;
            String connectionString;
            Boolean NTAuth;
            String login;
            String passwd;
            String id;
            RegistryKey rk1;
            String sConnString;
            SqlConnection mySqlConnection;
            BuexPacket packet;
            String mySelectQuery;
            SqlCommand myCommand;
            SqlDataReader myReader;
            DateTime origDT;
            BuexPacketRtn packetReturn;

            try
            {
                rk = Registry.LocalMachine.OpenSubKey(@"Software\eMonitor\BUEX");
                if (rk == null) // does not exist yet
                {
                    return 2;
                }

                if (Convert.ToBoolean(rk.GetValue("disabled", 0)))
                {
                    return 2;
                }
                okCount = 0;
                iInstances = -1;

                // One connection serves all BUEX jobs, and its values come from the BUEX key
                // itself.
                connectionString = Convert.ToString(rk.GetValue("connectionString", ""));
                NTAuth = Convert.ToBoolean(rk.GetValue("ntAuth", 0));
                login = Convert.ToString(rk.GetValue("login", ""));
                passwd = Convert.ToString(rk.GetValue("password", ""));
                rk.Close();

                // This line writes ***** in place of a non-empty password.
                log.AppendText(9, "BuexPoll: connectionString=" + connectionString + "ntAuth=" + NTAuth + " login=" + login + " password=" + (String.IsNullOrEmpty(passwd) ? "" : "*****"));

                //
                // The following tables appear interesting in the BEDB database
                /// Mechine Info   - sct.dbo.MachineInfo
                /// Machine Health - sct.dbo.MachineHealth
                /// 
                /// Backup Info    - select * from BEDB.dbo.vwJobHistorySummary where IsJobActive = '0' order by endtime desc
                //

                //
                // first we will get the list of jobs the client thinks there are
                //
                String sBase = @"BUEX\JOBS";
                // rk is reused for the JOBS key after the BUEX key was closed.
                rk = Registry.LocalMachine.OpenSubKey(RegBase + sBase);
                if (rk == null)
                {
                    return 2;
                }

                if (Convert.ToBoolean(rk.GetValue("disabled", 0)))
                {
                    return 2;
                }

                //
                // loop thru each job
                //
                foreach (String job in rk.GetSubKeyNames())
                {
                    // An empty subkey name is logged and skipped.
                    if (String.IsNullOrEmpty(job))
                    {
                        log.AppendText(1, "BuexPoll: Why is job NULL ??? checking job \"" + job + "\"");
                        continue;
                    }



                    log.AppendText(8, "BuexPoll: checking job \"" + job + "\"");
                    iInstances++;
                    if (packetBuexJobSaveList.Count < (iInstances + 1))
                    {
                        packetBuexJobSaveList.Add(new BuexPacket());
                    }
                    // Per-job schedule key BUEX\JOBS\<job>. Its settings subkey holds the
                    // thresholds and the missed-run settings.
                    id = sBase + @"\" + job;

                    poll = doWePoll(id);

                    if (forcePoll && poll != -1 && poll != 3)
                    {
                        poll = 1;
                    }
                    // A job without a settings subkey ends the whole poll with 2 before its due
                    // state is checked, so later jobs are not polled in this pass.
                    rk1 = Registry.LocalMachine.OpenSubKey(RegBase + sBase + @"\" + job + @"\settings");
                    if (rk1 == null)    // no settings for this job
                    {
                        return 2;
                    }

                    log.AppendText(7, "BuexPoll: " + id + "  poll= " + poll);

                    if (poll <= 0)
                    {
                        rk1.Close();
                        continue;
                    }

                    // connect to SQL here
                    sConnString = "workstation id=\"" + SystemInformation.ComputerName + "\";packet size=4096;integrated security=";
                    if (NTAuth)
                    {
                        sConnString += "true";
                    }
                    else
                    {
                        sConnString = sConnString + "false;user id=" + login + ";password=" + passwd;
                    }
                    // Connect Timeout=10 here, shorter than the 20 that the SQL pollers use.
                    sConnString = sConnString + ";data source=" + connectionString + ";persist security info=False;Connect Timeout=10";

                    mySqlConnection = new SqlConnection(sConnString);
                    log.AppendText(9, "BuexPoll: sqlConnectionString=" + hidePassword(sConnString, passwd));

                    packet = new BuexPacket();
                    packet.accountId = accountId;
                    packet.customerId = customerId;
                    packet.locationId = locationId;
                    packet.machineName = Environment.MachineName;
                    packet.id1 = job;
                    packet.jobName = job;
                    packet.poll = iPoll;
                    packet.changePoll = iChangePoll;
                    packet.bNewValues = bNewValues;

                    packet.iMissedBackups = -1;
                    packet.dtJobLastRun = new DateTime(1900, 1, 1);
                    // The thresholds are only forwarded in the packet; nothing here compares them
                    // with the counts.
                    packet.iAlertSkipped = Convert.ToInt32(rk1.GetValue("skippedFiles", 0));
                    packet.iAlertInUse = Convert.ToInt32(rk1.GetValue("inUseFiles", 0));
                    packet.iAlertCorrupt = Convert.ToInt32(rk1.GetValue("corruptFiles", 0));
                    rk1.Close();
                    try
                    {
                        mySqlConnection.Open();

                        // jobName, endTime, FinalJobStatus, TotalDataSizeBytes, TotalRateMByMin,TotalNumberOfFiles, TotalNumberOfDirectories, TotalSkippedFiles, TotalCorruptFiles, TotalInUseFiles
                        mySelectQuery  = "select jobname, endtime,FinalJobStatus, FinalErrorCode, TotalDataSizeBytes, TotalRateMBMin,TotalNumberOfFiles, TotalNumberOfDirectories, TotalSkippedFiles, TotalCorruptFiles, TotalInUseFiles, FinalErrorDescription  from BEDB.dbo.vwJobHistorySummary ";
                        // IsJobActive = '0' keeps only finished runs, and ordering by endtime
                        // descending puts the most recent run first; only that row is read. Each
                        // column is checked for NULL, so a partial history row still fills what it
                        // can.
                        mySelectQuery += "where IsJobActive = '0' and jobname = @jobName order by endtime desc";

                        myCommand = new SqlCommand(mySelectQuery, mySqlConnection);
                        myCommand.Parameters.AddWithValue("@jobName", job);

                        log.AppendText(9, "BuexPoll: mySelectQuery=" + mySelectQuery);
                        myReader = myCommand.ExecuteReader();
                        if (myReader.HasRows)
                        {
                            myReader.Read();

                            packet.jobName = (String)myReader[0];

                            if (!myReader.IsDBNull(1))
                            {
                                origDT=(DateTime)myReader[1];
                                // ToLocalTime treats the unspecified-kind value read from SQL as
                                // UTC and shifts it to local time, so endtime is taken to be
                                // stored in UTC.
                                packet.dtJobLastRun = origDT.ToLocalTime();
                            }
                            if (!myReader.IsDBNull(2))
                            {
                                packet.iJobStatus = (int)myReader[2];
                            }
                            if (!myReader.IsDBNull(3))
                            {
                                packet.iErrorCode = (int)myReader[3];
                            }
                            if (!myReader.IsDBNull(4))
                            {
                                // TotalDataSizeBytes must arrive as a 64-bit integer for this
                                // direct cast. The other counters go through Convert and accept
                                // any numeric type.
                                packet.lSizeinBytes = (long)myReader[4];
                            }
                            if (!myReader.IsDBNull(5))
                            {
                                packet.iRateMbMin = Convert.ToInt32(myReader[5]);
                            }
                            if (!myReader.IsDBNull(6))
                            {
                                packet.lNumFiles = Convert.ToInt64(myReader[6]);
                            }
                            if (!myReader.IsDBNull(7))
                            {
                                packet.lNumDirs = Convert.ToInt64(myReader[7]);
                            }
                            if (!myReader.IsDBNull(8))
                            {
                                packet.iSkippedFiles = Convert.ToInt32(myReader[8]);
                            }
                            if (!myReader.IsDBNull(9))
                            {
                                packet.iCorruptFiles = Convert.ToInt32(myReader[9]);
                            }
                            if (!myReader.IsDBNull(10))
                            {
                                packet.iInUseFiles = Convert.ToInt32(myReader[10]);
                            }
                            if (!myReader.IsDBNull(11))
                            {
                                packet.FinalErrorDesc = myReader[11].ToString().TrimEnd();  // note remove trailing blanks - not a string
                            }
                        }
                        else  // no data available - nothing more to do
                        {
                            // With no finished run on record, nothing is sent for this job, and
                            // its status says why.
                            log.AppendText(4, "BuexPoll: ERROR reading data from backup job - we are not sending any data.");
                            pollUpdateStatus(id, "ERROR reading data from backup job - we are not sending any data.");
                            myReader.Close();
                            mySqlConnection.Close();
                            continue;
                        }

                        myReader.Close();

                        //
                        // look for version number and update it if found
                        //
                        mySelectQuery = "select versionNumber from BEDB.dbo.Version where versionName = 'beserver'";
                        myCommand.CommandText = mySelectQuery;
                        log.AppendText(9, "BuexPoll: mySelectQuery=" + mySelectQuery);
                        myReader = myCommand.ExecuteReader();
                        if (myReader.HasRows)
                        {
                            myReader.Read();
                            if (!myReader.IsDBNull(0))
                            {
                                // The version column is cast straight to double, so it must be a
                                // float column.
                                packet.dVersion = (double)myReader[0];
                            }
                        }
                        // Status becomes OK even when no version row exists.
                        packet.status = "OK";

                        myReader.Close();

                        //
                        // last thing - lets get the last time a backup ran, not necessarily completed w errors
                        // this was returned in our last query above
                        //

                        mySqlConnection.Close();

                        // Missed runs compare the last run end time with the maxTime and schedule
                        // stored under the job's settings key.
                        packet.iMissedBackups = checkForMissedBackups(packet.dtJobLastRun, id + @"\settings");

                    }
                    catch (SqlException ex)
                    {
                        switch (ex.Number)    // did not find a good way to show when we are not exceuting as an app user.
                        {
                            case 17:
                                {
                                    packet.status = "Unable to connect to server";
                                    break;
                                }
                            case 18456:
                                {
                                    packet.status = "Invalid Login";
                                    break;
                                }
                            default:
                                {
                                    packet.status = ex.Message.Substring(0, Math.Min(250, ex.Message.Length));
                                    break;
                                }
                        }
                    }

                    if (log.logLevel > 8)
                    {
                        logPacket(packet, 9, "BUEX " + id + " packet: ");
                    }

                    if (poll == 2 && comparePackets(packet, packetBuexJobSaveList[iInstances]))
                    {
                        continue;
                    }

                    

                    try
                    {
                        packetReturn = ws.BuexPoll(packet);
                    }
                    catch (Exception ex)
                    {
                        iSendErrorCount++;
                        setForcePoll(id);
                        log.AppendText(4, "BuexPoll: ERROR sending data - " + ex.Message);
                        pollUpdateStatus(id, "ERROR sending data - " + ex.Message);
                        break;  // skip all buex polls
                    }
                    iSendErrorCount = 0;

                    if (poll == 3)
                    {
                        resetForcePoll(id);
                    }
                    
                    if (packetReturn.status == null || packetReturn.status.Equals("OK") == false)
                    {
                        if(packetReturn.status == null)
                        {
                            packetReturn.status = "";
                            pollUpdateStatus(id, "ERROR no status returned");
                        }
                        else
                        {
                            pollUpdateStatus(id, packetReturn.status);
                        }
                        log.AppendText(4, "BUEXPoll: ERROR=" + packetReturn.status);
                    }
                    else
                    {
                        log.AppendText(7, "BuexPoll: data sent");
                        pollUpdateSettings(id, packetReturn.poll, packetReturn.changePoll, "");
                        pollUpdateStatus(id, packetReturn.status);

                        packetBuexJobSaveList[iInstances] = packet;

                        checkUpdates(packetReturn.bCheckUpdates, packetReturn.bForceUpdates);

                        okCount++;
                    }
                }

                rk.Close();

                if (okCount > 0)
                {
                    return 0;
                }
            }
            catch (Exception ex)
            {
                log.AppendText(1, "Exception caught in BuexPoll: " + ex.Message);
            }
            return 1;
        }

        /// <summary>
        /// Sends one notice at once. On a send exception or a non-OK reply, the notice goes into
        /// the registry queue without iCount, and 2 is returned. On success, the notify force flag
        /// is cleared and checkMessageQueue sends any older queued notices. An empty key becomes
        /// Zxxx, which also stops a queued copy from looking like a free slot to checkMessageQueue.
        /// </summary>
        public int notifyMessage(String sMessage, String sKey, int iCount, int iAlertLevel)
        {
            try
            {
                if (String.IsNullOrEmpty(sKey))
                {
                    sKey = "Zxxx";
                }
                log.AppendText(7, "Notify Message called, key=" + sKey + " iAlert=" + iAlertLevel + " msg=" + sMessage + "<<<");

                NotifyPacket packet = new NotifyPacket();

                packet.accountId = accountId;
                packet.customerId = customerId;
                packet.locationId = locationId;
                packet.machineName = Environment.MachineName;
                packet.poll = iPoll;
                packet.bNewValues = bNewValues;
                packet.sMessage = sMessage;
                packet.id1 = sKey;
                packet.iCount = iCount;
                packet.iAlertLevel = iAlertLevel;

                if (log.logLevel > 8)
                {
                    logPacket(packet, 9, "Notify Packet: ");
                }

                NotifyPacketRtn packetReturn;
                try
                {
                    packetReturn = ws.Notify(packet);
                }
                catch (Exception ex)
                {
                    iSendErrorCount++;
                    setForcePoll("notify");
                    // Queued with its key and alert level only. iCount is not stored, so a later
                    // resend carries no count.
                    queueMessage(sMessage, sKey, iAlertLevel);
                    log.AppendText(4, "Notify: ERROR sending data - " + ex.Message);
                    pollUpdateStatus("Notify", "ERROR sending data - " + ex.Message);
                    return 2;
                }
                iSendErrorCount = 0;
                resetForcePoll("notify");

                if (packetReturn.status == null || packetReturn.status.Equals("OK") == false)
                {
                    if( packetReturn.status == null)
                    {
                        packetReturn.status = "";
                        pollUpdateStatus("Notify", "ERROR no status returned");
                    }
                    else
                    {
                        pollUpdateStatus("Notify", packetReturn.status);
                    }
                    queueMessage(sMessage, sKey, iAlertLevel);
                    log.AppendText(4, "Notify: ERROR=" + packetReturn.status);
                    return 2;
                }
                log.AppendText(7, "Notify: data sent");
                pollUpdateStatus("Notify", packetReturn.status);

                // Runs only after a successful send, so queued older notices follow the live one.
                checkMessageQueue();

                return 0;
            }
            catch (Exception ex)
            {
                log.AppendText(1, "Exception caught in Notify: " + ex.Message);
                return 1;
            }
        }
        /// <summary>
        /// Stores a notice in a ring of 31 slots, Software\eMonitor\notify\0 to 30. The index value
        /// names the newest slot. It is advanced first and wraps from 30 to 0: index 30 moves to 0
        /// and slot 0 is overwritten, so when all slots are pending the oldest notice is lost. Each
        /// slot holds key, message and alert, and a non-empty key marks it as pending. Returns 0 on
        /// success and 1 on any registry failure.
        /// </summary>
        public int queueMessage(String sMessage, String sKey, int iAlertLevel)
        {
            RegistryKey rk;

            int iIndex;
            String buff;
            RegistryKey rk1;
            try
            {
                log.AppendText(7, "queueMessage: adding message " + sMessage + "<<< Key=" + sKey + " alert=" + iAlertLevel);
                // CreateSubKey opens the queue root or creates it, so the first queued notice also
                // creates the root.
                rk = Registry.LocalMachine.CreateSubKey(@"Software\eMonitor\notify");
                if (rk == null)
                {
                    log.AppendText(1, @"queueMessage: Error opening registry key Software\eMonitor\notify");
                    return 1;
                }
                // A missing index starts at 0, so the first notice goes to slot 1.
                iIndex = (Convert.ToInt16(rk.GetValue("index", 0)));

                iIndex++;
                if (iIndex > 30)
                {
                    iIndex = 0;
                }

                // The new index is stored before the slot is written. If writing the slot fails
                // after this, the slot keeps its earlier contents.
                rk.SetValue("index", iIndex, RegistryValueKind.DWord);

                buff = @"Software\eMonitor\notify\" + iIndex;
                rk1 = Registry.LocalMachine.CreateSubKey(buff);
                if (rk1 == null)
                {
                    log.AppendText(1, "queueMessage: Error opening registry key " + buff);
                    rk.Close();
                    return 1;

                }
                rk1.SetValue("key", sKey, RegistryValueKind.String);
                rk1.SetValue("message", sMessage, RegistryValueKind.String);
                rk1.SetValue("alert", iAlertLevel, RegistryValueKind.DWord);
                rk1.Close();
                rk.Close();
                return 0;
            }
            catch (Exception ex)
            {
                log.AppendText(1, "Exception caught in queueMessage: " + ex.Message);
                return 1;
            }
        }
        /// <summary>
        /// Sends pending queued notices, oldest first. The first loop walks backwards from the
        /// newest slot, wrapping from 0 to 30, and counts consecutive slots with a non-empty key;
        /// it stops at a missing slot or an empty key. The second loop then walks forward from just
        /// past the stop point. Example: index 2, slots 2, 1 and 0 pending, slot 30 empty; the
        /// count is 3, index ends at 30, and sending goes 0, 1, 2. Each sent slot's key is blanked.
        /// The first failure returns 2 and leaves the rest queued.
        /// </summary>
        public int checkMessageQueue()
        {

            RegistryKey rk;
            int iIndex;
            int i;
            int iNumberOfMessages=0;
            int index;
            String buff;
            RegistryKey rk1;

            String skey;
            String smessage;
            int iAlert;

            NotifyPacket packet;
            NotifyPacketRtn packetReturn;
            try
            {
                // Opened for writing because sent slots are cleared. A missing root means nothing
                // was ever queued.
                rk = Registry.LocalMachine.OpenSubKey(@"Software\eMonitor\notify", true);
                if (rk == null)
                {
                    log.AppendText(7, "checkMessageQueue: No entry for registry key Software\\eMonitor\\notify - No messages in the queueue.");
                    return 0;
                }
                iIndex = (Convert.ToInt16(rk.GetValue("index", 0)));
                // i < 31 caps the walk at the ring size, so a fully pending ring is counted once.
                for (i = 0, index = iIndex; i < 31; i++)
                {
                    if (index < 0)
                    {
                        index = 30;
                    }
                    buff = @"Software\eMonitor\notify\" + index;
                    rk1 = Registry.LocalMachine.OpenSubKey(buff);
                    if (rk1 == null)
                    {
                        break;
                    }
                    skey = (String)rk1.GetValue("key", "");
                    if (skey.Length == 0)
                    {
                        rk1.Close();
                        break;
                    }
                    rk1.Close();
                    iNumberOfMessages++;
                    index--;
                }
                if (iNumberOfMessages == 0)
                {
                    return 0;
                }

                packet = new NotifyPacket();

                packet.accountId = accountId;
                packet.customerId = customerId;
                packet.locationId = locationId;
                packet.machineName = Environment.MachineName;
                packet.poll = iPoll;
                // Queued notices always go out with bNewValues false and without a count. Each one
                // reuses this packet object, with message, key and alert overwritten.
                packet.bNewValues = false; 

                log.AppendText(7, "checkMessageQueue: Found " + iNumberOfMessages + " Messages to send");
                while (iNumberOfMessages-- > 0)
                {
                    index++;
                    if (index > 30)
                    {
                        index = 0;
                    }

                    buff = @"Software\eMonitor\notify\" + index;
                    rk1 = Registry.LocalMachine.OpenSubKey(buff, true);
                    if (rk1 != null)
                    {
                        skey = (String)rk1.GetValue("key", "");
                        if (skey.Length == 0)
                        {
                            rk1.Close();
                            // Slots with no key, no message or no alert value are skipped, but
                            // they still use up one of the iNumberOfMessages counted above.
                            continue;
                        }
                        smessage = (String)rk1.GetValue("message", "");
                        if (smessage.Length == 0)
                        {
                            rk1.Close();
                            continue;
                        }

                        iAlert = Convert.ToInt16(rk1.GetValue("alert", -1));
                        if (iAlert == -1)
                        {
                            rk1.Close();
                            continue;
                        }

                        packet.sMessage = smessage;
                        packet.id1 = skey;
                        packet.iAlertLevel = iAlert;

                        log.AppendText(7, "checkMessageQueue: Sending message " + smessage + "<<<");

                        if (log.logLevel > 8)
                        {
                            logPacket(packet, 9, "checkMessageQueue Packet: ");
                        }

                        try
                        {
                            packetReturn = ws.Notify(packet);
                        }
                        catch (Exception ex)
                        {
                            log.AppendText(4, "checkMessageQueue: ERROR sending data - " + ex.Message);
                            pollUpdateStatus("checkMessageQueue", "ERROR sending data - " + ex.Message);
                            rk1.Close();
                            rk.Close();
                            return 2;
                        }

                        if (packetReturn.status.Equals("OK") == false)
                        {
                            log.AppendText(4, "checkMessageQueue: ERROR sending data - Status= " + packetReturn.status);
                            pollUpdateStatus("checkMessageQueue", "ERROR sending data - Status= " + packetReturn.status);
                            rk1.Close();
                            rk.Close();
                            return 2;
                        }

                        // Blanking the key frees the slot. The message and alert values stay
                        // behind but are ignored once the key is empty.
                        rk1.SetValue("key", "");
                        rk1.Close();
                    }
                }
                rk.Close();
                return 0;
            }
            catch (Exception ex)
            {
                log.AppendText(1, "Exception caught in checkMessageQueue: " + ex.Message);
                return 1;
            }
        }


        


        /// <summary>
        /// Downloads the list of event ids to watch, every 1400 loops or when forced. The list is
        /// stored under Software\eMonitor\EventLogsToMonitor\events as
        /// &lt;log&gt;\&lt;eventId&gt;\&lt;source&gt; keys with Info, Warn and Error flags, which
        /// EventLogPoll reads. The old tree is deleted only after an OK reply, so a failed download
        /// keeps the previous list. Returns 1 when not due or on registry errors, 2 when the call
        /// fails or its status is not OK, and 0 when the list was stored.
        /// </summary>
        public int getEventLogsToMonitor(Boolean forcePoll)
        {
            try
            {
                if (!forcePoll)
                {
                    if (iLoop % 1400 != 0) // check about every 24 hours
                    {
                        return 1;   // don't poll
                    }
                }
                log.AppendText(7, "EventLogsToMonitor called");

                EventLogsToPollPacket packet = new EventLogsToPollPacket();
            
                packet.accountId = accountId;
                packet.customerId = customerId;
                packet.locationId = locationId;
                packet.machineName = Environment.MachineName;

                if (log.logLevel > 8)
                {
                    logPacket(packet, 9, "EventLogsToMonitor Packet: ");
                }


                EventLogsToPollPacketRtn packetReturn;
                try
                {
                    // Failures here leave iSendErrorCount and the force flags unchanged.
                    packetReturn = ws.EventLogsToPoll(packet);
                }
                catch (Exception ex)
                {
                    log.AppendText(4, "EventLogsToMonitor: ERROR getting data - " + ex.Message);
                    pollUpdateStatus("EventLogsToMonitor", "ERROR getting data - " + ex.Message);
                    return 2;
                }

                if (packetReturn.status == null || packetReturn.status.Equals("OK") == false)
                {
                    if (packetReturn.status == null)
                    {
                        packetReturn.status = "";
                        pollUpdateStatus("EventLogsToMonitor", "ERROR no status returned");
                    }
                    else
                    {
                        pollUpdateStatus("EventLogsToMonitor", packetReturn.status);
                    }
                    log.AppendText(4, "EventLogsToMonitor: ERROR=" + packetReturn.status);

                    return 2;
                }
                
                //
                // Get a list of event logs to monitor - we want to be efficient here
                //
                String regkey = @"Software\eMonitor\EventLogsToMonitor";

                RegistryKey rk = Registry.LocalMachine.CreateSubKey(regkey);
                if (rk == null)
                {
                    log.AppendText(1, "EventLogsToMonitor: error opening registry key " + regkey + "<<<");
                    return 1;
                }

                // we want to add the items we have a list
                String sKey = regkey + @"\events";
                try
                {
                    // DeleteSubKeyTree throws when the key does not exist yet, as on the first
                    // run, and the empty catch ignores that.
                    Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(sKey);
                }
                catch
                {
                }
                RegistryKey rk1 = Registry.LocalMachine.CreateSubKey(sKey);

                if (rk1 == null)
                {
                    log.AppendText(1, "EventLogsToMonitor: error opening registry key " + rk1 + "<<<");
                    return 1;
                }
                String lastLog = "";

                RegistryKey rk2 = null;
                
                String sKey2 = "";

                foreach( EventLogsToMonitor packet1 in packetReturn.myList)
                {
                    // The log's key is reopened only when the log name changes between consecutive
                    // entries. CreateSubKey also opens an existing key, so entries for the same
                    // log do not need to be adjacent.
                    if (lastLog.Equals(packet1.sEventLog) == false)
                    {

                        if (rk2 != null)
                        {
                            rk2.Close();
                        }

                        sKey2 = sKey + @"\" + packet1.sEventLog;

                        rk2 = Registry.LocalMachine.CreateSubKey(sKey2);

                        if (rk2 == null)
                        {
                            log.AppendText(1, "EventLogsToMonitor: error creating registry key " + rk2 + "<<<");
                            continue;
                        }
                        lastLog = packet1.sEventLog;
                    }
                    // Entry path <log>\<eventId>\<source>, so one event id can be watched for
                    // several sources.
                    String sKey3 = sKey2 + @"\" + packet1.iEventId + @"\" + packet1.sEventSource;

                    // An entry with all three levels off removes that event and source key instead
                    // of writing it.
                    if (packet1.bEventInfo == false && packet1.bEventWarning == false && packet1.bEventError == false)
                    {
                        try
                        {
                            log.AppendText(9, "EventLogsToMonitor: removing entry " + sKey3 + "<<<");
                            Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(sKey3);
                        }
                        catch
                        {
                        }
                        continue;
                    }
                    //
                    // we want to add the entry
                    //

                    RegistryKey rk3 = Registry.LocalMachine.CreateSubKey(sKey3);
                    if (rk3 == null)
                    {
                        log.AppendText(1, "EventLogsToMonitor: error creating registry key " + sKey3 + "<<<");
                        continue;
                    }
                    log.AppendText(9,"EventLogsToMonitor: adding entry " + rk3 + "<<< Info=" + packet1.bEventInfo + " Warn=" + packet1.bEventWarning + " Error=" + packet1.bEventError);
                    // The booleans are stored as DWORD values, and EventLogPoll reads them back
                    // with Convert.ToBoolean.
                    rk3.SetValue("Info", packet1.bEventInfo,RegistryValueKind.DWord);
                    rk3.SetValue("Warn", packet1.bEventWarning, RegistryValueKind.DWord);
                    rk3.SetValue("Error", packet1.bEventError, RegistryValueKind.DWord);

                    rk3.Close();
                }
                if (rk2 != null)
                {
                    rk2.Close();
                }
                rk1.Close();
                rk.Close();

                log.AppendText(7, "EventLogsToMonitor: data received");
                pollUpdateStatus("EventLogsToMonitor", packetReturn.status);

                return 0;
            }
            catch (Exception ex)
            {
                log.AppendText(1, "Exception caught in EventLogsToMonitor: " + ex.Message);
                return 1;
            }
        }

        /// <summary>
        /// For each watched log, queries WMI Win32_NTLogEvent for records since a saved bookmark.
        /// It matches them against every configured event id and source, and sends one notice per
        /// id and source with the number of matches and the highest level. The bookmark is
        /// lastRecord and lastTimeGenerated under EventLog\logs\&lt;log&gt;. It is saved only after
        /// the log is fully scanned, so a failed notice makes the same events be read again next
        /// time. Returns 0 only when some notice was sent.
        /// </summary>
        public int EventLogPoll(Boolean forcePoll)
        {
            try
            {
                int poll;
                Boolean bSent = false;
                poll = doWePoll("EventLog");

                if (forcePoll && poll != -1 && poll != 3)
                {
                    poll = 1;
                }

                log.AppendText(7, "EventLog called, poll= " + poll);

                if (poll <= 0)
                {
                    return 1;
                }

                // Pending queued notices must go out first. If the queue cannot be flushed,
                // nothing new is read, the send-error count rises, and the item is flagged for a
                // forced retry.
                int messageAlreadySent = checkMessageQueue();
                
                if (messageAlreadySent != 0)
                {
                    iSendErrorCount++;
                    setForcePoll("EventLog");
                    log.AppendText(7, "EventLog: Message queue is not empty - result=" + messageAlreadySent);

                    pollUpdateStatus("EventLog", "EventLog: Message queue is not empty - result=" + messageAlreadySent);
                    return 1;
                }

                // The watch list written by getEventLogsToMonitor. Without it there is nothing to
                // scan.
                String regkey = @"Software\eMonitor\EventLogsToMonitor\events";
                RegistryKey rk = Registry.LocalMachine.OpenSubKey(regkey);
                if (rk == null)
                {
                    log.AppendText(7, "EventLog: No Events defined");
                    pollUpdateStatus("EventLog", "EventLog: No Events defined");
                    return 1;
                }


                foreach (String subkey in rk.GetSubKeyNames())
                {
                    log.AppendText(8, "EventLog: Processing Event log " + subkey);
                    // Bookmarks live in a separate tree, EventLog\logs\<log>, which
                    // getEventLogsToMonitor does not delete, so they survive list refreshes.
                    regkey = @"Software\eMonitor\EventLog\logs\" + subkey;
                    RegistryKey rk1 = Registry.LocalMachine.CreateSubKey(regkey);
                    if (rk1 == null)
                    {
                        log.AppendText(1, "Error in EventLog: unable to open/create registry key: " + regkey);
                        rk.Close();
                        return 1;
                    }
                    String lastTimeGenerated = Convert.ToString(rk1.GetValue("lastTimeGenerated", ""));
                    
                    // The bookmark pair is the highest record number and the latest TimeGenerated
                    // string seen by the previous scan.
                    UInt32 lastRecord = Convert.ToUInt32(rk1.GetValue("lastRecord", 0));
                    int lastSkipOne = 1;
                    UInt32 newRecord = 0;
                    String newTimeGenerated = "";

                    // First run for this log: start from four months back in yyyyMMdd form, and do
                    // not skip any result.
                    if (String.IsNullOrEmpty(lastTimeGenerated))
                    {
                        lastTimeGenerated = DateTime.Now.AddMonths(-4).ToString("yyyyMMdd");
                        lastSkipOne = 0;
                    }

                    // Both conditions use >=, so the last record already handled comes back as
                    // well; lastSkipOne = 1 lets the match loop skip the first entry returned.
                    // escapeWql keeps quotes and backslashes in the log name or time from breaking
                    // the query text.
                    ManagementObjectSearcher mos = new ManagementObjectSearcher("select * from Win32_NTLogEvent where LogFile = '" + escapeWql(subkey) + "' and RecordNumber >= " + lastRecord + " and TimeGenerated >= '" + escapeWql(lastTimeGenerated) + "'");
                    ManagementObjectCollection moc = mos.Get();
                    if (moc.Count == 0)     // last save time and record number we are looking for is maybe gone - or the history just got erased, try with just the time
                    {
                        mos = new ManagementObjectSearcher("select * from Win32_NTLogEvent where LogFile = '" + escapeWql(subkey) + "' and TimeGenerated >= '" + escapeWql(lastTimeGenerated) + "'");
                        moc = mos.Get();
                        lastSkipOne = 0;
                    }
                    log.AppendText(7, "EventLog: Events found since last check=" + (moc.Count-lastSkipOne) + " Last check=" + lastTimeGenerated + " Last Rec=" + lastRecord);
                    int iRuns = 0;

                    // Work happens only when more records came back than the one being skipped.
                    // Otherwise the bookmark stays as it is.
                    if (moc.Count > lastSkipOne)
                    {
                        regkey = @"Software\eMonitor\EventLogsToMonitor\events\" + subkey ;
                        // rk2 is this log's watch-list key, whose subkeys are the event ids.
                        RegistryKey rk2 = Registry.LocalMachine.OpenSubKey(regkey);
                        if (rk2 == null)
                        {
                            log.AppendText(4, "EventLog: Error opening registry key " + regkey + "<<");
                            continue;
                        }

                        foreach (String sEventId in rk2.GetSubKeyNames())
                        {
                            iRuns++;
                            // Every 100 event ids iWatchdogLoop goes up, so a long scan still
                            // counts as progress for OnTimedEventWatchdog.
                            if ((iRuns % 100) == 0)
                            {
                                iWatchdogLoop++;        // we are still alive
                            }

                            UInt16 eventId;
                            try
                            {
                                // Event ids that are not numeric or do not fit in a UInt16 (for
                                // example 70000) are logged and skipped.
                                eventId = Convert.ToUInt16(sEventId);
                            }
                            catch
                             {
                                log.AppendText(4, "EventLog: Error converting sEventId " + sEventId + " to an UInt16");
                                continue;
                            }

                            regkey = @"Software\eMonitor\EventLogsToMonitor\events\" + subkey + @"\" + sEventId;
                            RegistryKey rk3 = Registry.LocalMachine.OpenSubKey(regkey);
                            if (rk3 == null)
                            {
                                log.AppendText(4, "EventLog: Error opening registry key " + regkey + "<<");
                                continue;
                            }

                            foreach (String eventSource in rk3.GetSubKeyNames())
                            {
                                log.AppendText(7, "EventLog: EventId=" + sEventId + " EventSrc=" + eventSource + "<<<");
                                regkey = @"Software\eMonitor\EventLogsToMonitor\events\" + subkey + @"\" + sEventId + @"\" + eventSource;
                                RegistryKey rk4 = Registry.LocalMachine.OpenSubKey(regkey);
                                if (rk4 == null)
                                {
                                    log.AppendText(4, "EventLog: Error opening registry key " + regkey + "<<");
                                    continue;
                                }


                                // Levels watched for this event id and source. With all three
                                // false, no entry of that id and source can cause a notice.
                                Boolean bInfo = Convert.ToBoolean(rk4.GetValue("Info", 0));
                                Boolean bWarning = Convert.ToBoolean(rk4.GetValue("Warn", 0));
                                Boolean bError = Convert.ToBoolean(rk4.GetValue("Error", 0));

                                int iNotify = 0;
                                int iAlert = 0;
                                String sMessage = "";
                                UInt16 eventCode = 0;
                                String pTimeGenerated = "";
                                int iEventCount = 0;
                                // Each id and source pass enumerates the whole result set again.
                                // It tracks the highest RecordNumber and the latest TimeGenerated
                                // for the new bookmark, skips the first lastSkipOne entries, and
                                // keeps only entries with a matching EventCode and a SourceName
                                // that matches without regard to case.
                                foreach (ManagementObject onLogEvent1 in moc)
                                {
                                    try
                                    {
                                        // lastRecord and lastTimeGenerated are reused here to hold
                                        // the current entry's values. The bookmark is saved from
                                        // newRecord and newTimeGenerated.
                                        lastRecord = Convert.ToUInt32(onLogEvent1["RecordNumber"]);
                                        lastTimeGenerated = Convert.ToString(onLogEvent1["TimeGenerated"]);
                                        if (lastRecord > newRecord)
                                        {
                                            newRecord = lastRecord;
                                        }
                                        if (lastTimeGenerated.CompareTo(newTimeGenerated) > 0)
                                        {
                                            newTimeGenerated = lastTimeGenerated;
                                        }
                                        // iEventCount starts at 0 in every pass, so the skip
                                        // applies in each id and source pass. The skipped entry
                                        // still took part in the bookmark tracking above.
                                        if (iEventCount++ < lastSkipOne)
                                        {
                                            continue;
                                        }
                                        //
                                        // first, lets see if this a code we are going to notify on
                                        //
                                        eventCode = Convert.ToUInt16(onLogEvent1["EventCode"]);
                                        if (eventCode != eventId)
                                        {
                                            continue;
                                        }

                                        //
                                        // lets see if this entry is of the same format and event source name we
                                        // are notifying on ...
                                        
                                        String sourceName = Convert.ToString(onLogEvent1["SourceName"]);
                                        if (sourceName.ToLower().Equals(eventSource.ToLower()) == false)
                                        {
                                            continue;
                                        }
                                        int type = Convert.ToInt16(onLogEvent1["EventType"]);
                                        // EventType 1 (error) sets alert 2, type 2 (warning)
                                        // raises the alert to at least 1, and type 3 (information)
                                        // leaves it unchanged. The message and time kept are those
                                        // of the last matching entry. Example: two warnings and
                                        // then an error give iNotify 3 and iAlert 2.
                                        switch (type)
                                        {
                                            case 1: // error
                                                {
                                                    if (bError)
                                                    {
                                                        iNotify++;
                                                        sMessage = Convert.ToString(onLogEvent1["Message"]);
                                                        iAlert = 2;
                                                        pTimeGenerated = lastTimeGenerated;
                                                    }
                                                    break;
                                                }
                                            case 2: // warning
                                                {
                                                    if (bWarning)
                                                    {
                                                        iNotify++;
                                                        sMessage = Convert.ToString(onLogEvent1["Message"]);
                                                        if (iAlert < 1)
                                                        {
                                                            iAlert = 1;
                                                        }
                                                        pTimeGenerated = lastTimeGenerated;
                                                    }
                                                    break;
                                                }
                                            case 3: // info
                                                {
                                                    if (bInfo)
                                                    {
                                                        iNotify++;
                                                        sMessage = Convert.ToString(onLogEvent1["Message"]);
                                                        pTimeGenerated = lastTimeGenerated;
                                                    }
                                                    break;
                                                }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // A bad entry is logged and the scan continues with the
                                        // next one.
                                        log.AppendText(7, "EventLog: Exception in looping thru event log entries: " + ex.Message);
                                    }
                                }
                                // One notice per event id and source, with the number of matches
                                // as its count.
                                if (iNotify > 0)
                                {
                                    // The notice text starts with EventLog[<id>] and ends with the
                                    // last match's time converted from DMTF. Its key is E followed
                                    // by the event id, so id 1000 gives E1000.
                                    sMessage = "EventLog[" + eventId + "]: " + sMessage + " - " + ManagementDateTimeConverter.ToDateTime(pTimeGenerated);
                                    // On failure the scan stops with 1 and the bookmark is not
                                    // saved, so these events are read again next time.
                                    // notifyMessage has already queued this notice.
                                    if (notifyMessage(sMessage, "E" + eventId, iNotify, iAlert) > 0)
                                    {
                                        iSendErrorCount++;
                                        setForcePoll("EventLog");
                                        log.AppendText(4, "EventLog: ERROR sending data");

                                        pollUpdateStatus("EventLog", "ERROR sending data");

                                        rk1.Close();
                                        rk.Close();

                                        return 1;
                                    }
                                    bSent = true;
                                }
                                rk4.Close();
                            }
                            rk3.Close();
                        }
                        // Stored only after every event id and source of this log has been
                        // scanned.
                        rk1.SetValue("lastRecord", newRecord,RegistryValueKind.DWord);
                        rk1.SetValue("lastTimeGenerated", newTimeGenerated,RegistryValueKind.String);
                        rk2.Close();
                    }
                    rk1.Close();
                }
                rk.Close();

                // On a full or forced poll with nothing to report, an Event Ping notice with key
                // EPING and alert 0 is sent instead.
                if (poll == 1 || poll == 3)
                {
                    if (bSent == false)
                    {
                        notifyMessage("Event Ping", "EPING", 1, 0);
                        pollUpdateStatus("EventLog", "OK");
                    }
                    
                }

                // The forced flag is cleared whether or not anything was sent.
                if (poll == 3)
                {
                    resetForcePoll("EventLog");
                }

                // Returning 1 when nothing was sent means this poller does not count toward
                // doPoll's bOkToPing.
                if (bSent == false)
                {
                    return 1;
                }

                iSendErrorCount = 0;
                log.AppendText(7, "EventLog: data sent");
                pollUpdateStatus("EventLog", "OK");

                return 0;
            }
            catch (Exception ex)
            {
                log.AppendText(1, "Exception caught in EventLogPoll - event log may be corrupt: " + ex.Message);
            }
            return 1;
        }
        /// <summary>
        /// Diagnostic helper that prints System log records with RecordNumber below 5 to the
        /// console through WMI. Returns 0, or 1 on any exception.
        /// </summary>
        public int eventLogTest()
        {
            try
            {
                EventLog.GetEventLogs();
                SelectQuery query = new
                   SelectQuery("select * from Win32_NTLogEvent where LogFile = 'System' and RecordNumber < 5 ");

                using (ManagementObjectSearcher search = new ManagementObjectSearcher(query))
                {
                    foreach (ManagementObject logEvent in search.Get())
                    {
                        Console.Write("Rec: {0} - Date : {1} ",
                          logEvent["RecordNumber"], logEvent["TimeGenerated"]);
                        Console.WriteLine("Eventcode: {0} - Description : {1} ",
                          logEvent["EventCode"], logEvent["Message"]);
                    }
                }
                 return 0;
            }
            catch
            {
                return 1;
            }
        }

        /// <summary>
        /// Evaluates each file monitor under Software\eMonitor\FILES\&lt;name&gt;. Its selection
        /// subkeys name folders and filename parts, each matching file is tested by filesCheckFile,
        /// and hits are listed, up to 25, with an alert level set from the monitor's warnNumber and
        /// errorNumber. Returns 2 when the FILES key is missing or disabled, or when a due monitor
        /// has no key or no selection subkey; 0 when any monitor was accepted; 1 otherwise.
        /// </summary>
        public int FilesPoll(Boolean forcePoll)
        {
            try
            {
                int poll;

                RegistryKey rk = Registry.LocalMachine.OpenSubKey(@"Software\eMonitor\FILES");
                if (rk == null) // does not exist yet
                {
                    return 2;
                }

                if (Convert.ToBoolean(rk.GetValue("disabled", 0)))
                {
                    return 2;
                }
                int okCount = 0;
                int iInstances = -1;
                //
                // loop thru each file monitor
                //
                foreach (String subkey in rk.GetSubKeyNames())
                {
                    // A fresh packet per monitor. Status starts empty and becomes OK at the end
                    // unless an abort text was set.
                    FilesPacket packet = new FilesPacket();
                    packet.accountId = accountId;
                    packet.customerId = customerId;
                    packet.locationId = locationId;
                    packet.machineName = Environment.MachineName;
                    packet.id1 = subkey;
                    packet.poll = iPoll;
                    packet.changePoll = iChangePoll;
                    packet.bNewValues = bNewValues;
                    // Room for 25 listed hits. iMatches advances only while it is below 25, so
                    // errorCount and the alert thresholds never see more than 25.
                    packet.files = new String[25];
                    int iMatches = 0;

                    packet.fileCount = 0;
                    packet.status = "";

                    String cPath = "";

                    iInstances++;
                    if (packetFilesSaveList.Count < (iInstances + 1))
                    {
                        packetFilesSaveList.Add(new FilesPacket());
                    }
                    String sInst = subkey;    // this is the API in the registry

                    String id = @"FILES\" + subkey;
                    // Per-monitor schedule key FILES\<name>.
                    poll = doWePoll(id);
                    if (forcePoll && poll != -1 && poll != 3)
                    {
                        poll = 1;
                    }

                    log.AppendText(7, "FilesPoll " + sInst + "  poll= " + poll);

                    if (poll <= 0)
                    {
                        continue;
                    }

                    RegistryKey rk1 = Registry.LocalMachine.OpenSubKey(RegBase + id);
                    if (rk1 == null) // does not exist yet
                    {
                        return 2;
                    }
                    // Monitor settings: modified turns on the write-time check; modifiedLtGt 0
                    // means older-than, any other value newer-than; modifiedDays, modifiedHrs and
                    // modifiedMin set the age limit; modifiedTrackHistory together with
                    // modifiedTrackTime, in minutes, drive the tracked-time rule in
                    // filesCheckFile.
                    int cWarnNumber        = Convert.ToInt32(rk1.GetValue("warnNumber", 0));
                    int cErrorNumber       = Convert.ToInt32(rk1.GetValue("errorNumber", 0));
                    Boolean bFilesModifiedTime = Convert.ToBoolean(rk1.GetValue("modified", 0));
                    int iFilesModifiedLtGtIndex = Convert.ToInt32(rk1.GetValue("modifiedLtGt", 0));
                    int iFilesModifiedDays = Convert.ToInt32(rk1.GetValue("modifiedDays", 0));
                    int iFilesModifiedHrs = Convert.ToInt32(rk1.GetValue("modifiedHrs", 0));
                    int iFilesModifiedMin = Convert.ToInt32(rk1.GetValue("modifiedMin", 0));
                    Boolean bFilesModifiedTrackHistory = Convert.ToBoolean(rk1.GetValue("modifiedTrackHistory", 0));
                    int iFilesModifiedTrackTime = Convert.ToInt32(rk1.GetValue("modifiedTrackTime", 0));
                    Boolean bFilesContainText = Convert.ToBoolean(rk1.GetValue("contains", 0));
                    String cFilesContainText = (String)rk1.GetValue("containsText", "");
                    Boolean bFilesDoNotContain = Convert.ToBoolean(rk1.GetValue("donotcontain", 0));
                    String cFilesDoNotContainText = (String)rk1.GetValue("donotcontainText", "");
                    packet.description = (string)rk1.GetValue("description", "");


                    rk1.Close();

                    //
                    // now lets go view and see if there are monitoring problems
                    //   when this method returns an array of files found
                    //
                    String sBase = RegBase + id + @"\selection";
                    RegistryKey regTrackTime = null;

                    // Each selection subkey describes one folder and pattern. All selections share
                    // the monitor's hit list and count.
                    rk1 = Registry.LocalMachine.OpenSubKey(sBase);
                    if (rk1 == null) // does not exist yet
                    {
                        log.AppendText(8, "FilesPoll " + sInst + " No file selection found.");
                        return 2;
                    }
                    foreach (String fileSubKey in rk1.GetSubKeyNames())
                    {
                        sBase = RegBase + id + @"\selection\" + fileSubKey;
                        String cFilename;
                        String cPrefix;
                        String cSuffix;
                        Boolean bSubDirs;
                        Boolean bPrefix;
                        Boolean bSuffix;
                        Boolean bFilename ;
                        Boolean bFileMatch;

                        try
                        {
                            if (regTrackTime != null)
                            {
                                regTrackTime.Close();
                            }
                            // One TrackTime key per monitor holds the tracked write times for all
                            // its selections. It is reopened for each selection and closed after
                            // the loop.
                            regTrackTime = Registry.LocalMachine.CreateSubKey(RegBase + id + @"\TrackTime");

                            RegistryKey rk2 = Registry.LocalMachine.OpenSubKey(sBase);

                            // A selection without a path is skipped and does not count as a hit.
                            cPath = (String)rk2.GetValue("path", "");
                            if (String.IsNullOrEmpty(cPath))
                            {
                                log.AppendText(8, "FilesPoll " + sInst + " No path specified. " + sBase);
                                continue;
                            }
                            
                            // subdirs goes through Int16 first, so a string value of 1 also
                            // converts to true.
                            bSubDirs = Convert.ToBoolean(Convert.ToInt16(rk2.GetValue("subdirs", 0)));
                            cFilename = (String)rk2.GetValue("filename", "");
                            cPrefix = (String)rk2.GetValue("prefix", "");
                            cSuffix = (String)rk2.GetValue("suffix", "");
                            String cMatch = (String)rk2.GetValue("match", "");
                       
                            rk2.Close();

                            // Leading and trailing backslashes and wildcards are stripped from
                            // filename, prefix and match (but not suffix), so the pattern built
                            // below decides where the wildcards go.
                            cFilename = cFilename.TrimStart('\\', '*', '?').TrimEnd('\\','*', '?');
                            cPrefix = cPrefix.TrimStart('\\', '*', '?').TrimEnd('\\','*', '?');
                            cMatch = cMatch.TrimStart('\\', '*', '?').TrimEnd('\\','*', '?');

                            bPrefix = false;
                            bFileMatch = false;
                            bFilename = false;
                            bSuffix = false;
                            if (cFilename.Length > 0)
                            {
                                bFilename = true;
                            }
                            if (cPrefix.Length > 0)
                            {
                                bPrefix = true;
                            }
                            if (cMatch.Length > 0)
                            {
                                bFileMatch = true;
                            }
                            if (cSuffix.Length > 0)
                            {
                                bSuffix = true;
                            }

                            //
                            // lets see if we are looking for an explicit file
                            //
                            String searchPattern = "";
                            // The pattern is the filename alone when one is given. Otherwise it is
                            // built from prefix*, then *match*, then *suffix. Example: prefix log,
                            // match err and suffix .txt give log*, then log*err*, then
                            // log*err**.txt. With nothing set, the pattern is *.
                            if (bFilename)
                            {
                                searchPattern = cFilename;
                            }
                            else
                            {
                                if (cPrefix.Length > 0)
                                {
                                    searchPattern = searchPattern + cPrefix + "*";
                                }
                                if (bFileMatch)
                                {
                                    if (searchPattern.EndsWith("*") == false)
                                    {
                                        searchPattern += "*";
                                    }
                                    searchPattern = searchPattern + cMatch + "*";
                                }
                                if (bSuffix)
                                {
                                    searchPattern = searchPattern + "*" + cSuffix;
                                }
                            }
                            if (searchPattern.Length == 0)
                            {
                                searchPattern = "*";
                            }
                            int filesChecked = 0;

                            // A plain filename without subfolders is checked directly. A missing
                            // file is listed as not found and raises the alert to 2.
                            if (bFilename && bSubDirs == false)
                            {
                                packet.fileCount++;
                                log.AppendText(9, "FilesPoll " + sInst + " Check for Single file=" + cFilename + "<<");

                                FileInfo file = new FileInfo(cPath + @"\" + cFilename);
                                if (!file.Exists)
                                {
                                    if (iMatches < 25)
                                    {
                                        packet.files[iMatches++] = cPath + @"\" + cFilename + " - File not found";
                                    }
                                    log.AppendText(7, "FilesPoll " + sInst + " " + cPath + @"\" + cFilename + " - File not found");
                                    packet.alertLevel = 2;
                                    continue;
                                }
                                else
                                {
                                    if (!filesCheckFile(sInst, bFilesModifiedTime, bFilesContainText, bFilesDoNotContain, regTrackTime, iFilesModifiedLtGtIndex, file, iFilesModifiedDays, iFilesModifiedHrs, iFilesModifiedMin, bFilesModifiedTrackHistory, iFilesModifiedTrackTime))
                                    {
                                        log.AppendText(9, "FilesPoll " + sInst + " " + cPath + @"\" + cFilename + " All Good - No issues");
                                        continue;
                                    }
                                    else
                                    {
                                        if (iMatches < 25)
                                        {
                                            packet.files[iMatches++] = file.FullName + "  -  " + file.Length.ToString("N0") + " Bytes    " + file.LastWriteTime;
                                        }
                                        if (iMatches >= cErrorNumber + 100)
                                        {
                                            break;
                                        }
                                    }

                                }
                            }
                            else
                            {
                                //
                                // really need to enumerate thru the files to match content or prefix needs
                                //
                                log.AppendText(9, "FilesPoll " + sInst + " Search pattern=" + searchPattern + " Subdirs=" + bSubDirs);
                                // A missing folder is logged and skipped without counting as a hit
                                // or changing the alert.
                                DirectoryInfo oDir = new DirectoryInfo(cPath);
                                if (!oDir.Exists)
                                {
                                    log.AppendText(7, "FilesPoll " + sInst + " Directory does not exist: " + cPath + "<<<");
                                    continue;
                                }
                                FileInfo[] oFiles;
                                // GetFiles builds the whole array before any filtering. The
                                // StartsWith, Contains and EndsWith tests then apply prefix, match
                                // and suffix again as case-sensitive string checks.
                                oFiles = oDir.GetFiles(searchPattern, (bSubDirs ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly));
                                foreach (var file in oFiles)
                                {
                                    if (bPrefix && !file.Name.StartsWith(cPrefix))
                                    {
                                        continue;
                                    }
                                    if (bFileMatch && !file.Name.Contains(cMatch))
                                    {
                                        continue;
                                    }
                                    if (bSuffix && !file.Name.EndsWith(cSuffix))
                                    {
                                        continue;
                                    }
                                    packet.fileCount++;
                                    // More than 2000 files passing the filters stops the search:
                                    // the alert becomes at least 1 and a status text is set, which
                                    // also ends the selection loop below.
                                    if ((++filesChecked) > 2000)
                                    {
                                        if (iMatches < 25)
                                        {
                                            packet.files[iMatches++] = "More then 2000 files to search...aborted";
                                        }
                                        log.AppendText(7, "FilesPoll " + sInst + " More then 2000 files to search...aborted");
                                        if (packet.alertLevel < 1)
                                        {
                                            packet.alertLevel = 1;
                                        }
                                        packet.status = "More then 2000 files to search...aborted";
                                        break;
                                    }
                                    
                                    if (!filesCheckFile(sInst, bFilesModifiedTime, bFilesContainText, bFilesDoNotContain, regTrackTime, iFilesModifiedLtGtIndex, file, iFilesModifiedDays, iFilesModifiedHrs, iFilesModifiedMin, bFilesModifiedTrackHistory, iFilesModifiedTrackTime))
                                    {
                                        log.AppendText(9, "FilesPoll " + sInst + " " + cPath + @"\" + cFilename + " All Good - No issues");
                                        continue;
                                    }
                                    else
                                    {
                                        if (iMatches < 25)
                                        {
                                            packet.files[iMatches++] = file.FullName + "  -  " + file.Length.ToString("N0") + " Bytes   " + file.LastWriteTime;
                                        }
                                        if (iMatches >= cErrorNumber + 100)
                                        {
                                            break;
                                        }
                                    }
                                }
                            }
                            if (iMatches >= cErrorNumber + 100)
                            {
                                break;
                            }
                            // Leaves the selection loop after a 2000-file abort, so the remaining
                            // selections are not searched.
                            if (packet.status.Length > 0)
                            {
                                break;
                            }
                        }
                        catch (Exception ex)
                        {
                            // An exception in one selection, such as a bad path or denied access,
                            // is listed as a hit and raises the alert to 2. The remaining
                            // selections still run.
                            log.AppendText(4, "FilesPoll " + sInst + ": " + sBase + " Exception caught: " + ex.Message);
                            if (iMatches < 25)
                            {
                                packet.files[iMatches++] = cPath + " - Exception caught: " + ex.Message;
                            }
                            log.AppendText(7, "FilesPoll " + sInst + " " + cPath + " - Exception caught: " + ex.Message);
                            packet.alertLevel = 2;
                        }
                    }
                    rk1.Close();
                    if (regTrackTime != null)
                    {
                        regTrackTime.Close();
                    }

                    // Example thresholds: with errorNumber 3 and warnNumber 1, two hits give alert
                    // 1 and three give alert 2. A level of 2 set earlier (missing file, exception)
                    // is never lowered.
                    if (iMatches >= cErrorNumber)
                    {
                        packet.alertLevel = 2;
                        log.AppendText(9, "FilesPoll " + sInst + " " + cPath + " iMatches=" + iMatches + " iFilesError=" + cErrorNumber);
                    }
                    else if (iMatches >= cWarnNumber)
                    {
                        if (packet.alertLevel < 1)
                        {
                            packet.alertLevel = 1;
                        }
                    }
                    packet.errorCount = iMatches;

                    // A status set by the 2000-file abort is kept; otherwise the status is OK.
                    if (packet.status.Length == 0)
                    {
                        packet.status = "OK";
                    }

                    if (log.logLevel > 8)
                    {
                        logPacket(packet, 9, "Files " + sInst + " packet: ");
                    }



                    if (poll == 2 && comparePackets(packet, packetFilesSaveList[iInstances]))
                    {
                        continue;
                    }
                    FilesPacketRtn packetReturn;

                    try
                    {
                        packetReturn = ws.Files(packet);
                    }
                    catch (Exception ex)
                    {
                        iSendErrorCount++;
                        setForcePoll(id);
                        log.AppendText(4, "FilesPoll: ERROR sending data - " + ex.Message);
                        pollUpdateStatus(id, "ERROR sending data - " + ex.Message);
                        break;  // skip all Files polls
                    }
                    iSendErrorCount = 0;
                    if (poll == 3)
                    {
                        resetForcePoll(id);
                    }
                    if (packetReturn.status == null || packetReturn.status.Equals("OK") == false)
                    {
                        if (packetReturn.status == null)
                        {
                            packetReturn.status = "";
                            pollUpdateStatus(id, "ERROR no status returned");
                        }
                        else
                        {
                            pollUpdateStatus(id, packetReturn.status);
                        }
                        log.AppendText(4, "FilesPoll: ERROR=" + packetReturn.status);
                    }
                    else
                    {
                        log.AppendText(7, "FilesPoll: data sent");
                        pollUpdateSettings(id, packetReturn.poll, packetReturn.changePoll, "");
                        pollUpdateStatus(id, packetReturn.status);

                        // Only accepted packets become the baseline for later change polls.
                        packetFilesSaveList[iInstances] = packet;

                        checkUpdates(packetReturn.bCheckUpdates, packetReturn.bForceUpdates);

                        okCount++;
                    }


                }
                rk.Close();

                if (okCount > 0)
                {
                    return 0;
                }
            }
            catch (Exception ex)
            {
                log.AppendText(1, "Exception caught in FilesPoll: " + ex.Message);
            }
            return 1;
        }

        /// <summary>
        /// Returns true when the file counts as a hit. With the modified check off, every file
        /// passed in is a hit. Otherwise the limit is now minus the given days, hours and minutes;
        /// 1 day 2 hours at 12:00 gives 10:00 the day before. modifiedLtGt 0 makes a hit when the
        /// compared time is at or before the limit, and any other value when it is at or after it.
        /// </summary>
        private Boolean filesCheckFile(
            String filesId, 
            Boolean bFilesModifiedTime, 
            Boolean bFilesContainText,
            Boolean bFilesDoNotContain,
            RegistryKey regTrackTime,
            int iFilesModifiedLtGtIndex,
            FileInfo file,
            int iFilesModifiedDays,
            int iFilesModifiedHrs,
            int iFilesModifiedMin,
            Boolean bFilesModifiedTrackHistory,
            int iFilesModifiedTrackTime)
        {

            Boolean foundOne = false;
            if (bFilesModifiedTime)
            {
                DateTime fileTime = file.LastWriteTime;
                DateTime now = DateTime.Now;

                DateTime limit = now.AddDays((-1) * iFilesModifiedDays);
                limit = limit.AddHours((-1) * iFilesModifiedHrs);
                limit = limit.AddMinutes((-1) * iFilesModifiedMin);

                int res1;

                // Track history keeps, for each full path, a write time stored as ticks. Within
                // modifiedTrackTime minutes of that time, a newer write replaces it, while an
                // older write time is ignored in favour of the tracked one. Outside the window,
                // any change replaces it. Example: tracked 10:00, now 10:30, window 60, file
                // written at 10:20; 30 < 60 and the file is newer, so 10:20 is stored and
                // compared.
                if (bFilesModifiedTrackHistory)
                {
                    DateTime trackTime;
                    Int64 l = Convert.ToInt64(regTrackTime.GetValue(file.FullName, 0));
                    if (l > 0)
                    {
                        trackTime = new DateTime(l);
                    }
                    else
                    {
                        trackTime = file.LastWriteTime;
                    }
                    TimeSpan t = now.Subtract(trackTime);
                    // Seconds are dropped: 1 day, 2 hours, 5 minutes and 50 seconds give 5 + 120 +
                    // 1440 = 1565 minutes.
                    int elapseMinutes = t.Minutes + (t.Hours * 60) + (t.Days * 1440);
                    if (elapseMinutes < iFilesModifiedTrackTime)
                    {
                        res1 = file.LastWriteTime.CompareTo(trackTime);
                        if (res1 > 0)
                        {
                            l = 0;  // the file has changed within the monitoring window, reset the file write time
                        }
                        else if (res1 < 0)
                        {
                            fileTime = trackTime;     // grossly not met, so save the trackTime to check
                        }
                    }
                    else
                    {
                        if (file.LastWriteTime.CompareTo(trackTime) != 0)
                        {
                            l = 0;
                        }
                    }
                    // l == 0 covers both a path not yet tracked and a reset above; in either case
                    // the current write time is stored.
                    if (l == 0)     // did not find a record
                    {
                        regTrackTime.SetValue(file.FullName, file.LastWriteTime.Ticks);
                    }
                }
                // fileTime is the actual write time unless the tracked time replaced it above.
                res1 = fileTime.CompareTo(limit);
                if (iFilesModifiedLtGtIndex == 0)
                {
                    log.AppendText(9, "FilesPoll " + filesId + " Testing modified time older than " + limit + " File=" + file.FullName + " Actual last time=" + file.LastWriteTime + " TrackTime=" + fileTime);
                    if (res1 <= 0)
                    {
                        foundOne = true;
                    }
                }
                else
                {
                    log.AppendText(9, "FilesPoll " + filesId + " Testing modified time is less than " + limit + " File=" + file.FullName + " Actual last time=" + file.LastWriteTime + " TrackTime=" + fileTime);
                    if (res1 >= 0)
                    {
                        foundOne = true;
                    }
                }
                if (!foundOne)     // check not triggered, go to the next one
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Escapes a value for a single-quoted WQL string literal: backslashes are doubled and
        /// single quotes get a backslash, so a\b'c becomes a\\b\'c. Null or empty input is returned
        /// unchanged.
        /// </summary>
        private static String escapeWql(String value)
        {
            if (String.IsNullOrEmpty(value))
            {
                return value;
            }
            return value.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        /// <summary>
        /// Replaces every occurrence of the password text with *****, so user id=sa;password=pw1
        /// with password pw1 becomes user id=sa;password=*****. When the text or the password is
        /// empty, the input is returned unchanged. If the password text also appears elsewhere in
        /// the string, it is masked there too.
        /// </summary>
        private static String hidePassword(String text, String passwd)
        {
            if (String.IsNullOrEmpty(text) || String.IsNullOrEmpty(passwd))
            {
                return text;
            }
            return text.Replace(passwd, "*****");
        }

    }
}
