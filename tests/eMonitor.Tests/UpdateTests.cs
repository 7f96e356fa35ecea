/*
 * Tests the monitor's client update. Check offers a file as eMonLib.dll from an updates folder,
 * with an optional published MD5, runs ClientUpdate and then removes the folder. A download is
 * left in the test base directory as new.eMonLib.dll, or as bad.eMonLib.dll when the checksum does
 * not match. The last test runs clientUpdate.exe under mono in a folder whose service image path
 * points nowhere, and checks that the saved files are put back.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Xunit;

namespace eMonitor.Tests
{
    public class UpdateTests
    {
        /// <summary>
        /// ClientUpdate writes new.eMonLib.dll and bad.eMonLib.dll here.
        /// </summary>
        private static readonly String Here = AppDomain.CurrentDomain.BaseDirectory;
        private static readonly String Updates = Path.Combine(Scratch.Dir, "updates");

        /// <summary>
        /// Offers the given file as the stand-in's eMonLib.dll, runs a check for updates, and
        /// clears the offer again.
        /// </summary>
        private static int Check(String offered, String publishedChecksum)
        {
            eMonLib.monitor mon = Scratch.Monitor();
            Assert.True(mon.getSettings());
            // Results from an earlier test are deleted first, since each test checks whether these
            // files exist; File.Delete does not throw for a missing file.
            foreach (String stale in new String[] { "new.eMonLib.dll", "bad.eMonLib.dll" })
            {
                File.Delete(Path.Combine(Here, stale));
            }
            Directory.CreateDirectory(Updates);
            File.Copy(offered, Path.Combine(Updates, "eMonLib.dll"), true);
            // null publishes no checksum file at all.
            if (publishedChecksum != null)
            {
                File.WriteAllText(Path.Combine(Updates, "eMonLib.dll.md5"), publishedChecksum);
            }
            try
            {
                return mon.ClientUpdate(true, false);
            }
            finally
            {
                // Removed in finally so that the next Check starts with an empty offer.
                Directory.Delete(Updates, true);
            }
        }

        [Fact]
        public void CheckWithNothingNewerInstallsNothing()
        {
            // Offering the running eMonLib.dll itself means nothing newer is on offer, so nothing
            // is downloaded.
            Assert.Equal(0, Check(Path.Combine(Here, "eMonLib.dll"), null));

            var asked = Scratch.Records("ClientUpdate").Last(r => r["file"] == "eMonLib.dll");
            // The request carries the major file version of the local eMonLib.dll.
            Assert.Equal(FileVersionInfo.GetVersionInfo(Path.Combine(Here, "eMonLib.dll")).FileMajorPart.ToString(), asked["iVersionMajor"]);
            Assert.False(File.Exists(Path.Combine(Here, "new.eMonLib.dll")));
        }

        [Fact]
        public void NewerEMonLibIsDownloadedAsNewEMonLib()
        {
            // The test counts on this assembly being taken as newer than the local eMonLib.dll.
            String newer = Path.Combine(Here, "xunit.core.dll");

            Check(newer, null);

            Assert.Equal(File.ReadAllBytes(newer), File.ReadAllBytes(Path.Combine(Here, "new.eMonLib.dll")));
        }

        [Fact]
        public void ChecksumMismatchLeavesBadFile()
        {
            String newer = Path.Combine(Here, "xunit.core.dll");

            // A published checksum that does not match the MD5 of the offered file.
            Check(newer, "00000000000000000000000000000000");

            Assert.False(File.Exists(Path.Combine(Here, "new.eMonLib.dll")));
            // The rejected download is kept byte for byte under the bad name.
            Assert.Equal(File.ReadAllBytes(newer), File.ReadAllBytes(Path.Combine(Here, "bad.eMonLib.dll")));
        }

        [Fact]
        public void ClientUpdatePutsTheSavedFileBackWhenTheServiceDoesNotStart()
        {
            String bin = Here;
            // The base directory ends with a separator; without TrimEnd, GetDirectoryName would
            // return the same folder and the walk up to eMonitor.slnx would not move.
            while (!File.Exists(Path.Combine(bin, "eMonitor.slnx")))
            {
                bin = Path.GetDirectoryName(bin.TrimEnd('/'));
            }
            bin = Path.Combine(bin, "bin");
            String folder = Path.Combine(Scratch.Dir, "installed");
            Directory.CreateDirectory(folder);
            foreach (String file in new String[] { "clientUpdate.exe", "ScmStub.dll" })
            {
                File.Copy(Path.Combine(bin, file), Path.Combine(folder, file));
            }
            // Each file holds its own marker text, so the asserts can tell which copy ends up
            // under which name.
            File.WriteAllText(Path.Combine(folder, "eMonLib.dll"), "old");
            File.WriteAllText(Path.Combine(folder, "new.eMonLib.dll"), "new");
            File.WriteAllText(Path.Combine(folder, "eMonSvc.exe"), "current");
            File.WriteAllText(Path.Combine(folder, "save.eMonSvc.exe"), "from an earlier update");
            using (RegistryKey service = Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Services\eMonitor"))
            {
                // The image path points into a folder that does not exist, so the service cannot
                // start and the update has to be rolled back.
                service.SetValue("ImagePath", Path.Combine(folder, "missing", "eMonSvc.exe"));
            }

            Process run = Process.Start(new ProcessStartInfo("mono", Path.Combine(folder, "clientUpdate.exe")) { UseShellExecute = false });
            // Waits at most 120000 ms, two minutes, for the updater to exit.
            Assert.True(run.WaitForExit(120000));

            String log = File.ReadAllText(Path.Combine(folder, "emonsrvc.log"));
            Assert.Contains("eMonLib.dll new file copied over.", log);
            Assert.Contains("eMonLib.dll Restored", log);
            // After the rollback the old eMonLib.dll is back, eMonSvc.exe keeps its current
            // contents and the new file is gone.
            Assert.Equal("old", File.ReadAllText(Path.Combine(folder, "eMonLib.dll")));
            Assert.Equal("current", File.ReadAllText(Path.Combine(folder, "eMonSvc.exe")));
            Assert.False(File.Exists(Path.Combine(folder, "new.eMonLib.dll")));
        }
    }
}
