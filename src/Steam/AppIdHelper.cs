/*
 * Reads an integer app id from steam_appid.txt in the process's current working directory,
 * trimming whitespace before parsing, and stores it in AppId. A missing file, unparsable text or
 * any other exception in the read is logged and AppId takes the given fallback id, so Load returns
 * a value in every handled case.
 */
using System;
using System.IO;
using log4net;

namespace Utils.Steam
{
    public class AppIdHelper
    {
        private const string SteamAppIdFilename = "steam_appid.txt";

        private static readonly ILog Logger = LogManager.GetLogger(typeof(AppIdHelper));

        public int Load(int fallbackId)
        {
            Logger.DebugFormat("[fallback id]={0}", fallbackId);
            try
            {
                string exeLocation = Directory.GetCurrentDirectory();
                Logger.DebugFormat("[exe location]={0}", exeLocation);

                string steamAppIdFileLocation = exeLocation + Path.DirectorySeparatorChar + SteamAppIdFilename;
                Logger.DebugFormat("[steam app id file location]={0}", steamAppIdFileLocation);

                string fileContent = File.ReadAllText(steamAppIdFileLocation).Trim();
                Logger.DebugFormat("[steam app id file content]={0}", fileContent);

                // Int32.Parse rejects text such as 42x with FormatException, and a value beyond
                // int range with OverflowException, which the general catch handles.
                AppId      = Int32.Parse(fileContent);
            }
            catch (System.IO.FileNotFoundException fnf)
            {
                AppId = fallbackId;
                Logger.Error("steam app id file does not exists", fnf);
            }
            catch (System.FormatException fEx)
            {
                AppId = fallbackId;
                Logger.Error("invalid content", fEx);
            }
            catch (Exception ex)
            {
                AppId = fallbackId;
                Logger.Error(ex);
            }

            return AppId;
        }

        public int AppId { get; private set; }
    }
}
