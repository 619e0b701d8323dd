/*
 * Contract for computing a mod's hashes from its directory path.
 */
namespace Utils.GameData
{
    public interface IModHashCalculator
    {
        ModHashes CalculateHash(string modDirPath);
    }
}
