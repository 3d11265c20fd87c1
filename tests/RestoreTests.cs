/*
 * Checks one timer tick of Service1 against the adapter files that stubs/Management.cs reads. The
 * adapters on 10.97 and 10.45 get List, with one log entry each that quotes the old list. The
 * 192.0.2 adapter's file stays absent. An adapter that already has List is neither rewritten nor
 * logged. Each test seeds the files through Tick and counts only the DNSLock entries added after
 * its starting count.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using Xunit;

namespace DNSLockdown.Tests
{
    // Needs the network namespace that tests/run makes: one adapter on 10.97, one on 10.45 with a
    // single address, one on 192.0.2, and TMPDIR and MONO_EVENTLOG_TYPE of its own.
    public class RestoreTests
    {
        /// <summary>
        /// This is the exact text that InvokeMethod writes: servers joined by commas with no
        /// spaces, so a restored file compares equal to it.
        /// </summary>
        private const string List = "10.97.20.66,10.45.20.66";
        private readonly string onNetwork = DnsFile("10.97.0.10");
        private readonly string singleAddress = DnsFile("10.45.0.10");
        private readonly string elsewhere = DnsFile("192.0.2.10");

        // The file in which stubs/Management.cs keeps the DNS list of the adapter with this address.
        private static string DnsFile(string address)
        {
            // Single throws when none or several adapters carry the address, so a namespace that
            // is set up differently fails each test as it is constructed.
            NetworkInterface adapter = NetworkInterface.GetAllNetworkInterfaces().Single(candidate =>
                candidate.GetIPProperties().UnicastAddresses.Any(unicast => unicast.Address.ToString() == address));
            return Path.Combine(Path.GetTempPath(), "adapters", adapter.Id);
        }

        private static EventLogEntry[] Entries()
        {
            if (!EventLog.Exists("Application"))
                return new EventLogEntry[0];
            using (var log = new EventLog("Application"))
                return log.Entries.Cast<EventLogEntry>().Where(entry => entry.Source == "DNSLock").ToArray();
        }

        private void Tick(string oldList)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(onNetwork));
            File.WriteAllText(onNetwork, oldList);
            File.WriteAllText(singleAddress, oldList);
            // With no file, the stub reads this adapter's real DNS addresses, so a file that is
            // still absent afterwards shows the tick wrote nothing here.
            File.Delete(elsewhere);
            new Service1().timer1_tick(null, null);
        }

        [Fact]
        public void TickRestoresTheListOnlyOnTheAdaptersOf1097And1045AndLogsTheOldOne()
        {
            // The log keeps entries from earlier ticks, so only entries past this count belong to
            // this test.
            int before = Entries().Length;

            Tick("192.0.2.53");

            Assert.Equal(List, File.ReadAllText(onNetwork));
            Assert.Equal(List, File.ReadAllText(singleAddress));
            Assert.False(File.Exists(elsewhere));
            EventLogEntry[] entries = Entries().Skip(before).ToArray();
            Assert.Equal(2, entries.Length);
            foreach (EventLogEntry entry in entries)
                Assert.Equal("DNS change detected (Set to 192.0.2.53.  Restoring Ixmeza defaults (Should be " + List + ")...", entry.Message);
        }

        [Fact]
        public void TickLeavesAnAdapterThatHasTheListAlone()
        {
            Tick(List);
            int before = Entries().Length;
            // Backdating the file lets the last assertion catch a rewrite even when it writes the
            // same text.
            File.SetLastWriteTimeUtc(onNetwork, new System.DateTime(2000, 1, 1));

            new Service1().timer1_tick(null, null);

            Assert.Equal(before, Entries().Length);
            Assert.Equal(List, File.ReadAllText(onNetwork));
            Assert.Equal(new System.DateTime(2000, 1, 1), File.GetLastWriteTimeUtc(onNetwork));
        }
    }
}
