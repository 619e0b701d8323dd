/*
 * Maps addresses to response bodies saved as randomly named files under one root directory, with
 * entry metadata held in memory and persisted as JSON. Build turns a remembered entry into a
 * conditional GET, StoreAsync records the response, and Get only returns entries whose file
 * exists. Files left behind by newer downloads stay until Cleanup.
 */
using System;
using System.Net;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Threading.Tasks;

namespace Utils.Net
{
	public class WebCache
	{
		private readonly string _cacheRootPath;
		/// <summary>
		/// Keyed by address; each entry's FileName is relative to _cacheRootPath.
		/// </summary>
		private readonly IDictionary<string, WebCacheItem> _items = new ConcurrentDictionary<string, WebCacheItem>();

		public WebCache(string cacheRootPath)
		{
			if (cacheRootPath == null)
				throw new ArgumentNullException(nameof(cacheRootPath));
			_cacheRootPath = cacheRootPath;
		}

		public WebCacheItem Get(string address)
		{
			if (_items.ContainsKey(address))
			{
				// An entry with no file name or whose file was deleted reads as absent but stays
				// in the map until Cleanup.
				if (string.IsNullOrWhiteSpace(_items[address].FileName))
					return null;
				if(! File.Exists(Path.Combine(_cacheRootPath, _items[address].FileName)))
					return null;
				return _items[address];
			}
			return null;
		}

		public void Put(WebCacheItem item)
		{
			_items[item.Address] = item;
		}

		public async Task<HttpRequestMessage> Build(string address, CachingCapabilities capabilities)
		{
			var msg = new HttpRequestMessage(HttpMethod.Get, address);
			var item = Get(address);
			// Validators are sent only when Get finds the file on disk; each header is also gated
			// by its capability flag.
			if (item != null)
			{
				if (capabilities.HasFlag(CachingCapabilities.SupportEtag))
				{
					if (!string.IsNullOrWhiteSpace(item.ETag))
						msg.Headers.IfNoneMatch.ParseAdd(item.ETag);
				}
				if (capabilities.HasFlag(CachingCapabilities.SupportLastModified))
				{
					if (item.LastModified.HasValue)
						msg.Headers.IfModifiedSince = item.LastModified.Value;
				}
			}
			return msg;
		}

		public async Task<string> StoreAsync(string address, HttpResponseMessage response)
		{
			string result = null;
			var item = Get(address);
			switch (response.StatusCode)
			{
				case HttpStatusCode.OK:
					// Get returns null when the old file is gone, so a fresh entry then replaces
					// the old one under the same address; an existing entry keeps its Requested
					// time.
					if (item == null)
					{
						item = new WebCacheItem
						{
							Address = address,
							Requested = DateTime.UtcNow
						};
					}
					// A new random name per download means the previous file is left unreferenced
					// rather than overwritten.
					var tempName = Path.GetRandomFileName();
					var fullName = GetFullPath(tempName);
					using (var fs = new FileStream(fullName, FileMode.OpenOrCreate, FileAccess.Write))
					{
						await response.Content.CopyToAsync(fs).ConfigureAwait(false);
					}
					item.FileName = tempName;
					item.LastAccess = DateTime.UtcNow;
					item.OfflineCachedUntilDate = DateTime.UtcNow;
					item.ETag = response.Headers.ETag != null ? response.Headers.ETag.ToString() : null;
					item.LastModified = response.Content.Headers.LastModified.HasValue
						? (DateTime?)response.Content.Headers.LastModified.Value.LocalDateTime
						: null;
					result = fullName;
					_items[item.Address] = item;
					break;
				// A 304 refreshes the stamps and returns the existing path, or null when no entry
				// or file is known.
				case HttpStatusCode.NotModified:
					if (item != null)
					{
						item.LastAccess = DateTime.UtcNow;
						item.OfflineCachedUntilDate = DateTime.UtcNow;
						var currentName = GetFullPath(item);
						if (File.Exists(currentName))
						{
							result = currentName;
						}
					}
					break;
				default:
					// Other success codes such as 204 return null and leave the cache unchanged;
					// any failure status throws.
					if (!response.IsSuccessStatusCode)
						throw new InvalidOperationException();
					break;
			}
			return result;
		}

		public void LoadFromStream(Stream stream)
		{
			var deserializer = new DataContractJsonSerializer(typeof (WebCacheData));
			var cache = deserializer.ReadObject(stream) as WebCacheData;
			Debug.Assert(cache != null);
			// Items is checked because the serializer does not run the WebCacheData constructor,
			// so it is null when the JSON lacks items.
			if ((cache!=null) && (cache.Items !=null))
			{
				foreach (var item in cache.Items)
				{
					// Entries already in memory win over loaded ones with the same address.
					if (!_items.ContainsKey(item.Address))
					{
						_items.Add(item.Address, item);
					}
				}
			}
		}

		public void SaveToStream(Stream stream)
		{
			var serializer = new DataContractJsonSerializer(typeof(WebCacheData));
			var data = new WebCacheData();
			foreach (var pair in _items)
			{
				data.Items.Add(pair.Value);
			}
			serializer.WriteObject(stream, data);
		}

		/// <summary>
		/// Cleans up no more referenced cached data
		/// </summary>
		public void Cleanup()
		{
			// First drops entries whose file is missing or unnamed, then deletes every file in the root not
			// named by a remaining entry. Matching relies on both paths being built from
			// _cacheRootPath.
			var deleteFiles = new HashSet<string>();
			var removeCacheItems = new HashSet<KeyValuePair<string, WebCacheItem>>();
			var retainFiles = new HashSet<string>();
			// List all
			foreach (var pair in _items)
			{
				// A null FileName gives a null path, which File.Exists reports as false, so the
				// entry is dropped.
				var path = pair.Value.FileName == null ? null : Path.Combine(_cacheRootPath, pair.Value.FileName);
				if (!File.Exists(path))
				{
					removeCacheItems.Add(pair);
				}
				else
				{
					retainFiles.Add(path);
				}
			}
			foreach (var pair in removeCacheItems)
			{
				_items.Remove(pair);
			}
			// A fresh cache has no root yet, and then nothing to delete.
			Directory.CreateDirectory(_cacheRootPath);
			var currentFileNames = Directory.GetFiles(_cacheRootPath);
			foreach (var currentFileName in currentFileNames)
			{
				if (retainFiles.Contains(currentFileName))
					continue;
				deleteFiles.Add(currentFileName);
			}
			foreach (var deleteName in deleteFiles)
			{
				File.Delete(deleteName);
			}
		}

		public string GetFullPath(string tempFileName)
		{
			var fullName = Path.Combine(_cacheRootPath, tempFileName);
			// Creating the root here lets callers write to the returned path on a fresh cache.
			Directory.CreateDirectory(_cacheRootPath);
			return fullName;
		}

		public string GetFullPath(WebCacheItem tempFileName)
		{
			return GetFullPath(tempFileName.FileName);
		}
	}

	/// <summary>
	/// JSON envelope for SaveToStream and LoadFromStream; the set uses reference equality on items.
	/// </summary>
	[DataContract]
	public class WebCacheData
	{
		[DataMember(Name="items")]
		public HashSet<WebCacheItem> Items { get; private set; }

		public WebCacheData()
		{
			Items = new HashSet<WebCacheItem>();
		}
	}

	[DataContract]
	public class WebCacheItem
	{
		[DataMember(Name = "address")]
		public string Address { get; set; }
		[DataMember(Name = "requested-date")]
		public DateTime Requested { get; set; }
		[DataMember(Name = "last-update-date")]
		public DateTime? LastModified { get; set; }
		[DataMember(Name = "last-access-date")]
		public DateTime LastAccess { get; set; }
		/// <summary>
		/// UTC time of the last 200 or 304 for this entry; CachingWebClient adds its offline span
		/// to it.
		/// </summary>
		[DataMember(Name = "offline-cache-date")]
		public DateTime? OfflineCachedUntilDate { get; set; }
		[DataMember(Name = "e-tag")]
		public string ETag { get; set; }
		[DataMember(Name = "file")]
		public string FileName { get; set; }
	}
}
