/*
 * HTTP client that routes every download through a WebCache: it reuses a cached file when the
 * offline span allows, otherwise sends a conditional GET and lets the cache store or revalidate
 * the response. The string and byte methods read back the file whose path DownloadFileTaskAsync
 * returns.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.Serialization.Json;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace Utils.Net
{
	public class CachingWebClient : IDisposable
	{
		private readonly CachingCapabilities _capabilities;
		private readonly HttpClient _internalWebClient;
		private readonly WebCache _webCache;

		public CachingWebClient([NotNull] WebCache webCache, CachingCapabilities capabilities)
		{
			if (webCache == null)
				throw new ArgumentNullException(nameof(webCache));
			_webCache = webCache;
			_capabilities = capabilities;
			// Cookies are off and gzip or deflate bodies are decompressed, so cached files hold
			// the decoded content.
			_internalWebClient = new HttpClient(new HttpClientHandler
			{
				AllowAutoRedirect = true,
				AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate,
				UseCookies = false
			});
		}

		public void Dispose()
		{
			if (_internalWebClient != null)
				_internalWebClient.Dispose();
		}

		public async Task<string> DownloadStringTaskAsync(string address, TimeSpan? offlineStaleSpan = null)
		{
			var path = await DownloadFileTaskAsync(address, offlineStaleSpan).ConfigureAwait(false);
			return File.ReadAllText(path);
		}

		public async Task<byte[]> DownloadDataTaskAsync(string address, TimeSpan? offlineStaleSpan = null)
		{
			var path = await DownloadFileTaskAsync(address, offlineStaleSpan).ConfigureAwait(false);
			return File.ReadAllBytes(path);
		}

		public async Task<string> DownloadFileTaskAsync(string address, TimeSpan? offlineStaleSpan = null)
		{
			// Skips the network while the cached stamp plus the span is not yet past: an entry
			// stored 3 minutes ago with a 5-minute span returns its cached path. A null span or
			// null stamp makes the sum null and the test false.
			var item = _webCache.Get(address);
			// try to ignore web request if item is available and still fresh
			if ((item != null) && (offlineStaleSpan.HasValue) && (item.OfflineCachedUntilDate+offlineStaleSpan)>= DateTime.UtcNow)
			{
					return _webCache.GetFullPath(item);
			}
			var webRequest = await _webCache.Build(address, _capabilities).ConfigureAwait(false);
			using (var webResponse = await _internalWebClient.SendAsync(webRequest, HttpCompletionOption.ResponseContentRead).ConfigureAwait(false))
			{
				var result = await _webCache.StoreAsync(address, webResponse).ConfigureAwait(false);
				return result;
			}
		}

		public void CancelPendingRequests()
		{
			_internalWebClient.CancelPendingRequests();
		}
	}
}
