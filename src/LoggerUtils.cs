/*
 * Creates a log4net logger named after the short type name of the class that calls it, or "?" when
 * that type cannot be found.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;
using log4net;

namespace Utils {
public static class LoggerUtils {
    /// <summary>
    /// NoInlining keeps this method as its own stack frame, so frame 1 is always the caller and not
    /// some method further up.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static ILog CreateForCurrentClass() {
        const string unknown = "?";
        var ownerName   = unknown;
        var stackFrame  = new StackFrame(1);
        if(stackFrame != null) {
            var method = stackFrame.GetMethod();
            if(method.DeclaringType != null) {
                ownerName = method.DeclaringType.Name;
            }
        }
        return LogManager.GetLogger(ownerName);
    }
}
}
