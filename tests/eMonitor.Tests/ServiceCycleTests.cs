/*
 * Runs whole service cycles through the monitor against the web service stub. The first test goes
 * through OnStart and OnStop, then checks that one doPoll sends a ping, file packets and an S100
 * notification, and moves loop from 0 to 1. The second starts a second stub on another port, has
 * the first stub hand back its address as newUrl, and checks that only the ping after that goes to
 * the new address.
 */
using System;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace eMonitor.Tests
{
    public class ServiceCycleTests
    {
        [Fact]
        public void FirstCycleAfterStartPollsEverything()
        {
            eMonLib.monitor mon = Scratch.Monitor();
            mon.OnStart();
            mon.OnStop();
            // Counts are taken before doPoll so that only packets from this cycle are compared.
            int pings = Scratch.Records("Ping").Count;
            int files = Scratch.Records("Files").Count;
            int notes = Scratch.Records("Notify").Count;

            Assert.True(mon.getSettings());
            mon.doPoll();

            Assert.Equal(pings + 1, Scratch.Records("Ping").Count);
            Assert.True(Scratch.Records("Files").Count > files);
            // GetRange keeps only the notifications sent in this cycle, so an S100 left by an
            // earlier test cannot satisfy the check.
            Assert.Contains(Scratch.Records("Notify").GetRange(notes, Scratch.Records("Notify").Count - notes), n => n["id1"] == "S100");
            using (RegistryKey settings = Scratch.Key("Settings"))
            {
                Assert.Equal(1, (int)settings.GetValue("loop"));
            }
        }

        [Fact]
        public void NewUrlFromPingIsUsedByTheNextCall()
        {
            String otherData = Path.Combine(Scratch.Dir, "moved.xml");
            String otherRecord = Path.Combine(Scratch.Dir, "moved-record.txt");
            // The moved stub gets a copy of the shared data file, so it answers as the first stub
            // does.
            File.Copy(Scratch.DataFile, otherData, true);
            int otherPort = Scratch.FreePort();
            eWebServiceStub.WebServiceStub moved = new eWebServiceStub.WebServiceStub(otherPort, otherData, otherRecord);
            moved.Start();
            eMonLib.monitor mon = Scratch.Monitor();
            Scratch.SetData("newUrl", "http://127.0.0.1:" + otherPort + "/eWebService.asmx");
            try
            {
                Assert.True(mon.getSettings());
                Assert.Equal(0, mon.PingPoll(true));
                // The first ping still goes to the old address; the moved stub's record file
                // exists only after it records a call.
                Assert.False(File.Exists(otherRecord));

                Assert.True(mon.getSettings());
                Assert.Equal(0, mon.PingPoll(true));

                // Records lines are tab separated with the call name second, so this match needs
                // accountId to be the first field after the call.
                Assert.Contains("\tPing\taccountId=A100", File.ReadAllText(otherRecord));
            }
            finally
            {
                // The data file is shared, so newUrl is cleared here or later pings in other tests
                // would be sent on to the moved stub.
                Scratch.SetData("newUrl", "");
                moved.Stop();
            }
        }
    }
}
