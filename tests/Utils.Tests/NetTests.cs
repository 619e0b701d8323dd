/*
 * Tests the caching web client, its on-disk cache index, the connection probe and the periodic
 * connection checker. They run against the loopback LocalServer and a fixed connection helper. The
 * caching tests learn what the client sent by reading the server's recorded If-None-Match list.
 * Each test therefore uses a fresh server and TempDirectory so those counts stay exact.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Utils.Net;
using Xunit;

namespace Utils.Tests
{
    public class NetTests
    {
        /// <summary>
        /// Turns on both ETag and Last-Modified validation. The reload test later drops to ETag
        /// only.
        /// </summary>
        private const CachingCapabilities BothCapabilities = CachingCapabilities.SupportEtag | CachingCapabilities.SupportLastModified;

        [Fact]
        public async Task CachingClientRevalidatesReusesAndSkipsRequestsWhileFresh()
        {
            using (var server = new LocalServer())
            using (var dir = new TempDirectory())
            {
                var cache = new WebCache(dir.Path);
                using (var client = new CachingWebClient(cache, BothCapabilities))
                {
                    Assert.Equal("hello", await client.DownloadStringTaskAsync(server.Url));
                    // The first call has nothing cached and sends no If-None-Match. This second
                    // call sends the stored ETag and gets a bodiless 304, yet must still return
                    // "hello", so the body has to come from the cache.
                    Assert.Equal("hello", await client.DownloadStringTaskAsync(server.Url));
                    Assert.Equal(new[] { null, LocalServer.ETag }, server.IfNoneMatch);

                    // With a one-hour freshness window, the entry that was just revalidated counts
                    // as fresh. The count staying at 2 shows that no request reached the server.
                    Assert.Equal("hello", await client.DownloadStringTaskAsync(server.Url, TimeSpan.FromHours(1)));
                    Assert.Equal(2, server.IfNoneMatch.Count);

                    // The server's 404 for /missing surfaces as an InvalidOperationException.
                    await Assert.ThrowsAsync<InvalidOperationException>(() => client.DownloadStringTaskAsync(server.Url + "missing"));
                }
            }
        }

        [Fact]
        public async Task WebCacheIndexSurvivesSaveAndLoadAndCleanupDropsStrayFiles()
        {
            using (var server = new LocalServer())
            using (var dir = new TempDirectory())
            {
                // Cleanup on a cache whose folder has not been created must complete without
                // throwing.
                new WebCache(Path.Combine(dir.Path, "fresh")).Cleanup();
                var cache = new WebCache(dir.Path);
                using (var client = new CachingWebClient(cache, BothCapabilities))
                    await client.DownloadStringTaskAsync(server.Url);
                // The index is written to memory and rewound so that a second WebCache over the
                // same folder can read it back.
                var index = new MemoryStream();
                cache.SaveToStream(index);
                index.Position = 0;

                var loaded = new WebCache(dir.Path);
                loaded.LoadFromStream(index);
                // The stray file is not in the loaded index, so Cleanup deletes it. The file the
                // index points to survives, as the ReadAllText below proves.
                var stray = dir.Write("stray", "stray");
                loaded.Cleanup();

                Assert.False(File.Exists(stray));
                var item = loaded.Get(server.Url);
                Assert.Equal(LocalServer.ETag, item.ETag);
                Assert.Equal("hello", File.ReadAllText(loaded.GetFullPath(item)));
                using (var client = new CachingWebClient(loaded, CachingCapabilities.SupportEtag))
                    Assert.Equal("hello", await client.DownloadStringTaskAsync(server.Url));
                // Two requests in all: the first had no ETag, and the one through the reloaded
                // cache sent the saved ETag, whose 304 was turned into "hello" from the cached
                // file.
                Assert.Equal(new[] { null, LocalServer.ETag }, server.IfNoneMatch);
            }
        }

        [Fact]
        public void ConnectionHelperTellsOnlineFromOffline()
        {
            using (var server = new LocalServer())
            {
                // A port is taken and released at once, so the Offline case targets a loopback
                // port with no listener.
                var closed = new TcpListener(IPAddress.Loopback, 0);
                closed.Start();
                var closedPort = ((IPEndPoint)closed.LocalEndpoint).Port;
                closed.Stop();

                Assert.Equal(ConnectionStatus.Online, new ConnectionHelper().IsConnectionAlive(server.Url));
                Assert.Equal(ConnectionStatus.Offline, new ConnectionHelper().IsConnectionAlive("http://127.0.0.1:" + closedPort + "/"));
            }
        }

        private class FixedConnectionHelper : IConnetionHelper
        {
            /// <summary>
            /// Marked volatile so that reads made by the checker while it polls see writes from the
            /// test thread.
            /// </summary>
            public volatile bool IsOnline = true;

            public ConnectionStatus IsConnectionAlive(string url)
            {
                return IsOnline ? ConnectionStatus.Online : ConnectionStatus.Offline;
            }
        }

        [Fact]
        public void ConnectionCheckerRaisesStatusChangedOnlyWhenTheStatusFlips()
        {
            var helper = new FixedConnectionHelper();
            var checker = new ConnectionChecker(helper);
            var changes = new List<ConnectionStatus>();
            var changed = new SemaphoreSlim(0);
            checker.StatusChanged += (sender, e) =>
            {
                lock (changes) changes.Add(e.Parameter);
                changed.Release();
            };

            checker.StartChecking(TimeSpan.FromMilliseconds(100));
            // Each 400 ms pause covers about four polls at 100 ms. The first pause proves a steady
            // Online start raises nothing, and the pauses after each flip would catch any repeated
            // event.
            Thread.Sleep(400);
            helper.IsOnline = false;
            Assert.True(changed.Wait(5000));
            Thread.Sleep(400);
            helper.IsOnline = true;
            Assert.True(changed.Wait(5000));
            Thread.Sleep(400);
            checker.StopChecking();

            // There are exactly two entries: the Online start raised no event, and no poll
            // repeated an event for an unchanged status.
            lock (changes) Assert.Equal(new[] { ConnectionStatus.Offline, ConnectionStatus.Online }, changes.ToArray());
            Assert.Equal(ConnectionStatus.Online, checker.CurrentStatus);
        }
    }
}
