/*
 * Declares a check reporting a URL's connection as Online or Offline.
 */
namespace Utils
{
    public interface IConnetionHelper
    {
        ConnectionStatus IsConnectionAlive(string url);
    }
}
