/*
 * Checks that getEventLogsToMonitor, run after getSettings, writes each entry it keeps from the
 * service's list as a registry key under EventLogsToMonitor\events\[log]\[id]\[source], holding
 * the DWORD flags Info, Warn and Error.
 */
using System;
using Microsoft.Win32;
using Xunit;

namespace eMonitor.Tests
{
    public class EventLogListTests
    {
        [Fact]
        public void ListIsWrittenUnderEventLogsToMonitorWithoutEntriesThatAreAllOff()
        {
            eMonLib.monitor mon = Scratch.Monitor();
            Assert.True(mon.getSettings());

            Assert.Equal(0, mon.getEventLogsToMonitor(true));

            using (RegistryKey entry = Registry.LocalMachine.OpenSubKey(@"Software\eMonitor\EventLogsToMonitor\events\Application\1000\eMonService"))
            {
                Assert.Equal(1, (int)entry.GetValue("Info"));
                Assert.Equal(1, (int)entry.GetValue("Warn"));
                Assert.Equal(1, (int)entry.GetValue("Error"));
            }
            // Entry 1001 must have no key at all, not a key whose flags are 0.
            Assert.Null(Registry.LocalMachine.OpenSubKey(@"Software\eMonitor\EventLogsToMonitor\events\Application\1001"));
        }
    }
}
