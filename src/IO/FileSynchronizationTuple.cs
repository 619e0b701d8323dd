/*
 * Pairs the left and right file found at one relative path with the sync action chosen for them.
 */
namespace Utils.IO
{
    public class FileSynchronizationTuple
    {
        public string RelativePath { get; set; }

        public SmartFileInfo LeftFile { get; set; }

        public SmartFileInfo RightFile { get; set; }

        public SyncAction SyncAction { get; set; }
    }
}
