using System;
using System.Configuration;
using System.Diagnostics;
using log4net;


namespace Utils {
public class BrowserUtils {
    private static readonly ILog Logger = LoggerUtils.CreateForCurrentClass();

    /// <summary>
    /// The appSettings value for key is a format string; args fill its placeholders before the URL
    /// is opened. A missing key gives false.
    /// </summary>
    public static bool TryOpenUrlByKey( string key, params string[] args ) {
            var uri = ConfigurationManager.AppSettings[key];
            return uri != null && TryOpenUrl( string.Format( uri, args ) );
        }

    public static bool TryOpenUrl( string url ) {
        try {
            Process.Start( url );
            return true;
        } catch ( Exception exc ) {
            Logger.Error( exc );
            return false;
        }
    }
} // ReSharper disable UnusedMember.Global
}
