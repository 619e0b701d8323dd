/*
 * Opens a workshop item through the steam protocol, or otherwise through the AddonFileDetailPage
 * app setting used as a format template with the published id substituted for {0}; a blank or
 * missing setting opens nothing.
 */
using System.Configuration;

namespace Utils.Steam
{
    public static class SteamBrowserUtils
    {
        public static void OpenAddonPageImpl(ulong publishedID, bool useSteam)
        {
            if(useSteam)
                ProtocolCommands.OpenWorkshopItemPage(publishedID);
            else
            {
                string url = ConfigurationManager.AppSettings["AddonFileDetailPage"];
                if (!string.IsNullOrWhiteSpace(url))
                {
                    BrowserUtils.TryOpenUrl(string.Format(url, publishedID));
                }
            }
        }
    }
}
