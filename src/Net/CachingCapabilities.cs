using System;

namespace Utils.Net
{
    /// <summary>
    /// Conditional request headers that CachingWebClient may send for a cached address.
    /// </summary>
    [Flags]
    public enum CachingCapabilities
    {
        SupportEtag = 1,
        SupportLastModified = 2
    }
}
