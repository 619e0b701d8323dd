/*
 * Extracts name = value pairs from config text line by line with a regex and keeps them in file
 * order, duplicates included.
 */
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace Utils.GameData
{
    public class CppReader
    {
        /// <summary>
        /// The pattern is not anchored and the greedy [^;]* stops only at a semicolon or line end.
        /// For example, "protocol = 1 ;" gives key "protocol" and value "1 " with its trailing
        /// space.
        /// </summary>
        private static readonly Regex KeyValueRegex = new Regex("(?<key>(\\w+))\\s*=\\s*(?<value>([^;]*))\\s*;?", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

        /// <exception cref="IOException"/>
        public IEnumerable<KeyValuePair<string, string>> Load(string path)
        {
            var text = File.ReadAllText(path);
            return Parse(text);
        }

        public IEnumerable<KeyValuePair<string, string>> Parse(string content)
        {
            // Splitting CRLF text on both characters leaves empty strings between them; these fail
            // the match and are skipped.
            var lines = content.Split(new[] {'\r', '\n'});
            var result = new List<KeyValuePair<string, string>>();
            foreach (var line in lines)
            {
                var match = KeyValueRegex.Match(line);
                if (!match.Success) continue;
                result.Add(new KeyValuePair<string, string>(match.Groups["key"].Value, match.Groups["value"].Value));
            }
            return result;
        }
    }
}
