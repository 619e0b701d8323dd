/*
 * Detects Visual C++ runtimes by reading registry values through an injected IRegistryReader. Each
 * runtime has a main key with an Installed dword and a Version string. The 11.0, 12.0 and 14.0
 * runtimes also have a DevDiv servicing key with an Install dword and a Version string.
 * DetectPrerequirements reads every value and merges each pair into one PrerequirementsStatus
 * entry.
 */
using System;


namespace Utils {
    public class PrerequirementsVerifier : IPrerequirementsVerifier {
        /// <summary>
        /// The value names differ between the two kinds of key: main keys use "Installed" and
        /// DevDiv keys use "Install".
        /// </summary>
        public const string Vc11X86DevDivRegistryKeyPath =
            @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\DevDiv\vc\Servicing\11.0\RuntimeMinimum";
        public const string Vc11x86RegistryKeyPath =
            @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\VisualStudio\11.0\VC\Runtimes\x86";

        public const string Vc10x86RegistryKeyPath =
            @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\VisualStudio\10.0\VC\VCRedist\x86";

        public const string Vc12x86RegistryKeyPath =
            @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\VisualStudio\12.0\VC\Runtimes\x86";
        public const string Vc12X86DevDivRegistryKeyPath = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\DevDiv\vc\Servicing\12.0\RuntimeMinimum";

        public const string Vc14x64RegistryKeyPath =
    @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\VisualStudio\14.0\VC\Runtimes\x64";

        public const string Vc14X64DevDivRegistryKeyPath = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\DevDiv\vc\Servicing\14.0\RuntimeMinimum";

        /// <summary>
        /// Only this reader is used for registry access, so the detection logic does not depend on
        /// a real registry.
        /// </summary>
        private readonly IRegistryReader _registryReader;

        public PrerequirementsVerifier( [NotNull] IRegistryReader registryReader ) {
            if ( registryReader == null ) {
                throw new ArgumentNullException( "registryReader" );
            }
            _registryReader = registryReader;
        }

        /// <summary>
        /// All fourteen values are read every time, whether or not they are needed.
        /// </summary>
        public PrerequirementsStatus DetectPrerequirements() {
            var vc10x86Flag = _registryReader.GetDword(Vc10x86RegistryKeyPath, "Installed");
            var vc10x86Version = _registryReader.GetString(Vc10x86RegistryKeyPath,"Version");
            var vc11x86Flag = _registryReader.GetDword(Vc11x86RegistryKeyPath, "Installed");
            var vc11x86Version = _registryReader.GetString(Vc11x86RegistryKeyPath, "Version");
            var vc11x86DevDivFlag = _registryReader.GetDword(Vc11X86DevDivRegistryKeyPath, "Install");
            var vc11x86DevDivVersion = _registryReader.GetString(Vc11X86DevDivRegistryKeyPath, "Version");
            var vc12x86Flag = _registryReader.GetDword(Vc12x86RegistryKeyPath, "Installed");
            var vc12x86Version = _registryReader.GetString(Vc12x86RegistryKeyPath, "Version");
            var vc12x86DevDivFlag = _registryReader.GetDword(Vc12X86DevDivRegistryKeyPath, "Install");
            var vc12x86DevDivVersion = _registryReader.GetString(Vc12X86DevDivRegistryKeyPath, "Version");
            var vc14x64Flag = _registryReader.GetDword(Vc14x64RegistryKeyPath, "Installed");
            var vc14x64Version = _registryReader.GetString(Vc14x64RegistryKeyPath, "Version");
            var vc14x64DevDivFlag = _registryReader.GetDword(Vc14X64DevDivRegistryKeyPath, "Install");
            var vc14x64DevDivVersion = _registryReader.GetString(Vc14X64DevDivRegistryKeyPath, "Version");


            // A runtime counts as installed when either flag is 1. The version comes from the main
            // key if its flag is 1 and otherwise from DevDiv. IsDevDiv is true only when the
            // DevDiv flag alone is 1. Example: 12.0 main flag 0, DevDiv flag 1 → installed, DevDiv
            // version, IsDevDiv true. The 2010 runtime uses its main key only.
            return new PrerequirementsStatus(vc10x86Flag == 1, vc10x86Version,
                vc11x86Flag == 1 || vc11x86DevDivFlag == 1, vc11x86Flag == 1 ? vc11x86Version : vc11x86DevDivVersion,
                vc11x86Flag != 1 && vc11x86DevDivFlag == 1,
                vc12x86Flag == 1 || vc12x86DevDivFlag == 1, vc12x86Flag == 1 ? vc12x86Version : vc12x86DevDivVersion,
                vc12x86Flag != 1 && vc12x86DevDivFlag == 1,
                vc14x64Flag == 1 || vc14x64DevDivFlag == 1, vc14x64Flag == 1 ? vc14x64Version : vc14x64DevDivVersion,
                vc14x64Flag != 1 && vc14x64DevDivFlag == 1);
        }

    }
}
