/*
 * Checks that Locator queries the map service once and then answers from its stored result.
 * Requests to the service prefix pass through CurrentService, so the test can change which
 * MapServiceStandIn replies between lookups. The first one holds a different secret for the key,
 * so the signed request is refused. The second holds the matching pair.
 */
using Evritra.Voice.Stubs;
using Evritra.VoiceClientPlugin;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Xunit;

namespace Evritra.Voice.Common.Tests
{
    public class LocatorTests
    {
        /// <summary>
        /// Hands the service's prefix to whichever stand-in is current, since a prefix is
        /// registered once per process.
        /// </summary>
        private class CurrentService : IWebRequestCreate
        {
            /// <summary>
            /// Create reads this field at call time, so assigning a new service affects the next
            /// request.
            /// </summary>
            public IWebRequestCreate Service;

            public WebRequest Create(Uri uri)
            {
                return Service.Create(uri);
            }
        }

        private static LocationInfo Locate()
        {
            // The callback may fire on another thread, so the TaskCompletionSource carries its
            // result back to this one.
            var answer = new TaskCompletionSource<LocationInfo>();
            Locator.Instance.GetCurrentLocation(location => answer.SetResult(location));
            // Fails the test if no callback arrives within 30 seconds.
            Assert.True(answer.Task.Wait(TimeSpan.FromSeconds(30)));
            return answer.Task.Result;
        }

        /// <summary>
        /// Locator keeps its first answer for the life of the process, so the refusal comes first.
        /// </summary>
        [Fact]
        public void GetCurrentLocationAsksTheServiceWithASignedRequestOnce()
        {
            var current = new CurrentService();
            // Registration is process-wide, so the prefix is registered once and only Service is
            // swapped afterwards.
            WebRequest.RegisterPrefix(MapServiceStandIn.Prefix, current);

            var refusing = new MapServiceStandIn(new Dictionary<string, string> { { "YOUR_MAP_SERVICE_AK", "another sk" } }, "Beijing", "Beijing", "Haidian");
            current.Service = refusing;
            LocationInfo refused = Locate();
            // A refused lookup still calls back, with a location whose province, city and area are
            // all null.
            Assert.Equal(1, refusing.RequestCount);
            Assert.Null(refused.Province);
            Assert.Null(refused.City);
            Assert.Null(refused.Area);

            // A callback that throws gets the location once; its fault is no failed lookup.
            var service = new MapServiceStandIn(new Dictionary<string, string> { { "YOUR_MAP_SERVICE_AK", "YOUR_MAP_SERVICE_SK" } }, "广东省", "深圳市", "南山区");
            current.Service = service;
            // Counts callback deliveries across threads.
            var answers = new BlockingCollection<LocationInfo>();
            Locator.Instance.GetCurrentLocation(location =>
            {
                answers.Add(location);
                throw new InvalidOperationException("the caller's own fault");
            });
            Assert.True(answers.TryTake(out LocationInfo first, TimeSpan.FromSeconds(30)));
            Assert.Equal("深圳市", first.City);
            // Nothing arrives within a second, so the callback was not invoked a second time.
            Assert.False(answers.TryTake(out _, TimeSpan.FromSeconds(1)));

            // Served from the stored answer, which is why RequestCount stays at 1.
            LocationInfo located = Locate();
            Assert.Equal("广东省", located.Province);
            Assert.Equal("深圳市", located.City);
            Assert.Equal("南山区", located.Area);
            Assert.Equal(1, service.RequestCount);
        }
    }
}
