/*
 * Holds hue, lightness and saturation on a 0–1 scale and converts them to and from WPF colors
 * through ColorUtils.
 */
using System;
using System.Windows.Media;

namespace Utils {
public struct Hls {
    public Hls(double h, double l, double s) : this() {
        H = h;
        L = l;
        S = s;
    }

    public double H { get; set; }

    public double L { get; set; }

    public double S { get; set; }

    /// <summary>
    /// Multiplies lightness, capped at 1: L 0.4 with fraction 1.5 gives 0.6, and with fraction 3
    /// gives 1.0.
    /// </summary>
    public Hls ChangeLightness(double fraction) {
        return new Hls(H, Math.Min(1.0, L * fraction), S);
    }

    public Color ToColor() {
        return ColorUtils.HslToRgb(H, S, L);
    }

    public static Hls FromColor(Color c) {
        return ColorUtils.ColorToHls(c);
    }
}
}
