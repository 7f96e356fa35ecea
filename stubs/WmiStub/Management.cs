// Stand-in for WMI (System.Management), which Mono does not implement. Not the framework's
// assembly: only the members that eMonLib calls, answering the classes it asks for from what this
// Linux machine tells:
//   Win32_ComputerSystem, Win32_OperatingSystem  /proc, /etc/os-release, /sys/class/dmi/id
//   Win32_LogicalDisk.DeviceID="X:"               the file system that the drive letter stands for:
//                                                 C: is /, other letters come from the environment
//                                                 variable WMI_DRIVES, for example "D=/srv;E=/mnt/usb"
//   Win32_NTLogEvent                              the entries of Mono's event log
//                                                 (MONO_EVENTLOG_TYPE=local:DIR)
// WQL is read as far as eMonLib writes it: SELECT * FROM class [WHERE prop op value [AND ...]].
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementException : SystemException
    {
        public ManagementException(String message) : base(message)
        {
        }
    }

    public class SelectQuery
    {
        public SelectQuery(String queryString)
        {
            QueryString = queryString;
        }

        public String QueryString { get; set; }
    }

    public class ManagementObject
    {
        private String path;
        private Dictionary<String, object> properties = new Dictionary<String, object>(StringComparer.OrdinalIgnoreCase);

        public ManagementObject(String path)
        {
            this.path = path;
        }

        internal ManagementObject(Dictionary<String, object> properties)
        {
            foreach (KeyValuePair<String, object> p in properties)
            {
                this.properties[p.Key] = p.Value;
            }
        }

        /// <summary>
        /// Property names are matched without regard to case; a name the class lacks fails as in WMI.
        /// </summary>
        public object this[String propertyName]
        {
            get
            {
                object value;
                if (!properties.TryGetValue(propertyName, out value))
                {
                    throw new ManagementException("Not found");
                }
                return value;
            }
        }

        /// <summary>
        /// Binds the object to the instance its path names (only Win32_LogicalDisk.DeviceID="X:").
        /// </summary>
        public void Get()
        {
            // Only a Win32_LogicalDisk.DeviceID path can be bound; any other path fails with "Not
            // found", where WMI binds an instance of any class.
            Match m = Regex.Match(path, "^\\s*Win32_LogicalDisk\\.DeviceID\\s*=\\s*\"([A-Za-z]):\"\\s*$", RegexOptions.IgnoreCase);
            if (!m.Success)
            {
                throw new ManagementException("Not found");
            }
            String letter = m.Groups[1].Value.ToUpperInvariant();
            String folder = Machine.DriveFolder(letter);
            if (folder == null || !Directory.Exists(folder))
            {
                throw new ManagementException("Not found");
            }
            DriveInfo drive = Machine.FileSystemOf(folder);
            properties.Clear();
            properties["DeviceID"] = letter + ":";
            properties["Size"] = (ulong)drive.TotalSize;
            properties["FreeSpace"] = (ulong)drive.TotalFreeSpace;
            properties["FileSystem"] = drive.DriveFormat;
            // VolumeDirty is always false here, where WMI reports the volume's actual state; the
            // error and status properties are always null.
            properties["VolumeDirty"] = false;
            foreach (String name in new String[] { "Availability", "ConfigManagerErrorCode", "ErrorCleared", "ErrorDescription", "LastErrorCode", "Status" })
            {
                properties[name] = null;
            }
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private List<ManagementObject> items;

        internal ManagementObjectCollection(List<ManagementObject> items)
        {
            this.items = items;
        }

        public int Count
        {
            get { return items.Count; }
        }

        public IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private String query;

        public ManagementObjectSearcher(String queryString)
        {
            query = queryString;
        }

        public ManagementObjectSearcher(SelectQuery query) : this(query.QueryString)
        {
        }

        public ManagementObjectCollection Get()
        {
            // Only SELECT * with an optional WHERE of AND-joined comparisons is read; property
            // lists, OR, NOT, LIKE, ISA and other WQL forms fail with "Invalid query", though WMI
            // accepts them.
            Match m = Regex.Match(query, "^\\s*select\\s+\\*\\s+from\\s+(\\w+)(?:\\s+where\\s+(.*?))?\\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (!m.Success)
            {
                throw new ManagementException("Invalid query");
            }
            List<ManagementObject> found = new List<ManagementObject>();
            foreach (Dictionary<String, object> instance in Machine.Instances(m.Groups[1].Value))
            {
                if (!m.Groups[2].Success || Where(instance, m.Groups[2].Value))
                {
                    found.Add(new ManagementObject(instance));
                }
            }
            return new ManagementObjectCollection(found);
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// True when the instance meets every condition of the WHERE clause. Quoted values take \
        /// as their escape; numbers compare as numbers, the rest as text without regard to case.
        /// </summary>
        private static Boolean Where(Dictionary<String, object> instance, String clause)
        {
            foreach (String condition in Regex.Split(clause, "\\s+and\\s+", RegexOptions.IgnoreCase))
            {
                Match c = Regex.Match(condition, "^\\s*(\\w+)\\s*(>=|<=|<>|!=|=|<|>)\\s*(?:'((?:[^'\\\\]|\\\\.)*)'|(\\S+))\\s*$");
                if (!c.Success)
                {
                    throw new ManagementException("Invalid query");
                }
                object left;
                if (!instance.TryGetValue(c.Groups[1].Value, out left))
                {
                    throw new ManagementException("Invalid query");
                }
                String right = c.Groups[3].Success ? Regex.Replace(c.Groups[3].Value, "\\\\(.)", "$1") : c.Groups[4].Value;
                String text = Convert.ToString(left, CultureInfo.InvariantCulture);
                decimal l, r;
                int order = decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out l) && decimal.TryParse(right, NumberStyles.Number, CultureInfo.InvariantCulture, out r)
                    ? l.CompareTo(r)
                    : String.Compare(text, right, StringComparison.OrdinalIgnoreCase);
                switch (c.Groups[2].Value)
                {
                    case "=": if (order != 0) return false; break;
                    case "<>":
                    case "!=": if (order == 0) return false; break;
                    case "<": if (order >= 0) return false; break;
                    case "<=": if (order > 0) return false; break;
                    case ">": if (order <= 0) return false; break;
                    case ">=": if (order < 0) return false; break;
                }
            }
            return true;
        }
    }

    public static class ManagementDateTimeConverter
    {
        /// <summary>
        /// Reads WMI's datetime text, yyyyMMddHHmmss.ffffff followed by the UTC offset in minutes
        /// (+060), as local time.
        /// </summary>
        public static DateTime ToDateTime(String dmtfDate)
        {
            DateTime clock = DateTime.ParseExact(dmtfDate.Substring(0, 21), "yyyyMMddHHmmss.ffffff", CultureInfo.InvariantCulture);
            int offset = Int32.Parse(dmtfDate.Substring(21), CultureInfo.InvariantCulture);
            return DateTime.SpecifyKind(clock.AddMinutes(-offset), DateTimeKind.Utc).ToLocalTime();
        }

        internal static String ToDmtf(DateTime date)
        {
            date = date.ToLocalTime();
            int offset = (int)TimeZoneInfo.Local.GetUtcOffset(date).TotalMinutes;
            return date.ToString("yyyyMMddHHmmss.ffffff", CultureInfo.InvariantCulture) + (offset < 0 ? "-" : "+") + Math.Abs(offset).ToString("000");
        }
    }

    /// <summary>
    /// The instances of the WMI classes, computed from this machine at each call.
    /// </summary>
    internal static class Machine
    {
        internal static IEnumerable<Dictionary<String, object>> Instances(String className)
        {
            // Win32_LogicalDisk cannot be searched here, only bound through ManagementObject.Get,
            // while WMI also lists its instances to a SELECT query.
            switch (className.ToLowerInvariant())
            {
                case "win32_computersystem":
                    return new Dictionary<String, object>[] { ComputerSystem() };
                case "win32_operatingsystem":
                    return new Dictionary<String, object>[] { OperatingSystem() };
                case "win32_ntlogevent":
                    return LogEvents();
            }
            throw new ManagementException("Invalid class");
        }

        private static String Read(String file)
        {
            return File.Exists(file) ? File.ReadAllText(file).Trim() : null;
        }

        /// <summary>
        /// A field of a "name: value" or "name=value" file, such as /proc/meminfo or /etc/os-release.
        /// </summary>
        private static String Field(String file, String name)
        {
            Match m = Regex.Match(Read(file) ?? "", "^" + name + "\\s*[:=]\\s*\"?(.*?)\"?\\s*$", RegexOptions.Multiline);
            return m.Success ? m.Groups[1].Value : null;
        }

        private static Dictionary<String, object> ComputerSystem()
        {
            String domain = Read("/proc/sys/kernel/domainname");
            Boolean partOfDomain = !String.IsNullOrEmpty(domain) && domain != "(none)";
            String arch;
            switch (RuntimeInformation.OSArchitecture)
            {
                case Architecture.X64: arch = "x64-based PC"; break;
                case Architecture.X86: arch = "X86-based PC"; break;
                case Architecture.Arm64: arch = "ARM64-based PC"; break;
                default: arch = "ARM-based PC"; break;
            }
            Dictionary<String, object> p = new Dictionary<String, object>();
            p["DomainRole"] = (ushort)(partOfDomain ? 1 : 0);
            p["PartOfDomain"] = partOfDomain;
            p["Manufacturer"] = Read("/sys/class/dmi/id/sys_vendor");
            p["Model"] = Read("/sys/class/dmi/id/product_name");
            p["SystemType"] = arch;
            p["TotalPhysicalMemory"] = UInt64.Parse(Field("/proc/meminfo", "MemTotal").Split(' ')[0]) * 1024;
            return p;
        }

        private static Dictionary<String, object> OperatingSystem()
        {
            String release = Read("/proc/sys/kernel/osrelease");
            double uptime = double.Parse(Read("/proc/uptime").Split(' ')[0], CultureInfo.InvariantCulture);
            String installed = File.Exists("/etc/machine-id") ? "/etc/machine-id" : "/";
            Dictionary<String, object> p = new Dictionary<String, object>();
            p["Caption"] = Field("/etc/os-release", "PRETTY_NAME");
            p["Version"] = Regex.Match(release, "^[0-9.]+").Value.TrimEnd('.');
            p["BuildNumber"] = release;
            p["BuildType"] = Read("/proc/sys/kernel/version");
            p["CSDVersion"] = null;
            p["InstallDate"] = ManagementDateTimeConverter.ToDmtf(File.GetLastWriteTime(installed));
            p["LastBootUpTime"] = ManagementDateTimeConverter.ToDmtf(DateTime.Now.AddSeconds(-uptime));
            p["SerialNumber"] = Read("/etc/machine-id");
            p["Status"] = "OK";
            return p;
        }

        private static IEnumerable<Dictionary<String, object>> LogEvents()
        {
            List<Dictionary<String, object>> events = new List<Dictionary<String, object>>();
            foreach (EventLog log in EventLog.GetEventLogs())
            {
                foreach (EventLogEntry entry in log.Entries)
                {
                    Dictionary<String, object> p = new Dictionary<String, object>();
                    p["LogFile"] = log.Log;
                    p["RecordNumber"] = (uint)entry.Index;
                    p["TimeGenerated"] = ManagementDateTimeConverter.ToDmtf(entry.TimeGenerated);
                    p["EventCode"] = (ushort)(entry.InstanceId & 0xFFFF);
                    p["SourceName"] = entry.Source;
                    p["EventType"] = (byte)(entry.EntryType == EventLogEntryType.Error ? 1 : entry.EntryType == EventLogEntryType.Warning ? 2 : 3);
                    p["Message"] = entry.Message;
                    events.Add(p);
                }
            }
            return events;
        }

        /// <summary>
        /// The folder a drive letter stands for: C is /, the others come from WMI_DRIVES.
        /// </summary>
        internal static String DriveFolder(String letter)
        {
            if (letter == "C")
            {
                return "/";
            }
            foreach (String pair in (Environment.GetEnvironmentVariable("WMI_DRIVES") ?? "").Split(';'))
            {
                String[] parts = pair.Split(new char[] { '=' }, 2);
                if (parts.Length == 2 && parts[0].Trim().TrimEnd(':').Equals(letter, StringComparison.OrdinalIgnoreCase))
                {
                    return parts[1].Trim();
                }
            }
            return null;
        }

        /// <summary>
        /// The mounted file system that holds the folder: the one with the longest mount point
        /// that the folder lies in.
        /// </summary>
        internal static DriveInfo FileSystemOf(String folder)
        {
            String full = Path.GetFullPath(folder).TrimEnd('/') + "/";
            DriveInfo best = null;
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                String root = drive.RootDirectory.FullName.TrimEnd('/') + "/";
                if (full.StartsWith(root, StringComparison.Ordinal) && (best == null || root.Length > best.RootDirectory.FullName.TrimEnd('/').Length + 1))
                {
                    best = drive;
                }
            }
            return best;
        }
    }
}
