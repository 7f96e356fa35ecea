// Stand-in for the Windows service control manager as clientUpdate uses it (System.ServiceProcess's
// ServiceController), which Mono does not implement. Not the framework's assembly: only the members
// that clientUpdate calls. It controls a service the way mono-service runs it. A service is known by
// the registry value HKLM\SYSTEM\CurrentControlSet\Services\<name>\ImagePath, the path of its
// executable, as on Windows; it runs as
//     mono-service -l:<folder>/<name>.lock -d:<folder> -n:<name> <ImagePath>
// in the executable's folder, with this process's environment. Status is Running while the pid in
// that lock file is alive, Stop sends it SIGTERM, Start starts mono-service as above.
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Microsoft.Win32;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        StartPending = 2,
        StopPending = 3,
        Running = 4,
        ContinuePending = 5,
        PausePending = 6,
        Paused = 7
    }

    public class TimeoutException : SystemException
    {
        public TimeoutException(String message) : base(message)
        {
        }
    }

    public class ServiceController
    {
        private String name;

        public ServiceController(String name)
        {
            this.name = name;
        }

        /// <summary>
        /// The executable of the service; a service that is not installed fails as on Windows.
        /// </summary>
        private String ImagePath
        {
            get
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\" + name))
                {
                    String path = key == null ? null : key.GetValue("ImagePath") as String;
                    if (String.IsNullOrEmpty(path))
                    {
                        throw new InvalidOperationException("Cannot open " + name + " service on computer '.'.",
                            new Win32Exception(1060, "The specified service does not exist as an installed service"));
                    }
                    return path;
                }
            }
        }

        private String LockFile
        {
            get { return Path.Combine(Path.GetDirectoryName(ImagePath), name + ".lock"); }
        }

        /// <summary>
        /// The pid in the lock file while that process lives, else 0.
        /// </summary>
        private int Pid
        {
            get
            {
                int pid;
                String lockFile = LockFile;
                if (File.Exists(lockFile) && Int32.TryParse(File.ReadAllText(lockFile).Trim(), out pid) && Directory.Exists("/proc/" + pid))
                {
                    return pid;
                }
                return 0;
            }
        }

        public ServiceControllerStatus Status
        {
            get { return Pid == 0 ? ServiceControllerStatus.Stopped : ServiceControllerStatus.Running; }
        }

        public void Start()
        {
            String image = ImagePath;
            if (Pid != 0)
            {
                throw new InvalidOperationException("An instance of the service is already running.");
            }
            if (!File.Exists(image))
            {
                throw new InvalidOperationException("Cannot start service " + name + " on computer '.'.",
                    new Win32Exception(2, "The system cannot find the file specified"));
            }
            String folder = Path.GetDirectoryName(image);
            ProcessStartInfo start = new ProcessStartInfo("mono-service", "-l:" + LockFile + " -d:" + folder + " -n:" + name + " " + image);
            start.UseShellExecute = false;
            start.WorkingDirectory = folder;
            Process.Start(start).WaitForExit();
        }

        public void Stop()
        {
            int pid = Pid;
            if (pid == 0)
            {
                throw new InvalidOperationException("Cannot stop " + name + " service on computer '.'.",
                    new Win32Exception(1062, "The service has not been started"));
            }
            Process.Start("kill", "-TERM " + pid).WaitForExit();
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            DateTime end = DateTime.Now + timeout;
            while (Status != desiredStatus)
            {
                if (DateTime.Now > end)
                {
                    throw new TimeoutException("Time out has expired and the operation has not been completed.");
                }
                Thread.Sleep(250);
            }
        }
    }
}
