/*
 * Tests the system, drive and event log polls on a Linux machine, comparing each sent packet with
 * what the machine reports itself: /proc/meminfo, /proc/uptime, /etc/os-release, the root file
 * system and the local event log that Scratch sets up. Status is read back from the System and
 * Drives registry keys. The change-poll test maps a drive letter through WMI_DRIVES and changes
 * changePercent between polls.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using Xunit;

namespace eMonitor.Tests
{
    public class WmiPollTests
    {
        [Fact]
        public void SystemPollSendsWhatThisMachineTells()
        {
            eMonLib.monitor mon = Scratch.Monitor();
            Assert.True(mon.getSettings());

            Assert.Equal(0, mon.SystemPoll(true));

            var sent = Scratch.Records("SystemInfo").Last();
            // MemTotal is in kB and the packet is in MB by integer division: 16384000 kB gives
            // 16000.
            long memTotalKb = long.Parse(Regex.Match(File.ReadAllText("/proc/meminfo"), @"MemTotal:\s+(\d+)").Groups[1].Value);
            Assert.Equal((memTotalKb / 1024).ToString(), sent["totalPhysicalMemory"]);
            Assert.Equal(Environment.ProcessorCount.ToString(), sent["processorCount"]);
            double uptime = double.Parse(File.ReadAllText("/proc/uptime").Split(' ')[0], System.Globalization.CultureInfo.InvariantCulture);
            // Boot time is now minus the uptime in seconds, allowing 60 seconds either way.
            Assert.InRange(DateTime.Parse(sent["lastBootTime"]), DateTime.Now.AddSeconds(-uptime - 60), DateTime.Now.AddSeconds(-uptime + 60));
            Assert.Contains(sent["osCaption"], File.ReadAllText("/etc/os-release"));
            using (RegistryKey key = Scratch.Key("System"))
            {
                Assert.EndsWith(" OK", (String)key.GetValue("status"));
            }
        }

        [Fact]
        public void DrivePollSendsTheRootFileSystemAndFlagsAnUnmappedLetter()
        {
            eMonLib.monitor mon = Scratch.Monitor();
            // Creates an empty key for drive q, which has no mapping, so the poll writes an error
            // status for it.
            Scratch.Key(@"Drives\q").Close();
            Assert.True(mon.getSettings());

            Assert.Equal(0, mon.DrivePoll(true));

            // The root file system is reported as drive C:.
            var sent = Scratch.Records("DriveInfo").Last(r => r["driveId"] == "C:");
            DriveInfo root = new DriveInfo("/");
            Assert.Equal(root.TotalSize.ToString(), sent["size"]);
            // Works percentFull out again from the sent free space. Math.Round on a decimal rounds
            // halves to even: size 100 and free 25 give 75.
            Assert.Equal(((int)Math.Round(100m * (root.TotalSize - decimal.Parse(sent["free"])) / root.TotalSize)).ToString(), sent["percentFull"]);
            using (RegistryKey key = Scratch.Key(@"Drives\q"))
            {
                Assert.EndsWith(" ERROR no Data found for drive q:", (String)key.GetValue("status"));
            }
        }

        [Fact]
        public void ChangePollSendsADriveOnlyWhenItMovedByChangePercent()
        {
            // Maps drive T to the scratch folder for the rest of the process.
            Environment.SetEnvironmentVariable("WMI_DRIVES", "T=" + Scratch.Dir);
            using (RegistryKey key = Scratch.Key(@"Drives\t"))
            {
                key.SetValue("poll", 0, RegistryValueKind.DWord);
                key.SetValue("changePoll", 1, RegistryValueKind.DWord);
            }
            eMonLib.monitor mon = Scratch.Monitor();
            // The stub's poll 0 keeps the drive due; finally puts 45 back.
            Scratch.SetData("poll", "0");
            try
            {
                Assert.True(mon.getSettings());
                Assert.Equal(0, mon.DrivePoll(true));
                int sent = Scratch.Records("DriveInfo").Count(r => r["driveId"] == "T:");

                // With changePercent 100 the drive has not moved enough, so no new T: packet is
                // sent.
                Scratch.Key(@"Drives\t").SetValue("changePercent", 100, RegistryValueKind.DWord);
                mon.DrivePoll(false);
                Assert.Equal(sent, Scratch.Records("DriveInfo").Count(r => r["driveId"] == "T:"));

                // With changePercent 0 any reading counts as a change, so one more packet is sent.
                Scratch.Key(@"Drives\t").SetValue("changePercent", 0, RegistryValueKind.DWord);
                mon.DrivePoll(false);
                Assert.Equal(sent + 1, Scratch.Records("DriveInfo").Count(r => r["driveId"] == "T:"));
            }
            finally
            {
                Scratch.SetData("poll", "45");
            }
        }

        [Fact]
        public void EventLogEntryIsNotifiedOnceForAWatchedLogIdAndSource()
        {
            eMonLib.monitor mon = Scratch.Monitor();
            Assert.True(mon.getSettings());
            // The watched logs are loaded before the entry is written.
            Assert.Equal(0, mon.getEventLogsToMonitor(true));
            // The Guid keeps entries from earlier runs from matching this text.
            String text = "Disk on fire " + Guid.NewGuid();
            EventLog.WriteEntry("eMonService", text, EventLogEntryType.Error, 1000);

            Assert.Equal(0, mon.EventLogPoll(true));
            // The second poll must not notify the same entry again, which Assert.Single checks.
            mon.EventLogPoll(true);

            var sent = Scratch.Records("Notify").Where(r => r["sMessage"].Contains(text)).ToList();
            Assert.Single(sent);
            // id1 is E followed by the event id 1000 written above.
            Assert.Equal("E1000", sent[0]["id1"]);
            Assert.Equal("2", sent[0]["iAlertLevel"]);
        }
    }
}
