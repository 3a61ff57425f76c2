/*
 * Exercises the shared dashboard host through its remote interface. Each test either checks the
 * server's replies directly or waits for events on an Observer it registers. All tests share one
 * host and one inventory file. Tests that add disks end with Host.Inventory(), which restores the
 * default disks 1–4 and 6, and they wait for the matching removal event. Most operations need the
 * drive to be selected first, so tests call SetSelectedDevice before acting on it.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Reflection;
using Gartelix.Common;
using Gartelix.Dashboard.Remote.Domain_Model;
using Xunit;

namespace Gartelix.Tests.Dashboard
{
    public class DashboardTests
    {
        private static readonly string D1 = Host.Drive(1), D2 = Host.Drive(2), D3 = Host.Drive(3);

        [Fact]
        public void ListsTheInventoryDrivesAndSelectsOne()
        {
            List<DiskInfo> disks = Host.Server.GetAllExternalDrives();
            DiskInfo d1 = disks.Find(d => d.ID == D1);
            Assert.Equal("GX1 (E:)", d1.ToString());
            // Disk 1 has 900 free of 1000, so 100 bytes are used.
            Assert.Equal(100.0, d1.GetUsedSpace());
            Assert.Contains(disks, d => d.ID == Host.Drive(4));
            Assert.True(Host.Server.SetSelectedDevice(D1));
            Assert.False(Host.Server.SetSelectedDevice(@"\\.\PHYSICALDRIVE77"));
        }

        [Fact]
        public void SwitchesTheLedAndReadsItBack()
        {
            bool on = false;
            Host.Server.SetSelectedDevice(D1);
            Assert.True(Host.Server.SetLedState(true, D1));
            Assert.True(Host.Server.GetLedState(ref on, D1) && on);
            Assert.True(Host.Server.SetLedState(false, D1));
            Assert.True(Host.Server.GetLedState(ref on, D1) && !on);
            Assert.False(Host.Server.SetLedState(true, "nope"));
            Assert.False(Host.Server.GetLedState(ref on, "nope"));
            Assert.False(Host.Server.SetSelectedDevice(@"\\.\PHYSICALDRIVE77")); // leaves no drive selected
            // This fails even though D1 exists, because the failed selection above left no drive
            // selected and LED calls act only on the selected drive.
            Assert.False(Host.Server.SetLedState(true, D1));
        }

        [Fact]
        public void CapacityLedsFollowTheFillBands()
        {
            // The default disks are filled 10, 40, 60 and 90 %, which should light 1, 2, 3 and 4
            // capacity LEDs.
            Assert.Equal(new[] { 1, 2, 3, 4 }, Enumerable.Range(1, 4).Select(n => Host.Find(Host.Drive(n)).CapacityLedsOnCount));
            bool on = false;
            Host.Server.SetSelectedDevice(D3);
            Assert.True(Host.Server.SetCapacityLedState(true, D3, 60));
            Assert.True(Host.Server.GetCapacityLedState(ref on, D3) && on);
            Assert.False(Host.Server.SetCapacityLedState(true, "nope", 60));
        }

        [Fact]
        public void PowerStateIsSetReadCachedAndUnavailableForUnknownDisks()
        {
            Host.Server.SetSelectedDevice(D2);
            Assert.True(Host.Server.SetPowerState(DiskPowerState.MINUTES_10, D2));
            Assert.Equal(DiskPowerState.MINUTES_10, Host.Server.GetPowerState(D2));
            // The cached DiskInfo from the drive list must show the value just set, not only
            // GetPowerState.
            Assert.Equal(DiskPowerState.MINUTES_10, Host.Find(D2).PowerState);
            // Every fixture disk declares SpinDown='900', and the default is expected to read back
            // as MINUTES_15 regardless of the value set above.
            Assert.Equal(DiskPowerState.MINUTES_15, Host.Server.GetPowerStateDefault(D2));
            Assert.False(Host.Server.SetPowerState(DiskPowerState.MINUTES_5, "nope"));
            Assert.Equal(DiskPowerState.UNAVAILABLE, Host.Server.GetPowerState("nope"));
        }

        [Fact]
        public void DriveTestReportsProgressToObserversUntil100()
        {
            using (Observer o = new Observer("test"))
            {
                Host.Server.SetSelectedDevice(D1);
                Assert.True(Host.Server.TestDrive(D1));
                // This waits for the final report. The check for the midpoint report below does
                // not wait, so it relies on that report arriving before the final one.
                Assert.True(o.Got("progress 100 2"));
                Assert.Contains("progress 50 1", o.Events);
                Assert.False(Host.Server.TestDrive("nope"));
            }
        }

        [Fact]
        public void ObserversAreHeldOncePerSubscriberIDAndRemoved()
        {
            Dictionary<string, StringDictionary> first = new Dictionary<string, StringDictionary> { { "a", null } };
            Dictionary<string, StringDictionary> second = new Dictionary<string, StringDictionary> { { "b", null } };
            // Both observers share SubscriberID "same", so the second replaces the first, and only
            // its mapped drive "b" is returned.
            using (new Observer("same", first))
            using (Observer o = new Observer("same", second))
            {
                Assert.Equal(new[] { "b" }, Host.Server.GetAllMappedDrives().Keys);
                // Removal goes by subscriber ID, so no observer is left. The outer using later
                // removes an ID that is already gone.
                o.Dispose();
                Assert.Empty(Host.Server.GetAllMappedDrives());
            }
        }

        [Fact]
        public void MappedDrivesComeFromTheFirstObserverThatAnswers()
        {
            StringDictionary share = new StringDictionary { { "UNC", @"\\127.0.0.1\share" } };
            // This observer throws when asked for mapped drives, so the answer must come from the
            // next one.
            using (new Observer("no session"))
            using (new Observer("session", new Dictionary<string, StringDictionary> { { "Z:", share } }))
            {
                Assert.Equal(@"\\127.0.0.1\share", Host.Server.GetAllMappedDrives()["Z:"]["UNC"]);
            }
        }

        [Fact]
        public void InventoryChangesReachObservers()
        {
            using (Observer o = new Observer("inventory"))
            {
                // Disk 8 has 500 free of 1000, which is 50 % used and falls in the two-LED band
                // checked below.
                Host.Inventory(900, Host.Disk(8, 'K', 500));
                Assert.True(o.Got("inserted " + Host.Drive(8)));
                // Waiting for two periodic updates makes sure a full refresh has run after the
                // insertion before the LED count is read.
                Assert.True(o.Got("periodic", 2));
                Assert.Equal(2, Host.Find(Host.Drive(8)).CapacityLedsOnCount);
                Host.Inventory();
                Assert.True(o.Got("removed " + Host.Drive(8)));
                Assert.Null(Host.Find(Host.Drive(8)));
            }
        }

        /// <summary>A drive found again under a new number keeps its PnP ID, which the notifier already holds.</summary>
        [Fact]
        public void DriveInsertedWithAKnownPnPIDReachesObservers()
        {
            using (Observer o = new Observer("known pnp"))
            {
                // Disk 10 is given disk 1's PnP ID while disk 1 stays in the inventory.
                Host.Inventory(900, Host.Disk(10, 'N', 500).Replace(@"USB\10", @"USB\1"));
                Assert.True(o.Got("inserted " + Host.Drive(10)));
                Assert.True(o.Got("periodic", 2));
                Host.Inventory();
                Assert.True(o.Got("removed " + Host.Drive(10)));
                // Removing disk 10 must not take disk 1, which shares its PnP ID, out of the list.
                Assert.NotNull(Host.Find(D1));
            }
        }

        [Fact]
        public void ObserversAreNotifiedPastOneThatHasGoneAway()
        {
            using (Observer gone = new Observer("gone"))
            using (Observer o = new Observer("stays"))
            {
                // From here on the gone observer throws on every notification, yet the other
                // observer must still receive each event.
                gone.Gone = true;
                Host.Inventory(900, Host.Disk(11, 'O', 500));
                Assert.True(o.Got("inserted " + Host.Drive(11)));
                Assert.True(o.Got("periodic", 2));
                Host.Inventory();
                Assert.True(o.Got("removed " + Host.Drive(11)));
            }
        }

        /// <summary>Logical drives come from DriveInfo: the notifier forgets a mount, which its next look finds.</summary>
        [Fact]
        public void LogicalDiskInsertedReachesObservers()
        {
            using (Observer o = new Observer("logical"))
            {
                // Runs in the host's domain, because the notifier instance the host uses lives
                // there.
                Host.Domain.DoCallBack(ForgetFirstDrive);
                // Both domains run on the same machine, so this domain's first drive is the one
                // the notifier forgot. Device and drive letter are expected to be that same
                // letter.
                char letter = DriveInfo.GetDrives()[0].Name[0];
                Assert.True(o.Got("logical " + letter + letter));
            }
        }

        private static void ForgetFirstDrive()
        {
            // drivesLookup is a private field holding the drive names the notifier has already
            // seen. Removing one makes its next scan report that drive as newly inserted.
            object lookup = typeof(LogicalDriveNotifier).GetField("drivesLookup", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(LogicalDriveNotifier.Instance);
            ((List<string>)lookup).Remove(DriveInfo.GetDrives()[0].Name);
        }

        [Fact]
        public void ResumeRefreshesTheCapacityLeds()
        {
            // d6 holds a drive ID, while d7 holds the XML of a whole disk.
            string d6 = Host.Drive(6), d7 = Host.Disk(7, 'L', 500);
            using (Observer o = new Observer("resume"))
            {
                // The insertion makes the next refreshes read disk 6 at 90 %, keeping its LED count.
                Host.Inventory(100, d7);
                Assert.True(o.Got("periodic", 2));
                // Disk 6 now has 100 of 1000 free, which is 90 % used, a fill level that would
                // light four LEDs.
                Assert.Equal(100, Host.Find(d6).GetFreeSpace());
                Assert.Equal(1, Host.Find(d6).CapacityLedsOnCount);
                // The same inventory plus a power management event is expected to trigger a
                // refresh that finally brings disk 6 to the four LEDs of its 90 % band.
                Host.Inventory(100, d7, "<Win32_PowerManagementEvent EventType='7'/>");
                Assert.True(Host.Wait(() => Host.Find(d6).CapacityLedsOnCount == 4));
                Host.Inventory();
                Assert.True(o.Got("removed " + Host.Drive(7)));
            }
        }

        [Fact]
        public void PogoplugDrivesAreInsertedWithANameAndCachedLettersSkipped()
        {
            using (Observer o = new Observer("pogo"))
            {
                Host.Server.InsertDetectedPogoDevices("EP");
                // Single asserts that exactly one drive has a POGOPLUG ID.
                DiskInfo pogo = Host.Server.GetAllExternalDrives().Single(d => d.ID.StartsWith("POGOPLUG"));
                Assert.Equal(pogo.ID, pogo.Name);
                Assert.Equal("P:", pogo.Partitions.Values.Single().Volumes["P:"].Name);
                // Compares the whole list, so the insertion must be the only event this observer
                // has seen so far.
                Assert.Equal(new[] { "inserted " + pogo.ID }, o.Events);
                // A disk refresh after an insertion matches cached disks by Name, and keeps the Pogoplug one.
                Host.Inventory(900, Host.Disk(9, 'M', 500));
                Assert.True(o.Got("periodic", 2));
                Assert.NotNull(Host.Find(pogo.ID));
                Host.Inventory();
                Assert.True(o.Got("removed " + Host.Drive(9)));
            }
        }

        [Fact]
        public void NasIsInsertedAndFoundByIP()
        {
            using (Observer o = new Observer("nas"))
            {
                NASDetectionInformation nas = new NASDetectionInformation { IP = "127.0.0.2" };
                // Before insertion no NAS at this IP is known. Afterwards the same detection info
                // must match the inserted disk through its NasIP.
                Assert.False(Host.Server.IsNasAdded(nas));
                Host.Server.InsertDetectedNas(new DiskInfo { ID = NasUtilities.NAS_SIGNATURE + "box", Name = "box", NasIP = "127.0.0.2" });
                Assert.Contains("inserted box", o.Events);
                Assert.True(Host.Server.IsNasAdded(nas));
            }
        }
    }
}
