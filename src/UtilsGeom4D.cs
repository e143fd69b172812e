using UnityEngine;

/// <summary>
/// The tesseract's 16 corners (every sign combination of ±1, bit k of the index giving axis k)
/// and its 24 square faces, each as 4 corner indices in loop order.
/// </summary>
public static class UtilsGeom4D
{
	public static readonly Vector4[] kTesseractPoints;
	public static readonly int[,] kTesseractPlanes;

	static UtilsGeom4D()
	{
		kTesseractPoints = new Vector4[16];
		for (int i = 0; i < 16; i++)
		{
			kTesseractPoints[i] = new Vector4((i & 1) != 0 ? 1 : -1, (i & 2) != 0 ? 1 : -1, (i & 4) != 0 ? 1 : -1, (i & 8) != 0 ? 1 : -1);
		}

		// A face spans two axes a < b; the other two axes are fixed at one of their 4 sign pairs.
		kTesseractPlanes = new int[24, 4];
		int f = 0;
		for (int a = 0; a < 4; a++)
		{
			for (int b = a + 1; b < 4; b++)
			{
				for (int i = 0; i < 16; i++)
				{
					if ((i & ((1 << a) | (1 << b))) != 0) continue;
					kTesseractPlanes[f, 0] = i;
					kTesseractPlanes[f, 1] = i | (1 << a);
					kTesseractPlanes[f, 2] = i | (1 << a) | (1 << b);
					kTesseractPlanes[f, 3] = i | (1 << b);
					f++;
				}
			}
		}
	}
}
