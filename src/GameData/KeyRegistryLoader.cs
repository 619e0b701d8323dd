/*
 * Fills a KeyRegistry with every .bikey file in the top level of one directory, read through
 * BiKey.FromStream. A missing directory adds nothing, and a file that fails to read ends the loop
 * with its exception after earlier keys were added.
 */
using System.IO;

namespace Utils.GameData
{
    public class KeyRegistryLoader
    {
        public string KeyDirectoryPath { get; set; }

        public KeyRegistryLoader(string keyDirectoryPath)
        {
            KeyDirectoryPath = keyDirectoryPath;
        }

        public void Fill(KeyRegistry keyStorage)
        {
            if (!Directory.Exists(KeyDirectoryPath)) return;
            foreach (var item in Directory.GetFiles(KeyDirectoryPath, "*.bikey"))
            {
                using (var fs = new FileStream(item, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    keyStorage.RegisterKey(BiKey.FromStream(fs));
                }
            }
        }
    }
}
