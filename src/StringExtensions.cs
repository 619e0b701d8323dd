using System;

namespace Utils
{
    public static class StringExtensions
    {
        /// <summary>
        /// Removes the first of the suffixes that ends the name, ignoring case, so "foo_x64" and
        /// "foo" both give "foo". The rest of the name keeps its case.
        /// </summary>
        public static string GetNormalizedFilename(this string name, string[] suffixes)
        {
            foreach (var suffix in suffixes)
            {
                if (name.EndsWith(suffix, StringComparison.InvariantCultureIgnoreCase))
                    return name.Substring(0, name.Length - suffix.Length);
            }
            return name;
        }
    }
}
