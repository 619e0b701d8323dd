using System;
using System.Windows.Media;

namespace Utils {
public static class ColorUtils {
    private const double Epsilon = 0.001;

    /// <summary>
    /// Produces hue, lightness and saturation, each in 0..1. Example: (255,0,0) gives L=0.5, S=1
    /// and H=6/6=1.0, not 0.
    /// </summary>
    public static Hls ColorToHls(Color rgb) {
        // Convert RGB to range 0-1
        var redd = (double) rgb.R / 255;
        var greend = (double) rgb.G / 255;
        var blued = (double) rgb.B / 255;

        double lumin, saturat, hue, delta, cmin, cmax, redDelta, greenDelta, blueDelta;

        // get max and min value in our color triplet
        cmax = MathUtils.Max(redd, greend, blued);
        cmin = MathUtils.Min(redd, greend, blued);

        // Lightness is the average of the largest and smallest color components
        lumin = (cmax + cmin) / 2;

        // if cmax equals cmin, color is gray and the saturation should be 0, So never executes. 
        delta = (cmax - cmin);

        // The range doubles as saturation. Grey input has delta 0, skips the division and keeps
        // S=0.
        saturat = delta;

        if ( saturat > 0 ) {
            saturat /= (lumin <= 0.5) ? (cmax + cmin) : (2 - cmax - cmin);
        }

        // For grey input these are 0/0, so they and the hue become NaN. HslToRgb ignores hue when
        // S is below Epsilon.
        redDelta = (cmax - redd) / delta;
        greenDelta = (cmax - greend) / delta;
        blueDelta = (cmax - blued) / delta;

        // Calc hue beetwen 0 and 1
        if ( Math.Abs(redd - cmax) < Epsilon ) {
            hue = Math.Abs(greend - cmin) < Epsilon ? 5.0 + blueDelta : 1.0 - greenDelta;
        } else if ( Math.Abs(greend - cmax) < Epsilon ) {
            hue = Math.Abs(blued - cmin) < Epsilon ? 1.0 + redDelta : 3.0 - blueDelta;
        } else {
            hue = Math.Abs(redd - cmin) < Epsilon ? 3.0 + greenDelta : 5.0 - redDelta;
        }

        // Sector values 0..6 are scaled to 0..1.
        hue /= 6;

        return new Hls(hue, lumin, saturat);
    }

    /// <summary>
    /// Expects h, s and l in 0..1.
    /// </summary>
    public static Color HslToRgb(double h, double s, double l) {
        double r, g, b;
        var h4 = 1.0/3.0;
        if ( Math.Abs(s) < Epsilon ) {
            r = g = b = l; // achromatic
        } else {
            // m2 is the top of the channel range and m1 the bottom. Example: l=0.5 and s=1 give
            // m2=1 and m1=0.
            double m2 = (l < 0.5) ? l * (1+s) : l+s-l*s;
            double m1 = 2*l-m2;
            r = HueToRgb(m1, m2, h+h4);
            g = HueToRgb(m1, m2, h);
            b = HueToRgb(m1, m2, h-h4);
        }
        // Rounds, so a channel computed a little below a whole number keeps its value. Example:
        // 0.999*255=254.7 becomes 255.
        return Color.FromRgb((byte) Math.Round(r*255), (byte) Math.Round(g*255), (byte) Math.Round(b*255));
    }

    /// <summary>
    /// t is wrapped by one turn only; for h in 0..1, h±1/3 stays within -1/3..4/3.
    /// </summary>
    private static double HueToRgb(double p, double q, double t) {
        if ( t < 0 ) t += 1;
        if ( t > 1 ) t -= 1;
        if ( t < 1.0/6.0 ) return p+(q-p)*6*t;
        if ( t < 0.5 ) return q;
        if ( t < 2.0/3.0 ) return p+(q-p)*(2.0/3.0-t)*6;
        return p;
    }
} // ReSharper disable UnusedMember.Global
}
