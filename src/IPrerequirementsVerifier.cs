/*
 * Declares a single detection call returning a PrerequirementsStatus result.
 */
namespace Utils
{
    public interface IPrerequirementsVerifier
    {
        PrerequirementsStatus DetectPrerequirements();
    }
}
