/*
 * Tests the HSV helpers. FromHsv takes hue in degrees and saturation and value on a 0–255 scale,
 * wrapping hue and clamping the other two. The h, s and v extensions read those scales back, and
 * Offset shifts them with the same clamping.
 */
using UnityEngine;
using Xunit;

public class ColorTest
{
	static void Near(float expected, float actual)
	{
		Assert.InRange(actual, expected - 0.01f, expected + 0.01f);
	}

	[Fact]
	public void FromHsvWrapsHueAndClampsSaturationAndValue()
	{
		Color red = ColorHSV.FromHsv(360, 255, 255);
		Near(1, red.r); Near(0, red.g); Near(0, red.b);
		Color pink = ColorHSV.FromHsv(-30, 300, 255);
		// Hue -30 wraps to 330, halfway through the 300–360 sector, so blue is 0.5. Saturation 300
		// clamps to full.
		Near(1, pink.r); Near(0, pink.g); Near(0.5f, pink.b);
		Color green = ColorHSV.FromHsv(120, 255, 255);
		Near(0, green.r); Near(1, green.g); Near(0, green.b);
		Color gray = ColorHSV.FromHsv(200, 0, 128);
		Near(128 / 255f, gray.r); Near(gray.r, gray.b);
		Color black = ColorHSV.FromHsv(10, 255, -5);
		Near(0, black.r);
	}

	[Fact]
	public void ExtensionsReadHsvBackAndOffsetIt()
	{
		Color c = ColorHSV.FromHsv(240, 255, 255);
		Assert.Equal(240, c.h());
		Assert.Equal(255, c.s());
		Assert.Equal(255, c.v());
		Color d = c.Offset(-120, -255, -128);
		Assert.Equal(0, d.s());
		// Value 255 - 128 gives 127, and saturation 255 - 255 bottoms out at 0.
		Assert.Equal(127, d.v());
		Color gray = new Color(0.5f, 0.5f, 0.5f);
		Assert.Equal(0, gray.h());
		Assert.Equal(0, gray.s());
		Assert.Equal(0, new Color(0, 0, 0).h());
		Assert.Equal("R=0, G=0, B=1, H=240, S=255, V=255", c.ToString2());
	}
}
