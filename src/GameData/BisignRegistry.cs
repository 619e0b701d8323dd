/*
 * Keeps an in-memory table of signature-file metadata keyed by file path and persists it as
 * gzip-compressed JSON. Load replaces the whole table from a stream, Save writes the current
 * entries back, and Add replaces any entry with the same path. IsFileCached and Get treat an entry
 * as current only while the file exists and its last-write time still matches the stored one. A
 * recursive reader-writer lock guards the table, so Get can call IsFileCached while it already
 * holds the read lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Threading;

namespace Utils.GameData
{
    public class BisignRegistry
    {
        private BisignMetaDataCollection Signatures { get; set; }

        /// <summary>
        /// SupportsRecursion is required because Get takes the read lock and then calls
        /// IsFileCached, which takes it again on the same thread; under NoRecursion that nested
        /// EnterReadLock would throw LockRecursionException.
        /// </summary>
        private readonly ReaderWriterLockSlim _lock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

        public BisignRegistry()
        {
            Signatures = new BisignMetaDataCollection();
        }

        public void Load(Stream stream)
        {
            var serializer = new DataContractJsonSerializer(typeof(BisignRegistryData));
            // leaveOpen is true, so disposing the GZipStream leaves the caller's stream open for
            // the caller to close.
            using (var gzip = new GZipStream(stream, CompressionMode.Decompress, true))
            {
                var data = serializer.ReadObject(gzip) as BisignRegistryData;
                // If ReadObject yields null, the existing entries are kept unchanged.
                if (data == null) return;

                _lock.Write(() =>
                {
                    // The table is replaced, not merged; a Filename repeated in the data, even
                    // with different case, makes Add throw because the collection rejects
                    // duplicate keys.
                    Signatures.Clear();
                    foreach (var d in data.Rows)
                    {
                        Signatures.Add(new BisignMetadata(d.Filename, d.LastWriteTimeUtc, d.FileSize, d.KeyName, d.KeyData, d.SignatureData));
                    }
                });
            }
        }

        public void Save(Stream stream)
        {
            var serializer = new DataContractJsonSerializer(typeof(BisignRegistryData));
            var data = new BisignRegistryData();
            // ToList takes a snapshot under the read lock before the rows are built.
            foreach (var metadata in _lock.Read(() => Signatures.ToList()))
            {
                var row = new BisignRegistryDataRow
                {
                    LastWriteTimeUtc = metadata.LastWriteTimeUtc,
                    Filename = metadata.FileName,
                    FileSize = metadata.FileSize,
                    SignatureData = metadata.SignatureData,
                    KeyName = metadata.KeyName,
                    KeyData = metadata.KeyData
                };
                data.Rows.Add(row);
            }
            // The GZipStream must be disposed to flush its last compressed block, and leaveOpen
            // keeps the target stream usable after that.
            using (var gzip = new GZipStream(stream, CompressionMode.Compress, true))
            {
                serializer.WriteObject(gzip, data);
            }
        }

        /// <summary>
        /// True only when the path is in the table, the file still exists, and
        /// DateTimeExtension.Equals accepts its current last-write time against the stored one with
        /// a one-millisecond TimeSpan.
        /// </summary>
        public bool IsFileCached(string path)
        {
            _lock.EnterReadLock();
            try
            {
                // Lookup is by exact string apart from case, so callers must pass the path in the
                // same form used as FileName when the entry was added; a relative path will not
                // find an entry stored under a full path.
                if (Signatures.Contains(path) && File.Exists(path))
                {
                    var metadata = Signatures[path];
                    return DateTimeExtension.Equals(new FileInfo(path).LastWriteTimeUtc, metadata.LastWriteTimeUtc, TimeSpan.FromMilliseconds(1));
                }
                return false;
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Replaces any entry with the same file name, compared case-insensitively, and returns
        /// true whenever no exception is thrown.
        /// </summary>
        public bool Add(BisignMetadata metaData)
        {
            try
            {
                _lock.EnterWriteLock();
                // The entry is removed first because the keyed collection throws on a duplicate
                // key.
                if (Signatures.Contains(metaData.FileName))
                {
                    Signatures.Remove(metaData.FileName);
                }
                Signatures.Add(metaData);
                return true;
            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Returns the stored metadata only while IsFileCached confirms it is current; a file that
        /// has changed or been deleted since it was cached gives null.
        /// </summary>
        [CanBeNull]
        public BisignMetadata Get([NotNull] string filename)
        {
            _lock.EnterReadLock();
            try
            {
                return IsFileCached(filename) ? Signatures[filename] : null;
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// JSON shape written by Save and read by Load; Rows is its only data member.
        /// </summary>
        [DataContract]
        private class BisignRegistryData
        {
            [DataMember]
            public List<BisignRegistryDataRow> Rows { get; private set; }

            public BisignRegistryData()
            {
                Rows = new List<BisignRegistryDataRow>();
            }
        }

        [DataContract]
        private class BisignRegistryDataRow
        {
            [DataMember]
            public string Filename { get; set; }

            [DataMember]
            public DateTime LastWriteTimeUtc { get; set; }

            [DataMember]
            public long FileSize { get; set; }

            [DataMember]
            public string KeyName { get; set; }

            [DataMember]
            public byte[] KeyData { get; set; }

            [DataMember]
            public byte[] SignatureData { get; set; }

            public BisignRegistryDataRow()
            {
                LastWriteTimeUtc = new DateTime(2000, 1, 1);
            }
        }
    }
}
