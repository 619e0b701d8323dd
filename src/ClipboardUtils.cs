/*
 * Puts text on the WPF clipboard, making up to five attempts and swallowing each failure, because
 * a single set call can throw while the clipboard is busy.
 */
using System.Windows;

namespace Utils {
    public static class ClipboardUtils {
        /// <summary>
        /// Text is "Version " plus Application.Current.GetVersion(). After five failed attempts it
        /// gives up silently.
        /// </summary>
        public static void CopyVersionToClipboardSafe() {
                // try to set text 5 times with empty handler
                for ( var i = 0; i < 5; i++ ) {
                    try {
                        Clipboard.SetText( "Version " + Application.Current.GetVersion() );
                    } catch {
                        continue;
                    }
                    break;
                }
        }

        /// <summary>
        /// Returns true on the first attempt that succeeds, and false only after all five attempts
        /// throw.
        /// </summary>
        public static bool SetTextToClipboardSafe(string text) {
            // try to set text 5 times with empty handler
            for (var i = 0; i < 5; i ++)
            {
                try {
                    Clipboard.SetText( text );
                    return true;
                } catch {
                }
            }

            return false;
        }
    }
}
