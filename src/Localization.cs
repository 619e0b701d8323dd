/*
 * Finds a culture whose DisplayName matches the given name, ignoring case, and returns a specific
 * culture for it, or null when no culture matches.
 */
using System;
using System.Globalization;
using System.Linq;

namespace Utils {
    public static class Localization {
        public static CultureInfo GetSpecificCulture(string displayName) {
            // The two Chinese names are handled first and give the neutral zh-Hans and zh-Hant
            // cultures directly, without converting them to a specific culture.
            if (string.Equals(displayName, "Chinese (Simplified)", StringComparison.InvariantCultureIgnoreCase))
              {
                 return new CultureInfo("zh-Hans");
              } 
            if (string.Equals(displayName, "Chinese (Traditional)", StringComparison.InvariantCultureIgnoreCase))
              {
                return new CultureInfo("zh-Hant");
              }

            // Searches every culture the framework knows and takes the first whose DisplayName
            // matches.
            var uiCulture = CultureInfo
             .GetCultures( CultureTypes.AllCultures )
             .FirstOrDefault( c => string.Equals(c.DisplayName, displayName, StringComparison.InvariantCultureIgnoreCase) );
            // CreateSpecificCulture turns a neutral match such as "fr" into a specific culture
            // such as fr-FR.
            if (uiCulture != null)
                return CultureInfo.CreateSpecificCulture(uiCulture.Name);
            return null;
        }
    }
}
