/*
 * Opens Windows Explorer with /select so the given path is highlighted in its parent folder; the
 * path is quoted so spaces survive.
 */
using System.Diagnostics;

namespace Utils {
    public static class WindowsExplorerHelper {
        public static void OpenFolder(string folderName) {
            Process.Start(new ProcessStartInfo {
                FileName = "explorer",
                Arguments = string.Format("/e, /select, \"{0}\"", folderName)
            });
        }
    }
}
