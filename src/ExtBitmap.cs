using System;
using System.Drawing;

namespace Geo3D
{
    /// <summary>
    /// Edge detection on the pictures of the cross-sections.
    /// </summary>
    public static class ExtBitmap
    {
        // The eight Kirsch compass kernels, N, NW, W, SW, S, SE, E and NE
        private static readonly int[][] kirsch = new int[][]
        {
            new int[] { 5, 5, 5, -3, 0, -3, -3, -3, -3 },
            new int[] { 5, 5, -3, 5, 0, -3, -3, -3, -3 },
            new int[] { 5, -3, -3, 5, 0, -3, 5, -3, -3 },
            new int[] { -3, -3, -3, 5, 0, -3, 5, 5, -3 },
            new int[] { -3, -3, -3, -3, 0, -3, 5, 5, 5 },
            new int[] { -3, -3, -3, -3, 0, 5, -3, 5, 5 },
            new int[] { -3, -3, 5, -3, 0, 5, -3, -3, 5 },
            new int[] { -3, 5, 5, -3, 0, 5, -3, -3, -3 }
        };

        /// <summary>
        /// Kirsch edge detection, the strongest of the eight compass responses per channel. Mode 0
        /// draws the edges in black over the picture (the layers keep their fill); mode 1 keeps
        /// only the edges, in the colour of their response, on a transparent ground.
        /// </summary>
        public static Bitmap KirschFilter(Bitmap sourceBitmap, int mode, bool grayscale)
        {
            int width = sourceBitmap.Width;
            int height = sourceBitmap.Height;
            int[] source = GeoUTIL.ReadPixels(sourceBitmap);
            int[] result = new int[source.Length];

            if (grayscale)
            {
                for (int i = 0; i < source.Length; i++)
                {
                    int gray = (int)(((source[i] >> 16) & 255) * 0.3 + ((source[i] >> 8) & 255) * 0.59 + (source[i] & 255) * 0.11);
                    source[i] = (int)(source[i] & 0xFF000000) | (gray << 16) | (gray << 8) | gray;
                }
            }

            for (int y = 1; y < height - 1; y++)
            {
                for (int x = 1; x < width - 1; x++)
                {
                    int edge = 0;
                    for (int shift = 0; shift <= 16; shift += 8)
                    {
                        int strongest = 0;
                        foreach (int[] kernel in kirsch)
                        {
                            int sum = 0;
                            for (int k = 0; k < 9; k++)
                                sum += kernel[k] * ((source[(y + k / 3 - 1) * width + x + k % 3 - 1] >> shift) & 255);
                            strongest = Math.Max(strongest, sum);
                        }
                        edge |= Math.Min(strongest, 255) << shift;
                    }

                    int i = y * width + x;
                    if (mode == 0)
                        result[i] = edge != 0 ? unchecked((int)0xFF000000) : source[i];
                    else
                        result[i] = edge != 0 ? unchecked((int)0xFF000000) | edge : 0;
                }
            }

            return GeoUTIL.WritePixels(result, width, height);
        }
    }
}
