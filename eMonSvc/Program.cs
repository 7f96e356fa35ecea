/*
 * Runs the monitoring agent either as a Windows service or, when started from a console, as a
 * keyboard menu that fires single monitor actions by hand. Both paths share one monitor instance
 * held in the mon field. In console mode Main loops over key presses, refreshing settings before
 * each action, and calls OnStop when '+' is pressed. In service mode ServiceBase.Run passes
 * control to the Service Control Manager, which calls the On* overrides; each one forwards to the
 * matching monitor method and, outside interactive sessions, writes an Application event log
 * entry.
 */
using System;
using System.ServiceProcess;
using System.Diagnostics;
namespace eMonSvc
{
    class WindowsService : ServiceBase
    {

        /// <summary>
        /// Created with each WindowsService instance, so the console menu and the service callbacks
        /// drive the same monitor object and share its state.
        /// </summary>
        eMonLib.monitor mon = new eMonLib.monitor("emonsrvc.log", "");

        /// <summary> 
        /// Public Constructor for WindowsService.
        /// </summary>
        public WindowsService()
        {

            // Must equal the ServiceName set by WindowsServiceInstaller, or the Service Control
            // Manager will not match the installed service to this class.
            this.ServiceName = "eMonitor";
            // Event log entries written by this service go to the Application log.
            this.EventLog.Log = "Application";

            // These Flags set whether or not to handle that specific
            //  type of event. Set to true if you need it, false otherwise.
            this.CanHandlePowerEvent = true;
            this.CanHandleSessionChangeEvent = true;
            this.CanPauseAndContinue = true;
            this.CanShutdown = true;
            this.CanStop = true;
        }

        /// <summary>
        /// The Main Thread: This is where your Service is Run.
        /// </summary>
        static void Main(string[] args)
        {
            WindowsService MyService = new WindowsService();
            // Overrides the true set in the constructor, so the Service Control Manager sends no
            // session change notifications to this instance.
            MyService.CanHandleSessionChangeEvent = false;
            // When run interactively, offer a menu to trigger polls by hand. Mono reports every
            // process as not interactive, so there only mono-service runs it as the service.
            if (Environment.UserInteractive || (Type.GetType("Mono.Runtime") != null && !Process.GetCurrentProcess().ProcessName.Equals("mono-service")))
            {
                MyService.InitializeComponent();
                ConsoleKeyInfo keyInfo;
                do
                {
                    // The leading \r\n moves the menu past the character that Console.ReadKey
                    // echoes on the previous line.
                    Console.WriteLine("\r\nPress 1 to ping");
                    Console.WriteLine("Press 2 to System Poll");
                    Console.WriteLine("Press 3 to Drive Poll");
                    Console.WriteLine("Press 4 to SQL Info Poll");
                    Console.WriteLine("Press 5 to SQL DB Poll");
                    Console.WriteLine("Press 6 to SQL Job Poll");
                    Console.WriteLine("Press 7 to Check for Updates");
                    Console.WriteLine("Press 8 to Force an update now");
                    Console.WriteLine("Press 9 to BackupExec Poll");
                    Console.WriteLine("Press A to onStart");
                    Console.WriteLine("Press B to onShutdown");
                    Console.WriteLine("Press D to download lastest EventLogs to poll");
                    Console.WriteLine("Press E for Eventlog Poll");
                    Console.WriteLine("Press F for Files Poll");
                    Console.WriteLine("Press Q to checkMessageQueue");
                    Console.WriteLine("Press + to stop program");
                    // Letter commands match lowercase key characters only; with Shift or Caps Lock
                    // an uppercase letter falls through to the default branch.
                    keyInfo = Console.ReadKey();
                    // Runs before every dispatch, including '+', so each manual action works with
                    // freshly loaded settings.
                    MyService.mon.getSettings();
                    switch (keyInfo.KeyChar)
                    {
                        case '1':
                            MyService.mon.PingPoll(true);
                            break;
                        case '2':
                            MyService.mon.SystemPoll(true);
                            break;
                        case '3':
                            MyService.mon.DrivePoll(true);
                            break;
                        case '4':
                            MyService.mon.SqlInfoPoll(true);
                            break;
                        case '5':
                            MyService.mon.SqlDbPoll(true);
                            break;
                        case '6':
                            MyService.mon.SqlJobPoll(true);
                            break;
                        case '7':
                             // Options 7 and 8 call the same method and differ only in the second
                             // argument, which the menu labels as check versus force.
                             MyService.mon.ClientUpdate(true,false);
                             break;
                        case '8':
                            MyService.mon.ClientUpdate(true, true);
                            break;
                        case '9':
                            MyService.mon.BuexPoll(true);
                            break;
                        case 'a':
                            MyService.mon.OnStart();
                            break;
                        case 'b':
                            MyService.mon.OnShutdown();
                            break;
                        case 'd':
                            MyService.mon.getEventLogsToMonitor(true);
                             break;
                        case 'e':
                            MyService.mon.EventLogPoll(true);
                            break;
                        case 'f':
                            MyService.mon.FilesPoll(true);
                            break;
                        case 'q':
                            MyService.mon.checkMessageQueue();
                            break;
                        // Does nothing here; the while condition sees '+' and ends the loop.
                        case '+':
                            break;
                        case '.':
                        case '-':
                        case ',':
                        case '/':
                            Console.WriteLine("\r\n Invalid Key");
                            break;
                        default:
                            Console.WriteLine("\r\n Invalid Key");
                            break;
                    }
                } while (keyInfo.KeyChar != '+');
                // Console mode ends by calling the same stop path the service uses, so base.OnStop
                // runs, then mon.OnStop. The event log entry is skipped when UserInteractive is
                // true.
                MyService.OnStop();
            }

            // Otherwise, ServiceBase load all of the Services
            else
            {
                // Blocks until the service stops, while the Service Control Manager calls the On*
                // overrides below.
                ServiceBase.Run(MyService);
            }
        } //end Main

        /////////////////////////////////////////////////////////////////////
        //  PollTest
        ////////////////////////////////////////////////////////////////////
        protected void myPollTest(char c)
        {
            mon.getSettings();  // Make sure we get latest settings from server
            mon.doPoll();
        }



        /// <summary> 
        /// Dispose of objects that need it here. 
        /// </summary>
        protected override void Dispose(Boolean disposing)
        {
            base.Dispose(disposing);
        }

        /// <summary>
        /// Start this service.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            // always call the base class. *and do it first*!
            base.OnStart(args);
            // Event log writes are limited to non-interactive runs. The entry uses the source name
            // "eMonService" and records the working directory at start.
            if (!Environment.UserInteractive)
            {
                EventLog.WriteEntry("eMonService", "eMonService Started (OnStart) PWD=" + Environment.CurrentDirectory, EventLogEntryType.Information, 0);
                
            }
            // The monitor starts only after the base class has run and the start entry has been
            // logged.
            mon.OnStart();
        }

        /// <summary>
        /// Stop this service.
        /// </summary>
        protected override void OnStop()
        {
            // Base first, then the monitor. The stop entry is written only after mon.OnStop
            // returns.
            base.OnStop();
            mon.OnStop();
            if (!Environment.UserInteractive)
            {
                EventLog.WriteEntry("eMonService", "eMonService Stopped (OnStop)", EventLogEntryType.Information, 0);

            }
        }

        protected override void OnPause()
        {
            base.OnPause();
            // The pause is forwarded to the monitor; CanPauseAndContinue in the constructor is
            // what lets the Service Control Manager send it.
            mon.OnPause();
            if (!Environment.UserInteractive)
            {
                EventLog.WriteEntry("eMonService", "eMonService Paused (OnPause)", EventLogEntryType.Information, 0);

            }
        }


        protected override void OnContinue()
        {
            base.OnContinue();
            mon.OnContinue();
            if (!Environment.UserInteractive)
            {
                EventLog.WriteEntry("eMonService", "eMonService Continued (OnContinue)", EventLogEntryType.Information, 0);

            }

        }


        protected override void OnShutdown()
        {
            base.OnShutdown();
            mon.OnShutdown();
            if (!Environment.UserInteractive)
            {
                EventLog.WriteEntry("eMonService", "eMonService Shutdown (OnShutdown)", EventLogEntryType.Information, 0);

            }
        }


        protected override void OnCustomCommand(int command)
        {
            // The command number is passed to the base class only; the monitor is not told, and
            // the log entry does not include the number.
            base.OnCustomCommand(command);
            if (!Environment.UserInteractive)
            {
                EventLog.WriteEntry("eMonService", "eMonService Custom Command (OnCustom)", EventLogEntryType.Information, 0);

            }
        }

        protected override bool OnPowerEvent(PowerBroadcastStatus powerStatus)
        {
            if (!Environment.UserInteractive)
            {
                EventLog.WriteEntry("eMonService", "eMonService Power Event (OnPower)", EventLogEntryType.Information, 0);

            }
            // The monitor sees the power status after the log entry is written. The value returned
            // is whatever the base implementation returns, not anything from mon.
            mon.OnPowerEvent(powerStatus);

            return base.OnPowerEvent(powerStatus);
        }


        protected override void OnSessionChange(SessionChangeDescription changeDescription)
        {
            // Only the base class handles this, and Main disables session change events before the
            // service runs.
            base.OnSessionChange(changeDescription);
        }

        private void InitializeComponent()
        {
        }

    }
}
