/*
 * Converts between a flat list of string key/value tags and typed mod properties. Load reads
 * platform, signature, hash, version, name, link and size tags. SaveContentInfo and SaveInfo write
 * two separate tag sets: the first for platform, signatures, hashes, name and size, the second for
 * version and links. Hashes travel as Base64 text, the short hash as the four bytes of a uint.
 * Keys may repeat in the list; platforms and signatures collect every value, while other fields
 * take the first.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Utils.GameData.Steam
{
    public class KeyValueTagContainer
    {
        private const string KeyPlatform = "bis_platform";
        private const string KeyBitness = "bis_bitness";
        private const string KeySignatures = "bis_signature";
        private const string KeyVersion = "bis_version";
        private const string KeyShortHash = "bis_shortHash";
        private const string KeyFullHash = "bis_longHash";
        private const string KeyWebsiteLink = "bis_website";
        private const string KeyDisplayName = "bis_displayName";
        private const string KeySize = "bis_size";

        private const string KeyFacebookLink = "facebook";
        private const string KeyYoutubeLink = "youtube";
        private const string KeyTwitterLink = "twitter";
        private const string KeyRedditLink = "reddit";

        /// <summary>
        /// Twelve keys, covering every constant except KeySize.
        /// </summary>
        public static readonly string[] AllKeys =
        {
            KeyPlatform,
            KeyBitness,
            KeySignatures,
            KeyVersion,
            KeyShortHash,
            KeyFullHash,
            KeyWebsiteLink,
            KeyDisplayName,
            KeyFacebookLink,
            KeyYoutubeLink,
            KeyTwitterLink,
            KeyRedditLink
        };

        /// <summary>
        /// The eight bis_ keys other than bis_size.
        /// </summary>
        public static readonly string[] BisKeys =
        {
            KeyPlatform,
            KeyBitness,
            KeySignatures,
            KeyVersion,
            KeyShortHash,
            KeyFullHash,
            KeyWebsiteLink,
            KeyDisplayName
        };

        /// <summary>
        /// Covers the keys SaveContentInfo writes plus bis_bitness and bis_version; bis_version is
        /// written by SaveInfo instead.
        /// </summary>
        public static readonly string[] ContentKeys =
        {
            KeyPlatform,
            KeyBitness,
            KeySignatures,
            KeyVersion,
            KeyShortHash,
            KeyFullHash,
            KeyDisplayName,
            KeySize
        };

        /// <summary>
        /// Exactly the keys SaveInfo can write.
        /// </summary>
        public static readonly string[] InfoKeys =
        {
            KeyVersion,
            KeyWebsiteLink,
            KeyFacebookLink,
            KeyYoutubeLink,
            KeyTwitterLink,
            KeyRedditLink
        };

        public bool Contains64BitLibs { get; set; }
        public bool Contains32BitLibs { get; set; }
        public ISet<string> Signatures { get; private set; }
        /// <summary>
        /// Stored as a uint; as a tag it is the Base64 text of its four bytes in the machine's byte
        /// order.
        /// </summary>
        public uint ShortHash { get; set; }
        public byte[] FullHash { get; set; }
        public string Version { get; set; }
        public string ModFolderName { get; set; }
        public string DisplayName { get; set; }

        public string FacebookUrl { get; set; }
        public string TwitterUrl { get; set; }
        public string RedditUrl { get; set; }
        public string YoutubeUrl { get; set; }
        public string SiteUrl { get; set; }
        public long Size { get; set; }

        public KeyValueTagContainer()
        {
            Signatures = new HashSet<string>();
        }

        public void Load(ICollection<KeyValuePair<string, string>> tags)
        {
            var platforms = GetValues(tags, KeyPlatform);

            // Matching here is exact, so a value 'Win32' sets neither flag.
            Contains32BitLibs = platforms.Any(b => b == "win32");
            Contains64BitLibs = platforms.Any(b => b == "win64");

            var getSignatures = GetValues(tags, KeySignatures);
            // Signatures are replaced, not merged, on each Load; the set compares case-sensitively
            // even though GetValues already dropped duplicates ignoring case.
            Signatures.Clear();
            foreach (var signature in getSignatures)
            {
                Signatures.Add(signature);
            }

            // Missing single-value keys become empty strings, not null, through GetValue.
            DisplayName = GetValue(tags, KeyDisplayName);
            Version = GetValue(tags, KeyVersion);
            var shortHash = GetValue(tags, KeyShortHash);
            // Blank hash tags leave the previous ShortHash and FullHash unchanged rather than
            // resetting them.
            if (!string.IsNullOrWhiteSpace(shortHash))
            {
                // Only the first four decoded bytes are used; on a little-endian machine
                // 'AQAAAA==' decodes to 01 00 00 00 and gives 1. Fewer than four bytes, or text
                // that isn't Base64, throws.
                ShortHash = BitConverter.ToUInt32(Convert.FromBase64String(shortHash), 0);
            }
            var fullHash = GetValue(tags, KeyFullHash);
            if (!string.IsNullOrWhiteSpace(fullHash))
            {
                FullHash = Convert.FromBase64String(fullHash);
            }

            FacebookUrl = GetValue(tags, KeyFacebookLink);
            YoutubeUrl = GetValue(tags, KeyYoutubeLink);
            TwitterUrl = GetValue(tags, KeyTwitterLink);
            RedditUrl = GetValue(tags, KeyRedditLink);
            SiteUrl = GetValue(tags, KeyWebsiteLink);
            var sizeValue = GetValue(tags, KeySize);
            // A missing or non-numeric size yields 0, since TryParse sets size to 0 when it fails.
            long size = 0;
            long.TryParse(sizeValue, out size);
            Size = size;
        }

        public ISet<KeyValuePair<string, string>> SaveContentInfo()
        {
            var list = new HashSet<KeyValuePair<string, string>>();
            if (Contains32BitLibs)
            {
                list.Add(new KeyValuePair<string, string>(KeyPlatform, "win32"));
            }
            if (Contains64BitLibs)
            {
                list.Add(new KeyValuePair<string, string>(KeyPlatform, "win64"));
            }
            // With neither flag set, '-' is written so the platform key is still present; Load
            // reads it back as neither platform.
            if (!Contains32BitLibs && !Contains64BitLibs)
            {
                list.Add(new KeyValuePair<string, string>(KeyPlatform, "-"));
            }
            foreach (var sig in Signatures)
            {
                if (!string.IsNullOrWhiteSpace(sig))
                {
                    list.Add(new KeyValuePair<string, string>(KeySignatures, sig));
                }
            }

            // The short hash is written even when zero, whereas the full hash is written only when
            // non-empty.
            list.Add(new KeyValuePair<string, string>(KeyShortHash, Convert.ToBase64String(BitConverter.GetBytes(ShortHash))));
            if (FullHash != null && FullHash.Length > 0)
            {
                list.Add(new KeyValuePair<string, string>(KeyFullHash, Convert.ToBase64String(FullHash)));
            }

            if (!string.IsNullOrWhiteSpace(DisplayName))
            {
                list.Add(new KeyValuePair<string, string>(KeyDisplayName, DisplayName));
            }
            // Size is always written as decimal text, which Load parses back.
            list.Add(new KeyValuePair<string, string>(KeySize, Size.ToString()));
            return list;
        }

        public ISet<KeyValuePair<string, string>> SaveInfo()
        {
            var list = new HashSet<KeyValuePair<string, string>>();
            // Blank values are left out, so a later Load of these tags sets the matching
            // properties to empty strings.
            if (!string.IsNullOrWhiteSpace(Version))
            {
                list.Add(new KeyValuePair<string, string>(KeyVersion, Version));
            }

            if (!string.IsNullOrWhiteSpace(SiteUrl))
            {
                list.Add(new KeyValuePair<string, string>(KeyWebsiteLink, SiteUrl));
            }
            if (!string.IsNullOrWhiteSpace(FacebookUrl))
            {
                list.Add(new KeyValuePair<string, string>(KeyFacebookLink, FacebookUrl));
            }
            if (!string.IsNullOrWhiteSpace(YoutubeUrl))
            {
                list.Add(new KeyValuePair<string, string>(KeyYoutubeLink, YoutubeUrl));
            }
            if (!string.IsNullOrWhiteSpace(TwitterUrl))
            {
                list.Add(new KeyValuePair<string, string>(KeyTwitterLink, TwitterUrl));
            }
            if (!string.IsNullOrWhiteSpace(RedditUrl))
            {
                list.Add(new KeyValuePair<string, string>(KeyRedditLink, RedditUrl));
            }

            return list;
        }

        private static IEnumerable<string> GetValues(IEnumerable<KeyValuePair<string, string>> tags, string key)
        {
            // Keys match case-sensitively; values are de-duplicated ignoring case, keeping the
            // first spelling seen.
            return tags.Where(t => t.Key == key).Select(t => t.Value).Distinct(StringComparer.InvariantCultureIgnoreCase).ToHashSet();
        }

        private static string GetValue(IEnumerable<KeyValuePair<string, string>> tags, string key)
        {
            // When nothing matches, FirstOrDefault returns a default pair whose Key is null, which
            // is how absence is detected; a present key with a null value returns null.
            var kv = tags.FirstOrDefault(t => t.Key == key);
            if (kv.Key != null) return kv.Value;
            return "";
        }
    }
}
