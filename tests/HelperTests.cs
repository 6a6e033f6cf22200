/*
 * Exercises the shared helpers: the collection, query-string and JSON extension methods, the
 * time-marker formatter, the installed-package lookup and the network check. Assertions that
 * depend on local time run inside InZone. InZone swaps the TZ variable and clears TimeZoneInfo's
 * cache on the way in and on the way out, so the test computes its expected values in the same
 * zone the helper sees. The package lookup is pointed at a fresh temporary folder through the
 * WINDOWSAPPS variable.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.NetworkInformation;
using Xunit;

// HelperTests sets the machine's time zone for a moment, which no other test may see.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Evritra.Voice.Common.Tests
{
    public class HelperTests
    {
        /// <summary>
        /// Target type for DeserializeByJsonNet, whose Time property receives the JSON's numeric
        /// milliseconds value.
        /// </summary>
        public class Reply
        {
            public string Text { get; set; }
            public DateTime Time { get; set; }
        }

        [Fact]
        public void ExtendMethodsConvertCollectionsQueriesAndJson()
        {
            // The null entry is expected to be dropped, leaving the other two items in their
            // original order.
            var items = new List<string> { "a", null, "b" }.ToObservableCollection();
            Assert.Equal(new[] { "a", "b" }, items);

            var query = new Dictionary<string, object> { { "ak", "key" }, { "page", 2 }, { "empty", null } };
            // Pairs are joined with & in insertion order, the value 2 is written as page=2, and a
            // null value leaves nothing after its =.
            Assert.Equal("ak=key&page=2&empty=", query.ToUrlParameters());
            // An empty dictionary gives an empty string, not null.
            Assert.Equal("", new Dictionary<string, object>().ToUrlParameters());

            // 86400000 ms is exactly one day after the epoch.
            var reply = "{\"Text\":\"hi\",\"Time\":86400000}".DeserializeByJsonNet<Reply>();
            Assert.Equal("hi", reply.Text);
            // ToLocalTime treats the unspecified-kind epoch as UTC, so the expected value holds in
            // whatever zone the machine uses.
            Assert.Equal(new DateTime(1970, 1, 1).ToLocalTime().AddDays(1), reply.Time);
            // Summer time is an hour ahead of the zone's offset in 1970.
            InZone("Europe/Berlin", () => Assert.Equal(new DateTime(2021, 7, 1, 2, 0, 0), "{\"Time\":1625097600000}".DeserializeByJsonNet<Reply>().Time));
            // Truncated JSON is expected to yield null rather than throw.
            Assert.Null("{\"Text\":".DeserializeByJsonNet<Reply>());
        }

        /// <summary>
        /// Runs check with the machine's time zone set to the named one, then puts it back.
        /// </summary>
        private static void InZone(string zone, Action check)
        {
            // May be null, and setting null removes the variable, so a machine with no TZ ends up
            // with none again.
            string saved = Environment.GetEnvironmentVariable("TZ");
            Environment.SetEnvironmentVariable("TZ", zone);
            // TimeZoneInfo caches the local zone, so without this call the new TZ would not reach
            // ToLocalTime or DateTime.Today.
            TimeZoneInfo.ClearCachedData();
            try
            {
                check();
            }
            finally
            {
                // Runs even when the check's assertion throws, so later tests see the original
                // zone.
                Environment.SetEnvironmentVariable("TZ", saved);
                TimeZoneInfo.ClearCachedData();
            }
        }

        /// <summary>
        /// Builds the expected text from the current culture's short date and short time, joined by
        /// two spaces.
        /// </summary>
        private static string Shown(DateTime time)
        {
            return time.ToShortDateString() + "  " + time.ToShortTimeString();
        }

        /// <summary>
        /// A marker holds the local time, so it is shown as it is, outside UTC too.
        /// </summary>
        [Fact]
        public void LocalDateTimeHelperFormatsEachTimeMarker()
        {
            InZone("Asia/Shanghai", () =>
            {
                DateTime today = DateTime.Today;
                // A time-only marker takes today's date, so 09:30 becomes today at 9:30, and the
                // text around the marker is kept.
                Assert.Equal("at " + Shown(today.AddHours(9).AddMinutes(30)) + ".",
                    LocalDateTimeHelper.GetTimeProtocolFormatText("at #-#time:09:30#-#."));
                // Month and day without a year take the current year, so 3月5日18:05 becomes 5 March
                // of this year at 18:05.
                Assert.Equal("on " + Shown(new DateTime(today.Year, 3, 5, 18, 5, 0)),
                    LocalDateTimeHelper.GetTimeProtocolFormatText("on #-#time:3月5日18:05#-#"));
                // A full date keeps its own year, even when that year is not the current one.
                Assert.Equal(Shown(new DateTime(2024, 12, 31, 23, 59, 0)) + " done",
                    LocalDateTimeHelper.GetTimeProtocolFormatText("#-#time:2024年12月31日23:59#-# done"));
            });

            Assert.True(LocalDateTimeHelper.IsTimeProtocol("#-#time:09:30#-#"));
            Assert.False(LocalDateTimeHelper.IsTimeProtocol("no marker"));
            // Text without a marker passes through unchanged, and null gives an empty string.
            Assert.Equal("no marker", LocalDateTimeHelper.GetTimeProtocolFormatText("no marker"));
            Assert.Equal("", LocalDateTimeHelper.GetTimeProtocolFormatText(null));
        }

        [Fact]
        public void IsUWPAppInstalledLooksForThePackageFamily()
        {
            // A unique folder per run means no leftover folder can satisfy the lookup.
            string folder = Path.Combine(Path.GetTempPath(), "windowsapps-" + Guid.NewGuid().ToString("N"));
            // The folder name carries a version and an architecture between the package name and
            // the double-underscore suffix, and the lookup is expected to match on name and suffix
            // alone.
            Directory.CreateDirectory(Path.Combine(folder, "Evritra.Voice_1.2.0.0_x64__8wekyb3d8bbwe"));
            Environment.SetEnvironmentVariable("WINDOWSAPPS", folder);

            Assert.True(WindowHelper.IsUWPAppInstalled("Evritra.Voice_8wekyb3d8bbwe"));
            // Another name with the same suffix must not match.
            Assert.False(WindowHelper.IsUWPAppInstalled("Evritra.Other_8wekyb3d8bbwe"));
        }

        [Fact]
        public void IsInternetConnectedAgreesWithTheNetworkInterfaces()
        {
            // Compares against the platform's own flag, so the test holds whether the machine is
            // online or not.
            Assert.Equal(NetworkInterface.GetIsNetworkAvailable(), WindowHelper.IsInternetConnected());
        }
    }
}
