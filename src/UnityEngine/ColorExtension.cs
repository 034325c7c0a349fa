/*
 * Adds HSV readings to Unity Color as extension methods. Hue is read in whole degrees, and
 * saturation and value on a 0 to 255 scale. Offset shifts those three readings and rebuilds a
 * color through ColorHSV.FromHsv, and ToString2 prints RGB together with the three readings. Alpha
 * is ignored throughout.
 */
using System.Security.Cryptography;
using UnityEngine;

namespace UnityEngine
{
public static class ColorExtension
{
	public static int h (this Color c)
	{
        float min = Mathf.Min(c.r, c.g, c.b);
        float max = Mathf.Max(c.r, c.g, c.b);
        // A grey color has no hue, so it returns 0 and avoids dividing by zero.
        if (max == min) return 0;

        // RGB->HSV
        float h = 0;
        if(max==c.r) {
            h = 60f * (c.g - c.b) / (max - min);
        }else if(max==c.g) {
            h = 60f * (c.b - c.r) / (max - min) + 120f;
        }else if(max==c.b) {
            h = 60f * (c.r - c.g) / (max - min) + 240f;
        }
        // Negative results wrap around, e.g. r=1, g=0, b=0.5 gives -30 and then 330. Pure green
        // (0,1,0) gives 120.
        if (h < 0) h += 360f;
        return (int)Mathf.Round(h);
	}

    public static int s (this Color c)
    {
        float min = Mathf.Min(c.r, c.g, c.b);
        float max = Mathf.Max(c.r, c.g, c.b);
        // Black would divide by zero, so it returns 0.
        if (max == 0) return 0;

        // RGB->HSV
        return (int)(255f * (max - min) / max);
    }

    public static int v (this Color c)
    {
        float max = Mathf.Max(c.r, c.g, c.b);
        return (int)(255f * max);
    }

    /// <summary>
    /// Works on the rounded integer readings, so a round trip can lose precision. The sums are
    /// passed on unchanged, whatever their range.
    /// </summary>
    public static Color Offset (this Color c, int offsetH, int offsetS, int offsetV)
    {
        int h = c.h() + offsetH;
        int s = c.s() + offsetS;
        int v = c.v() + offsetV;

        return ColorHSV.FromHsv(h, s, v);
    }

    public static string ToString2(this Color c)
    {
        return string.Format("R={0}, G={1}, B={2}, H={3}, S={4}, V={5}", c.r, c.g, c.b, c.h(), c.s(), c.v());
	}
}
}
