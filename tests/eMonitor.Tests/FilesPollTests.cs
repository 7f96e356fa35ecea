/*
 * Builds folders on the fly, runs FilesPoll on them and reads back the packet sent for each.
 * Selection writes the files and the FILES\[name] settings, and Poll loads the settings, polls and
 * picks that selection's record. The tests then check the counts, the alert level and the status
 * stored back in the registry.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Xunit;

namespace eMonitor.Tests
{
    public class FilesPollTests
    {
        /// <summary>
        /// A folder with a.log, b.log and c.txt, watched by FILES\[name] for files ending in .log.
        /// </summary>
        private static String Selection(String name, int warnNumber, int errorNumber)
        {
            String dir = Path.Combine(Scratch.Dir, name);
            Directory.CreateDirectory(dir);
            foreach (String file in new String[] { "a.log", "b.log", "c.txt" })
            {
                File.WriteAllText(Path.Combine(dir, file), file);
            }
            // warnNumber and errorNumber are compared with the count of matching files, which is
            // two in every test here.
            using (RegistryKey key = Scratch.Key(@"FILES\" + name))
            {
                key.SetValue("poll", 60, RegistryValueKind.DWord);
                key.SetValue("warnNumber", warnNumber, RegistryValueKind.DWord);
                key.SetValue("errorNumber", errorNumber, RegistryValueKind.DWord);
            }
            using (RegistryKey key = Scratch.Key(@"FILES\" + name + @"\selection\logs"))
            {
                key.SetValue("path", dir);
                key.SetValue("suffix", ".log");
            }
            return name;
        }

        private static System.Collections.Generic.Dictionary<String, String> Poll(String name)
        {
            eMonLib.monitor mon = Scratch.Monitor();
            Assert.True(mon.getSettings());
            Assert.Equal(0, mon.FilesPoll(true));
            // Last picks the newest record with this id1 and throws when the poll sent none, which
            // fails the test.
            return Scratch.Records("Files").Last(r => r["id1"] == name);
        }

        [Fact]
        public void FilesPollReportsTheMatchingFiles()
        {
            // Two .log files reach warnNumber 2 but not errorNumber 5, so alertLevel is 1.
            var sent = Poll(Selection("found", 2, 5));

            Assert.Equal("2", sent["fileCount"]);
            Assert.Equal("2", sent["errorCount"]);
            Assert.Equal("1", sent["alertLevel"]);
            Assert.Equal("OK", sent["status"]);
            Assert.Contains("a.log", sent["files"]);
            Assert.DoesNotContain("c.txt", sent["files"]);
            using (RegistryKey key = Scratch.Key(@"FILES\found"))
            {
                // Only the end of the registry status is checked, because it carries text before
                // the result.
                Assert.EndsWith(" OK", (String)key.GetValue("status"));
            }
        }

        [Theory]
        [InlineData("belowwarn", 3, 5, "0")]
        [InlineData("aterror", 1, 2, "2")]
        public void WarnAndErrorNumbersSetTheAlertLevel(String name, int warnNumber, int errorNumber, String alertLevel)
        {
            // With two files, warnNumber 3 is not reached, which gives 0, and errorNumber 2 is
            // reached exactly, which gives 2, so an equal count already counts as reached.
            Assert.Equal(alertLevel, Poll(Selection(name, warnNumber, errorNumber))["alertLevel"]);
        }
    }
}
