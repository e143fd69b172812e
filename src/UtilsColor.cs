/*
 * Per-channel color helpers. SetAlpha and SetBrightness return modified copies of the struct. The
 * float Color overloads multiply or add without clamping, while the Color32 overloads clamp at
 * 255.
 */
using UnityEngine;

public static class UtilsColor 
{
	public static Color SetAlpha(this Color c, float a)
	{
		c.a = a;
		return c;
	}

	public static Color32 SetAlpha(this Color32 c, byte a)
	{
		c.a = a;
		return c;
	}

	public static Color Multiply(Color c1, Color c2)
	{
		c1.r *= c2.r;
		c1.g *= c2.g;
		c1.b *= c2.b;
		c1.a *= c2.a;
		return c1;
	}

	public static Color32 Multiply(Color32 c1, Color32 c2)
	{
		// Each channel is mapped to 0–1, multiplied and mapped back, and the byte cast truncates;
		// e.g. 128 × 128 gives 255 × 0.252 ≈ 64.25, stored as 64.
		c1.r = (byte)(255 * Mathf.Min(1, (c1.r/255.0f) * (c2.r/255.0f)));
		c1.g = (byte)(255 * Mathf.Min(1, (c1.g/255.0f) * (c2.g/255.0f)));
		c1.b = (byte)(255 * Mathf.Min(1, (c1.b/255.0f) * (c2.b/255.0f)));
		c1.a = (byte)(255 * Mathf.Min(1, (c1.a/255.0f) * (c2.a/255.0f)));

		return c1;
	}

	public static Color Add(Color c1, Color c2)
	{
		c1.r += c2.r;
		c1.g += c2.g;
		c1.b += c2.b;
		c1.a += c2.a;
		return c1;
	}

	public static Color32 Add(Color32 c1, Color32 c2)
	{
		// The sum is computed as an int, so 200 + 100 = 300 is clamped to 255 rather than
		// wrapping.
		c1.r = (byte)Mathf.Min(255, c1.r + c2.r);
		c1.g = (byte)Mathf.Min(255, c1.g + c2.g);
		c1.b = (byte)Mathf.Min(255, c1.b + c2.b);
		c1.a = (byte)Mathf.Min(255, c1.a + c2.a);

		return c1;
	}

	public static Color SetBrightness(this Color c, float b)
	{
		// Alpha is left unchanged.
		c.r *= b;
		c.g *= b;
		c.b *= b;
		return c;
	}

	/// <summary>
	/// Takes channels in the 0–255 range; alpha defaults to 255, which gives 1.
	/// </summary>
	public static Color RGB255(float r, float g, float b, float a = 255)
	{
		return new Color(r / 255, g / 255, b / 255, a / 255);
	}
}
