/*
 * Tests the SQL Server and BUEX polls against the SQL Server stub on Scratch.SqlPort, reading what
 * was sent from the web service stub's record file. Full polls check the fields of the newest
 * packet for an instance, database, job or backup job. The change-poll tests go through
 * ChangePollTwice: it makes the listed keys due, runs two change polls on one monitor with a
 * change between them, and counts the packets of the changing item. That item is listed after one
 * that stays the same, so a count of 2 shows the poll went on past the unchanged item both times.
 * Each test puts back the registry keys and data values it changes.
 */
using System;
using System.Linq;
using System.Xml;
using Microsoft.Win32;
using Xunit;

namespace eMonitor.Tests
{
    public class SqlPollTests
    {
        /// <summary>
        /// Every test begins from loaded settings, so a getSettings failure shows up here and not
        /// as a later missing packet.
        /// </summary>
        private static eMonLib.monitor Monitor()
        {
            eMonLib.monitor mon = Scratch.Monitor();
            Assert.True(mon.getSettings());
            return mon;
        }

        /// <summary>
        /// Two change polls on one new monitor (its loop is 0, so keys with poll 0 and changePoll 1
        /// are due for a change poll, and the stand-in hands back the same), with change made
        /// between them. Returns how many packets of call were sent for the changing item.
        /// </summary>
        private static int ChangePollTwice(Func<eMonLib.monitor, int> poll, Action change, String call, String field, String changing, params String[] keys)
        {
            // Both the registry keys and the stub's answer get poll 0 and changePoll 1, so the
            // items are due for a change poll on both polls.
            foreach (String key in keys)
            {
                using (RegistryKey due = Scratch.Key(key))
                {
                    due.SetValue("poll", 0, RegistryValueKind.DWord);
                    due.SetValue("changePoll", 1, RegistryValueKind.DWord);
                }
            }
            // The data file is shared by every test, so finally sets it back to 45 and 5.
            Scratch.SetData("poll", "0");
            Scratch.SetData("changePoll", "1");
            try
            {
                eMonLib.monitor mon = Monitor();
                int before = Scratch.Records(call).Count(r => r[field] == changing);
                poll(mon);
                change();
                poll(mon);
                // For example, 3 matching packets before and 5 after give 2: one from each poll.
                return Scratch.Records(call).Count(r => r[field] == changing) - before;
            }
            finally
            {
                Scratch.SetData("poll", "45");
                Scratch.SetData("changePoll", "5");
            }
        }

        [Fact]
        public void SqlInfoPollSendsServerPropertiesAndDatabases()
        {
            Assert.Equal(0, Monitor().SqlInfoPoll(true));

            // Last() is the newest SqlInfo_V2 packet, the one this poll sent.
            var sent = Scratch.Records("SqlInfo_V2").Last();
            Assert.Equal("OK", sent["status"]);
            Assert.Equal("15.0.2000.5", sent["productVersion"]);
            Assert.Equal("True", sent["fullTextInstalled"]);
            Assert.Equal("0", sent["numberOfLicenses"]);
            Assert.Equal("SQLSTUB", sent["serverName"]);
            // The password set by Scratch.Monitor must not appear in the connection string that is
            // sent.
            Assert.DoesNotContain("emon-secret", sent["connectionString"]);
            // The expected text holds literal backslash-t and backslash-n pairs, not tab and
            // newline characters, one row per database, master first.
            Assert.Equal("1\\tmaster\\t150\\tSIMPLE\\t6.25\\t2.00\\n5\\tSalesDB\\t150\\tFULL\\t1024.50\\t256.00\\n", sent["dbinfo"]);
        }

        [Fact]
        public void WrongPasswordIsReportedAsInvalidLogin()
        {
            eMonLib.monitor mon = Monitor();
            // Set after getSettings, so the Invalid Login status shows that the poll uses the new
            // password. Scratch.Monitor writes the password back for later tests.
            Scratch.Key(@"SQL\mssqlserver").SetValue("password", "wrong");

            mon.SqlInfoPoll(true);

            Assert.Equal("Invalid Login", Scratch.Records("SqlInfo_V2").Last()["status"]);
        }

        [Fact]
        public void ChangePollGoesOnPastAnUnchangedInstance()
        {
            // A second instance on the same SQL stub, with an explicit login, that the change
            // makes fail.
            using (RegistryKey express = Scratch.Key(@"SQL\sqlexpress"))
            {
                express.SetValue("connectionString", "127.0.0.1," + Scratch.SqlPort);
                express.SetValue("login", "emon");
                express.SetValue("password", "emon-secret");
            }
            try
            {
                Assert.Equal(2, ChangePollTwice(mon => mon.SqlInfoPoll(false), () => Scratch.Key(@"SQL\sqlexpress").SetValue("password", "wrong"),
                    "SqlInfo_V2", "id1", "sqlexpress", @"SQL\mssqlserver\Info", @"SQL\sqlexpress\Info"));
            }
            finally
            {
                // Removed so that later polls see only the mssqlserver instance.
                Registry.LocalMachine.DeleteSubKeyTree(@"Software\eMonitor\SQL\sqlexpress");
            }
        }

        [Fact]
        public void SqlDbPollSendsTheLatestBackupsAndRecoveryModel()
        {
            Assert.Equal(0, Monitor().SqlDbPoll(true));

            // The stub lists the database as SalesDB; the packet's dbName is matched in lower
            // case.
            var sent = Scratch.Records("SqlDb").Last(r => r["dbName"] == "salesdb");
            Assert.Equal("ONLINE", sent["status"]);
            Assert.Equal("FULL", sent["recoveryMode"]);
            Assert.Equal("2026-12-13T22:10:00", sent["dtDbBackup"]);
            Assert.Equal("2026-12-14T06:00:00", sent["dtLogBackup"]);
        }

        /// <summary>
        /// A database backed up 3 days ago against a daily maxTime: 3 missed backups when every day
        /// of the schedule is on, 1 when the two days before today are off (adjustMaxTime adds them).
        /// </summary>
        [Theory]
        [InlineData("archive0", 0, "3")]
        [InlineData("archive2", 2, "1")]
        public void MissedBackupsCountAgainstTheSchedule(String database, int daysOff, String missed)
        {
            // Adds a database whose only full backup finished three days and ten minutes ago; the
            // extra minutes keep it past three whole days. The SQL stub reads this file, and each
            // case uses its own database name.
            XmlDocument data = new XmlDocument();
            data.Load(Scratch.SqlDataFile);
            XmlElement db = data.CreateElement("database");
            db.SetAttribute("name", database);
            db.SetAttribute("status", "ONLINE");
            db.SetAttribute("recovery", "SIMPLE");
            data.DocumentElement.AppendChild(db);
            XmlElement backup = data.CreateElement("backup");
            backup.SetAttribute("database", database);
            backup.SetAttribute("type", "D");
            backup.SetAttribute("finish", DateTime.Now.AddDays(-3).AddMinutes(-10).ToString("s"));
            data.DocumentElement.AppendChild(backup);
            data.Save(Scratch.SqlDataFile);
            String key = @"SQL\mssqlserver\DB\" + database;
            Scratch.Key(key).SetValue("poll", 60, RegistryValueKind.DWord);
            using (RegistryKey rule = Scratch.Key(key + @"\backup"))
            {
                rule.SetValue("disabled", 0, RegistryValueKind.DWord);
                // 1440 minutes is one day, so one backup is expected per scheduled day.
                rule.SetValue("maxTime", 1440, RegistryValueKind.DWord);
            }
            using (RegistryKey schedule = Scratch.Key(key + @"\backup\schedule"))
            {
                schedule.SetValue("disabled", 0, RegistryValueKind.DWord);
                // The end time 23:59 keeps the whole of each scheduled day inside the window.
                schedule.SetValue("endHour", 23, RegistryValueKind.DWord);
                schedule.SetValue("endMin", 59, RegistryValueKind.DWord);
                for (int day = 0; day < 7; day++)
                {
                    // day 0 is today; days 1 to daysOff are switched off. The value names are the
                    // first three letters of the day name, as in Mon. With daysOff 2, yesterday
                    // and the day before are off.
                    schedule.SetValue(DateTime.Now.AddDays(-day).DayOfWeek.ToString().Substring(0, 3), day >= 1 && day <= daysOff ? 0 : 1, RegistryValueKind.DWord);
                }
            }

            Assert.Equal(0, Monitor().SqlDbPoll(true));

            Assert.Equal(missed, Scratch.Records("SqlDb").Last(r => r["dbName"] == database)["missedBackups"]);
        }

        [Fact]
        public void ChangePollGoesOnPastAnUnchangedDatabase()
        {
            try
            {
                // Lowering salesdb's backup maxTime is the change; master is the database that
                // stays the same.
                Assert.Equal(2, ChangePollTwice(mon => mon.SqlDbPoll(false), () => Scratch.Key(@"SQL\mssqlserver\DB\salesdb\backup").SetValue("maxTime", 60, RegistryValueKind.DWord),
                    "SqlDb", "dbName", "salesdb", @"SQL\mssqlserver\DB\master", @"SQL\mssqlserver\DB\salesdb"));
            }
            finally
            {
                // Puts maxTime back to its one-day value and removes the master key, so later
                // tests see only salesdb.
                Scratch.Key(@"SQL\mssqlserver\DB\salesdb\backup").SetValue("maxTime", 1440, RegistryValueKind.DWord);
                Registry.LocalMachine.DeleteSubKeyTree(@"Software\eMonitor\SQL\mssqlserver\DB\master");
            }
        }

        [Fact]
        public void SqlJobPollSendsTheJobAndItsLastSuccessfulRun()
        {
            Assert.Equal(0, Monitor().SqlJobPoll(true));

            var sent = Scratch.Records("SqlJob").Last(r => r["jobName"] == "nightly backup");
            Assert.Equal("OK", sent["status"]);
            Assert.Equal("Full backup of SalesDB", sent["jobDescription"]);
            Assert.Equal("2026-12-13T22:10:00", sent["dtJobLastRun"]);
            // The run duration is sent as hours, minutes and seconds.
            Assert.Equal("00:16:15", sent["runDuration"]);
            Assert.Equal("2026-12-14T22:10:00", sent["dtNextRun"]);
            Assert.Equal("4", sent["iVersionNumber"]);
        }

        /// <summary>
        /// With a pool of one connection, the second poll waits for the first poll's connection.
        /// </summary>
        [Fact]
        public void SqlJobPollGivesItsConnectionBack()
        {
            eMonLib.monitor mon = Monitor();
            // Set after getSettings, on a pool of one connection: the second poll returns 0 only
            // if the first gave its connection back.
            Scratch.Key(@"SQL\mssqlserver").SetValue("connectionString", "127.0.0.1," + Scratch.SqlPort + ";Max Pool Size=1");

            Assert.Equal(0, mon.SqlJobPoll(true));
            Assert.Equal(0, mon.SqlJobPoll(true));
        }

        [Fact]
        public void ChangePollGoesOnPastAnUnchangedJob()
        {
            try
            {
                // Lowering the nightly backup job's maxTime is the change; daily check is the job
                // that stays the same.
                Assert.Equal(2, ChangePollTwice(mon => mon.SqlJobPoll(false), () => Scratch.Key(@"SQL\mssqlserver\Jobs\nightly backup\job").SetValue("maxTime", 60, RegistryValueKind.DWord),
                    "SqlJob", "jobName", "nightly backup", @"SQL\mssqlserver\Jobs\daily check", @"SQL\mssqlserver\Jobs\nightly backup"));
            }
            finally
            {
                Scratch.Key(@"SQL\mssqlserver\Jobs\nightly backup\job").SetValue("maxTime", 1440, RegistryValueKind.DWord);
                Registry.LocalMachine.DeleteSubKeyTree(@"Software\eMonitor\SQL\mssqlserver\Jobs\daily check");
            }
        }

        [Fact]
        public void BuexPollSendsTheLatestJobSummary()
        {
            Assert.Equal(0, Monitor().BuexPoll(true));

            var sent = Scratch.Records("BuexPoll").Last();
            Assert.Equal("OK", sent["status"]);
            Assert.Equal("Daily Full", sent["jobName"]);
            // The byte count is beyond the int range, so it has to go through as a 64-bit value.
            Assert.Equal("53687091200", sent["lSizeinBytes"]);
            Assert.Equal("184220", sent["lNumFiles"]);
            Assert.Equal("3", sent["iSkippedFiles"]);
            Assert.Equal("12", sent["iInUseFiles"]);
            Assert.Equal("13", sent["dVersion"]);
            Assert.Equal("10", sent["iAlertSkipped"]);
        }

        [Fact]
        public void ChangePollGoesOnPastAnUnchangedBackupJob()
        {
            XmlDocument data = new XmlDocument();
            data.Load(Scratch.SqlDataFile);
            // Clones the first buexjob element as a second job, Weekly Full, with the same values.
            XmlElement weekly = (XmlElement)data.DocumentElement.SelectSingleNode("buexjob").CloneNode(true);
            weekly.SetAttribute("name", "Weekly Full");
            data.DocumentElement.AppendChild(weekly);
            data.Save(Scratch.SqlDataFile);
            // Creates the job's settings key, closed at once, so the job has registry settings
            // before the polls.
            Scratch.Key(@"BUEX\JOBS\weekly full\settings").Close();
            try
            {
                // Raising skippedFiles for weekly full is the change; daily full is the job that
                // stays the same.
                Assert.Equal(2, ChangePollTwice(mon => mon.BuexPoll(false), () => Scratch.Key(@"BUEX\JOBS\weekly full\settings").SetValue("skippedFiles", 20, RegistryValueKind.DWord),
                    "BuexPoll", "id1", "weekly full", @"BUEX\JOBS\daily full", @"BUEX\JOBS\weekly full"));
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(@"Software\eMonitor\BUEX\JOBS\weekly full");
            }
        }
    }
}
