/*
 * Persists and serves cached per-archive metadata so hashing can skip reading files whose write
 * time is unchanged. Save snapshots the entries and writes one row per entry, and Load replaces
 * all entries at once from the rows. Get returns an entry only when IsFileCached finds the file's
 * current write time matching the stored one within the 1 ms tolerance, so stale entries are
 * ignored rather than removed.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Threading;

namespace Utils.GameData
{
    /// <summary>
    /// Cache of per-archive metadata keyed by path. Lookups and Save take a read lock, Add and Load
    /// take a write lock, and the cache is stored as gzip-compressed JSON.
    /// </summary>
    public class PboRegistry
    {
        private PboMetaDataCollection Pbos { get; set; }

        public PboRegistry()
        {
            Pbos = new PboMetaDataCollection();
        }

        public void Load(Stream stream)
        {
            var json = new DataContractJsonSerializer(typeof(PboRegistryData));
            // leaveOpen is true, so the caller's stream stays open after the gzip wrapper is
            // disposed.
            using (var gzip = new GZipStream(stream, CompressionMode.Decompress, true))
            {
                var data = json.ReadObject(gzip) as PboRegistryData;
                // A payload that doesn't deserialize as PboRegistryData leaves the current entries
                // untouched.
                if (data == null) return;
                _lock.Write(() =>
                {
                    // Clearing and refilling inside one write lock keeps readers from seeing a
                    // half-loaded registry. Row names must be distinct ignoring case, or Add
                    // throws. Loaded entries get empty key and signature sets, since rows carry
                    // only name, hash, time and size.
                    Pbos.Clear();
                    foreach (var row in data.Rows)
                    {
                        Pbos.Add(new PboMetaData(row.Filename, row.Hash, row.LastWriteTimeUtc, row.FileSize));
                    }
                });
            }
        }

        public void Save(Stream stream)
        {
            var json = new DataContractJsonSerializer(typeof(PboRegistryData));
            var data = new PboRegistryData();
            // Copying to a list releases the read lock before serialization, so compression runs
            // without blocking writers.
            foreach (var pbo in _lock.Read(() => Pbos.ToList()))
            {
                var row = new PboRegistryDataRow()
                {
                    LastWriteTimeUtc = pbo.LastWriteTimeUtc,
                    Filename = pbo.FileName,
                    FileSize = pbo.FileSize,
                    Hash = pbo.Hash
                };
                data.Rows.Add(row);
            }
            using (var gzip = new GZipStream(stream, CompressionMode.Compress, true))
            {
                json.WriteObject(gzip, data);
            }
        }

        public bool IsFileCached(string path)
        {
            _lock.EnterReadLock();
            try
            {
                // This overload also requires the file to exist; a missing file reports false even
                // when an entry exists.
                if (Pbos.Contains(path) && File.Exists(path))
                {
                    var meta = Pbos[path];
                    var fileInfo = new FileInfo(path);
                    return DateTimeExtension.Equals(fileInfo.LastWriteTimeUtc, meta.LastWriteTimeUtc, TimeSpan.FromMilliseconds(1));
                }
                return false;
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        public bool IsFileCached(FileInfo fileInfo)
        {
            _lock.EnterReadLock();
            try
            {
                // This overload does not check existence and uses the FileInfo's own write time,
                // which .NET caches from the first access unless refreshed.
                if (Pbos.Contains(fileInfo.FullName))
                {
                    var meta = Pbos[fileInfo.FullName];
                    return DateTimeExtension.Equals(fileInfo.LastWriteTimeUtc, meta.LastWriteTimeUtc, TimeSpan.FromMilliseconds(1));
                }
                return false;
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Replaces any entry with the same name, ignoring case, and always returns true.
        /// </summary>
        public bool Add(PboMetaData metaData)
        {
            try
            {
                _lock.EnterWriteLock();
                if (Pbos.Contains(metaData.FileName))
                {
                    Pbos.Remove(metaData.FileName);
                }
                Pbos.Add(metaData);
                return true;
            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }

        [CanBeNull]
        public PboMetaData Get([NotNull] string filename)
        {
            _lock.EnterReadLock();
            try
            {
                // IsFileCached takes the read lock again inside this one, which the lock's
                // recursion policy permits.
                return IsFileCached(filename) ? Pbos[filename] : null;
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        public PboMetaData Get(FileInfo filename)
        {
            _lock.EnterReadLock();
            try
            {
                return IsFileCached(filename) ? Pbos[filename.FullName] : null;
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// SupportsRecursion is required because Get re-enters the read lock through IsFileCached.
        /// </summary>
        private readonly ReaderWriterLockSlim _lock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

        [DataContract]
        private class PboRegistryData
        {
            public PboRegistryData()
            {
                Rows = new System.Collections.Generic.List<PboRegistryDataRow>();
            }

            [DataMember]
            public System.Collections.Generic.List<PboRegistryDataRow> Rows { get; private set; }
        }

        [DataContract]
        private class PboRegistryDataRow
        {
            public PboRegistryDataRow()
            {
                LastWriteTimeUtc = new DateTime(2000, 1, 1);
            }

            [DataMember]
            public string Filename { get; set; }

            [DataMember]
            public DateTime LastWriteTimeUtc { get; set; }

            [DataMember]
            public long FileSize { get; set; }

            [DataMember]
            public byte[] Hash { get; set; }
        }
    }
}
