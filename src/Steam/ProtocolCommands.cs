using System.Linq;
using System.Windows;

namespace Utils.Steam
{
    /// <summary>
    ///  Utility class for working with steam over steam protocol
    ///  There is no guarantee, that currently logged in user is the same as steam client starts.
    ///  
    ///  All below mentioned in the steam protocol must be url encoded.
    /// </summary>
    public static class ProtocolCommands
    {
        /// <summary>
        ///     Starts default steam browser and validates steam game if running
        /// </summary>
        /// <param name="appId">Steam App Id to validate</param>
        public static void ValidateGame(uint appId)
        {
            System.Diagnostics.Process.Start(string.Format("steam://validate/{0}", appId));
        }

        /// <summary>
        /// Opens steam and shows given dlc page
        /// </summary>
        /// <param name="appId">appId of the user's application.</param>
        public static void OpenDlcPage(uint appId)
        {
            System.Diagnostics.Process.Start(string.Format("steam://url/StoreDlcPage/{0}", appId));
        }

        /// <summary>
        /// Opens steam and shows gameworkshop page of given application
        /// </summary>
        /// <param name="appId">appId of the user's application.</param>
        public static void OpenGameworkshop(uint appId)
        {
            System.Diagnostics.Process.Start(string.Format("steam://url/SteamWorkshopPage/{0}/workshop/", appId));
        }
        /// <summary>
        /// Opens steam and shows gameworkshop page of given application with filters set according to required tags
        /// </summary>
        /// <param name="appId">appId of the user's application.</param>
        /// <param name="requiredTags">Zero or more tags to include into filtering.</param>
        public static void OpenGameworkshopWithRequiredTags(uint appId, params string[] requiredTags)
        {
            // Tags are not encoded here; callers must supply them already url encoded. With no
            // tags the result is empty and no suffix is added.
            string reqTags = string.Join("&", requiredTags.Select(t => "requiredtags[]=" + t));
            System.Diagnostics.Process.Start(string.Format("steam://url/SteamWorkshopPage/{0}{1}", appId, (reqTags == "" ? "" : "&" + reqTags)));
        }

        public static void OpenCommunityFilePage(uint appId, params string[] requiredTags)
        {
            string reqTags = string.Join("&", requiredTags.Select(t => "requiredtags[]=" + t));
            // This produces the same workshop URL as OpenGameworkshopWithRequiredTags.
            System.Diagnostics.Process.Start(string.Format("steam://url/SteamWorkshopPage/{0}{1}", appId, (reqTags == "" ? "" : "&" + reqTags)));
        }

        /// <summary>
        /// Opens steam and shows workshop item by using its published item id
        /// </summary>
        /// <param name="publishedItemId"></param>
        public static void OpenWorkshopItemPage(ulong publishedItemId)
        {
            System.Diagnostics.Process.Start(string.Format("steam://url/CommunityFilePage/{0}", publishedItemId));
        }
        
        /// <summary>
        /// Opens steam downloads page
        /// </summary>
        public static void OpenDownloads()
        {
            System.Diagnostics.Process.Start("steam://open/downloads");
        }

        /// <summary>
        /// Opens steam app's page
        /// </summary>
        /// <param name="appId">appId of the user's application.</param>
        public static void OpenAppPage(uint appId)
        {
            System.Diagnostics.Process.Start(string.Format("steam://url/StoreAppPage/{0}", appId));
        }

        /// <summary>
        /// Open steam and shows published workshop item of currently logged in player.
        /// </summary>
        public static void OpenUsersWorkshopItems(ulong steamId, uint appid)
        {
            System.Diagnostics.Process.Start(string.Format("steam://url/SteamIDCommunityFilesPage/{0}/{1}", steamId, appid));
        }
    }
}
