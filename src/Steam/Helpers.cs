/*
 * Sets the SteamAppId environment variable for the current process from AppIdHelper.Load, which
 * falls back to the given id when the file cannot be read; any remaining exception is logged
 * rather than rethrown.
 */
using System;
using log4net;

namespace Utils.Steam
{
    public class Helpers
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(Helpers));

        public static void ForceSteamAppId(int fallbackId)
        {
            try
            {
                var appIdReolver = new AppIdHelper();
                appIdReolver.Load(fallbackId);

                Environment.SetEnvironmentVariable("SteamAppId", appIdReolver.AppId.ToString());
            }
            catch (Exception e)
            {
                Logger.Error("Unable to reset SteamAppId environment variable. Publisher may use DayZ Tools workshop instead of DayZ workshop", e);
            }
        }
    }
}
