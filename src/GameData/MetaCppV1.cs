/*
 * Value pair holding the protocol number and timestamp that MetaCppReader parses.
 */
namespace Utils.GameData
{
    public struct MetaCppV1
    {
        public int Protocol { get; set; }
        public ulong Timestamp { get; set; }
    }
}
