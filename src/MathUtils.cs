/*
 * Maximum and minimum of three doubles, built from nested Math.Max and Math.Min calls; a NaN
 * argument gives NaN.
 */
using System;

namespace Utils {
public static class MathUtils {
    public static double Max(double num1, double num2, double num3) {
        return Math.Max(Math.Max(num1, num2), num3);
    }

    // Returns minimum from 3 values
    public static double Min(double num1, double num2, double num3) {
        return Math.Min(Math.Min(num1, num2), num3);
    }

} // ReSharper disable UnusedMember.Global
}
