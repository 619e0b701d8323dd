/*
 * Returns true when the Mono.Runtime type can be loaded or the OS platform reports Unix.
 */
using System;

namespace Utils {
    internal class Platform {
        public static bool IsProton() {
            return Type.GetType("Mono.Runtime") != null || Environment.OSVersion.Platform == PlatformID.Unix;
        }
    }
}
