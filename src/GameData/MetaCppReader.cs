/*
 * Reads the protocol and timestamp values from config text, parsed by CppReader, into a MetaCppV1.
 */
using System.Collections.Generic;
using System.Linq;

namespace Utils.GameData
{
    public class MetaCppReader
    {
        public MetaCppV1 Load(string path)
        {
            var keyValuePairs = new CppReader().Load(path).ToList();
            return Cast(keyValuePairs);
        }

        /// <exception cref="System.ArgumentNullException">keyValuePairs</exception>
        private MetaCppV1 Cast([NotNull] ICollection<KeyValuePair<string, string>> keyValuePairs)
        {
            if (keyValuePairs == null) throw new System.ArgumentNullException("keyValuePairs");
            return new MetaCppV1
            {
                Protocol = Helper.GetInt32(keyValuePairs, "protocol"),
                Timestamp = Helper.GetUint64(keyValuePairs, "timestamp")
            };
        }

        public MetaCppV1 Parse(string content)
        {
            return Cast(new CppReader().Parse(content).ToList());
        }

        public static class Helper
        {
            public static int GetInt32(IEnumerable<KeyValuePair<string, string>> dic, string name)
            {
                // Keys match exactly and case-sensitively, and the first match wins. A missing key
                // yields the default pair with a null Value, so int.Parse throws
                // ArgumentNullException. Surrounding whitespace such as "5 " is accepted.
                return int.Parse(dic.FirstOrDefault(t=>t.Key == name).Value);
            }

            public static ulong GetUint64(IEnumerable<KeyValuePair<string, string>> dic, string name)
            {
                // Same lookup rules as GetInt32; a missing key throws ArgumentNullException, and a
                // negative value throws OverflowException.
                return  ulong.Parse(dic.FirstOrDefault(t=>t.Key == name).Value);
            }
        }
    }
}
