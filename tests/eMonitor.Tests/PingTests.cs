/*
 * Checks the monitor's ping against the web service stub, reading each sent packet back from the
 * stub's record file and the results from the registry Ping key. Each test builds a monitor with
 * Scratch.Monitor and calls getSettings before it polls. The second test shows a refused account
 * coming back as Access Denied, after which getSettings returns false.
 */
using System;
using Microsoft.Win32;
using Xunit;

namespace eMonitor.Tests
{
    public class PingTests
    {
        [Fact]
        public void PingReachesTheServiceAndWritesBackPollAndStatus()
        {
            eMonLib.monitor mon = Scratch.Monitor();
            // Records returns packets oldest first, so the new packet is the one at index before.
            int before = Scratch.Records("Ping").Count;

            Assert.True(mon.getSettings());
            Assert.Equal(0, mon.PingPoll(true));

            var sent = Scratch.Records("Ping");
            Assert.Equal(before + 1, sent.Count);
            Assert.Equal("A100", sent[before]["accountId"]);
            Assert.Equal("L100", sent[before]["locationId"]);
            Assert.Equal(Environment.MachineName, sent[before]["machineName"]);
            using (RegistryKey ping = Scratch.Key("Ping"))
            {
                // The poll value of 45 is the one the stub hands back from its data file, which
                // SqlPollTests puts back to 45 after each change.
                Assert.EndsWith(" OK", (String)ping.GetValue("status"));
                Assert.Equal(45, (int)ping.GetValue("poll"));
            }
        }

        [Fact]
        public void RefusedAccountIsWrittenBackAndStopsTheNextCycle()
        {
            eMonLib.monitor mon = Scratch.Monitor();
            using (RegistryKey settings = Scratch.Key("Settings"))
            {
                // Written before getSettings so that the monitor reads A999 and loop 1; forcePoll
                // is set so that the cycle run by doPoll includes the ping whose last record is
                // checked below.
                settings.SetValue("accountId", "A999");
                settings.SetValue("loop", 1, RegistryValueKind.DWord);
            }
            using (RegistryKey ping = Scratch.Key("Ping"))
            {
                ping.SetValue("forcePoll", 1, RegistryValueKind.DWord);
            }

            Assert.True(mon.getSettings());
            mon.doPoll();

            Assert.Equal("A999", Scratch.Records("Ping")[Scratch.Records("Ping").Count - 1]["accountId"]);
            using (RegistryKey ping = Scratch.Key("Ping"))
            {
                Assert.EndsWith(" Access Denied", (String)ping.GetValue("status"));
            }
            // The refusal written back makes the next getSettings fail, which is what stops the
            // following cycle.
            Assert.False(mon.getSettings());
        }
    }
}
