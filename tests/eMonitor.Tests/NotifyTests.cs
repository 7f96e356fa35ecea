/*
 * OnStart and queueMessage queue Notify messages, and checkMessageQueue sends them in order.
 * OnShutdown sends its message at once, and a refused message stays queued until a later check
 * gets it through.
 */
using System;
using Microsoft.Win32;
using Xunit;

namespace eMonitor.Tests
{
    public class NotifyTests
    {
        [Fact]
        public void QueuedMessagesAreSentInOrderAndCleared()
        {
            eMonLib.monitor mon = Scratch.Monitor();
            Assert.True(mon.getSettings());
            // This sends anything already queued, so it stays out of the count taken below.
            mon.checkMessageQueue();
            mon.OnStart();
            mon.OnStop();
            mon.queueMessage("Second message", "Z200", 1);
            // The count is taken after OnStart, OnStop and queueMessage, so what follows comes
            // only from the queue: S100 first, then Z200.
            int before = Scratch.Records("Notify").Count;

            Assert.Equal(0, mon.checkMessageQueue());
            // The second check sends nothing, which shows the first one emptied the queue.
            Assert.Equal(0, mon.checkMessageQueue());

            var sent = Scratch.Records("Notify");
            Assert.Equal(before + 2, sent.Count);
            Assert.Equal("S100", sent[before]["id1"]);
            Assert.StartsWith("eMonitor Service Started", sent[before]["sMessage"]);
            Assert.Equal("Z200", sent[before + 1]["id1"]);
            Assert.Equal("Second message", sent[before + 1]["sMessage"]);
            Assert.Equal("1", sent[before + 1]["iAlertLevel"]);
        }

        [Fact]
        public void RefusedNotifyIsQueuedAndSentByTheNextQueueCheck()
        {
            eMonLib.monitor mon = Scratch.Monitor();
            Assert.True(mon.getSettings());
            mon.OnStart();
            mon.OnStop();
            mon.checkMessageQueue();
            using (RegistryKey settings = Scratch.Key("Settings"))
            {
                settings.SetValue("accountId", "A999");
            }
            Assert.True(mon.getSettings());
            int before = Scratch.Records("Notify").Count;

            // The stub records each packet before it answers, so the refused A999 attempt is
            // counted too.
            mon.OnShutdown();

            using (RegistryKey notify = Scratch.Key("Notify"))
            {
                Assert.EndsWith(" Access Denied", (String)notify.GetValue("status"));
            }
            using (RegistryKey settings = Scratch.Key("Settings"))
            {
                settings.SetValue("accountId", "A100");
            }
            Assert.True(mon.getSettings());
            // With A100 restored, the queued S102 goes out again and is accepted.
            Assert.Equal(0, mon.checkMessageQueue());

            var sent = Scratch.Records("Notify");
            Assert.Equal(before + 2, sent.Count);
            Assert.Equal("A999", sent[before]["accountId"]);
            Assert.Equal("A100", sent[before + 1]["accountId"]);
            Assert.Equal("S102", sent[before + 1]["id1"]);
            Assert.StartsWith("System Shutdown initiated", sent[before + 1]["sMessage"]);
        }
    }
}
