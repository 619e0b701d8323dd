/*
 * Probes a URL by opening a WebClient read stream and closing it unread. Success gives Online; any
 * exception is logged and gives Offline.
 */
using System;
using System.Net;
using log4net;

namespace Utils {
    public class ConnectionHelper : IConnetionHelper {
        private static readonly ILog Logger = LoggerUtils.CreateForCurrentClass();

        public ConnectionStatus IsConnectionAlive(string url) {
            try {
                using (var client = new WebClient()) {
                    using (client.OpenRead(url)) { }
                    return ConnectionStatus.Online;
                }
            } catch (Exception ex) {
                Logger.Error(ex);
                return ConnectionStatus.Offline;
            }
        }
    }
}
