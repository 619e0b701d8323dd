/*
 * Read-only result of Visual C++ runtime detection. For each runtime it holds an installed flag
 * and a version, and for three of them whether the runtime was found only through the DevDiv
 * servicing entry. PrerequirementsVerifier fills the 2012 values from the 11.0 registry keys, the
 * 2013 values from 12.0 and the 2015 values from 14.0.
 */
namespace Utils {
    public class PrerequirementsStatus {
        public bool VisualCRuntime2015_X64_Installed { get; private set; }

        public string VisualCRuntime2015_X64_Version { get; private set; }

        /// <summary>
        /// True when the runtime was counted as installed only because of its DevDiv entry.
        /// </summary>
        public bool IsVisualCRuntime2015_X64_IsDevDiv { get; private set; }

        /// <summary>
        /// Only the x64 2015 runtime decides this result; the other runtimes are informational.
        /// </summary>
        public bool IsVisualCRuntimeOk {get { return VisualCRuntime2015_X64_Installed; } }

        /// <summary>
        /// All arguments are positional and many are bools of the same type, so swapping two of
        /// them still compiles but stores wrong values.
        /// </summary>
        public PrerequirementsStatus( bool visualCRuntime2010X86Installed, string visualCRuntime2010X86Version,
            bool visualCRuntime2012X86Installed, string visualCRuntime2012X86Version, bool isIsVisualCRuntime2012X86DevDiv,
            bool visualCRuntime2013X86Installed, string visualCRuntime2013X86Version, bool isIsVisualCRuntime2013X86DevDiv,
            bool visualCRuntime2015X64Installed, string visualCRuntime2015X64Version, bool visualCRuntime2015X64DevDiv ) {
            VisualCRuntime2010_X86_Installed = visualCRuntime2010X86Installed;
            VisualCRuntime2010_X86_Version = visualCRuntime2010X86Version;
            VisualCRuntime2012_X86_Installed = visualCRuntime2012X86Installed;
            VisualCRuntime2012_X86_Version = visualCRuntime2012X86Version;
            IsVisualCRuntime2012_X86_IsDevDiv = isIsVisualCRuntime2012X86DevDiv;
            VisualCRuntime2013_X86_Installed = visualCRuntime2013X86Installed;
            VisualCRuntime2013_X86_Version = visualCRuntime2013X86Version;
            IsVisualCRuntime2013_X86_IsDevDiv = isIsVisualCRuntime2013X86DevDiv;
            VisualCRuntime2015_X64_Installed = visualCRuntime2015X64Installed;
            VisualCRuntime2015_X64_Version = visualCRuntime2015X64Version;
            IsVisualCRuntime2015_X64_IsDevDiv = visualCRuntime2015X64DevDiv;
        }

        public bool VisualCRuntime2010_X86_Installed { get; private set; }

        public string VisualCRuntime2010_X86_Version  { get; private set; }

        public bool VisualCRuntime2012_X86_Installed  { get; private set; }

        public string VisualCRuntime2012_X86_Version  { get; private set; }

        public bool IsVisualCRuntime2012_X86_IsDevDiv  { get; private set; }

        public bool VisualCRuntime2013_X86_Installed  { get; private set; }

        public string VisualCRuntime2013_X86_Version  { get; private set; }

        public bool IsVisualCRuntime2013_X86_IsDevDiv  { get; private set; }
    }
}
