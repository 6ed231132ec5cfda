// Warp: triangle-mesh image warping, cross-dissolve and logo overlay on
// premultiplied ARGB pixel arrays (0xAARRGGBB, row-major).
using System;

namespace MorphLib.Graphics
{
    public static class Warp
    {
        /// <summary>
        /// Warps src so that the source mesh lands on the destination mesh. Both meshes hold
        /// (count+1)x(count+1) points row by row, in pixels of their own picture. Pixels covered
        /// by no triangle stay 0. A plain resize is a warp with count 1 and the corners as meshes.
        /// </summary>
        public static int[] WarpMesh(int[] src, int srcWidth, int srcHeight, double[] srcX, double[] srcY,
            double[] dstX, double[] dstY, int count, int width, int height)
        {
            int[] dst = new int[width * height];
            int n = count + 1;
            for (int row = 0; row < count; row++)
            {
                for (int col = 0; col < count; col++)
                {
                    int tl = row * n + col;
                    int tr = tl + 1;
                    int bl = tl + n;
                    int br = bl + 1;
                    DrawTriangle(dst, width, height, src, srcWidth, srcHeight, srcX, srcY, dstX, dstY, tl, tr, bl);
                    DrawTriangle(dst, width, height, src, srcWidth, srcHeight, srcX, srcY, dstX, dstY, tr, br, bl);
                }
            }
            return dst;
        }

        /// <summary>Mixes two pictures per channel: (1-t)*a + t*b, rounded.</summary>
        public static int[] Blend(int[] a, int[] b, double t)
        {
            int[] result = new int[a.Length];
            for (int i = 0; i < a.Length; i++)
            {
                int pixel = 0;
                for (int shift = 0; shift < 32; shift += 8)
                {
                    double v = (1 - t) * ((a[i] >> shift) & 0xFF) + t * ((b[i] >> shift) & 0xFF);
                    pixel |= Clamp(v) << shift;
                }
                result[i] = pixel;
            }
            return result;
        }

        /// <summary>Draws the logo over the bottom-right corner of dst using its alpha.</summary>
        public static void Overlay(int[] dst, int width, int height, int[] logo, int logoWidth, int logoHeight)
        {
            int left = width - logoWidth;
            int top = height - logoHeight;
            for (int ly = Math.Max(0, -top); ly < logoHeight; ly++)
            {
                for (int lx = Math.Max(0, -left); lx < logoWidth; lx++)
                {
                    int l = logo[ly * logoWidth + lx];
                    int i = (top + ly) * width + left + lx;
                    int keep = 255 - ((l >> 24) & 0xFF);
                    int pixel = 0;
                    for (int shift = 0; shift < 32; shift += 8)
                    {
                        // Premultiplied "over": logo + dst * (1 - logo alpha).
                        double v = ((l >> shift) & 0xFF) + ((dst[i] >> shift) & 0xFF) * keep / 255.0;
                        pixel |= Clamp(v) << shift;
                    }
                    dst[i] = pixel;
                }
            }
        }

        // Fills one destination triangle, mapping each pixel centre back to the source triangle.
        private static void DrawTriangle(int[] dst, int width, int height, int[] src, int srcWidth, int srcHeight,
            double[] srcX, double[] srcY, double[] dstX, double[] dstY, int i0, int i1, int i2)
        {
            double x0 = dstX[i0], y0 = dstY[i0];
            double ax = dstX[i1] - x0, ay = dstY[i1] - y0;
            double bx = dstX[i2] - x0, by = dstY[i2] - y0;
            double det = ax * by - bx * ay;
            // Skips zero-area triangles and ones with invalid coordinates.
            if (!(Math.Abs(det) > 1e-9) || double.IsInfinity(det))
            {
                return;
            }

            // Pixel rows and columns whose centres lie in the bounding box, clipped to the output.
            double minX = Math.Min(x0, Math.Min(dstX[i1], dstX[i2]));
            double maxX = Math.Max(x0, Math.Max(dstX[i1], dstX[i2]));
            double minY = Math.Min(y0, Math.Min(dstY[i1], dstY[i2]));
            double maxY = Math.Max(y0, Math.Max(dstY[i1], dstY[i2]));
            int startX = (int)Math.Max(0, Math.Min(width, Math.Ceiling(minX - 0.5)));
            int endX = (int)Math.Min(width - 1, Math.Max(-1, Math.Floor(maxX - 0.5)));
            int startY = (int)Math.Max(0, Math.Min(height, Math.Ceiling(minY - 0.5)));
            int endY = (int)Math.Min(height - 1, Math.Max(-1, Math.Floor(maxY - 0.5)));
            const double eps = -1e-9;

            for (int y = startY; y <= endY; y++)
            {
                double py = y + 0.5 - y0;
                for (int x = startX; x <= endX; x++)
                {
                    double px = x + 0.5 - x0;
                    // Barycentric weights of the pixel centre.
                    double w1 = (px * by - bx * py) / det;
                    double w2 = (ax * py - px * ay) / det;
                    double w0 = 1 - w1 - w2;
                    if (w0 < eps || w1 < eps || w2 < eps)
                    {
                        continue;
                    }
                    double u = w0 * srcX[i0] + w1 * srcX[i1] + w2 * srcX[i2];
                    double v = w0 * srcY[i0] + w1 * srcY[i1] + w2 * srcY[i2];
                    dst[y * width + x] = Sample(src, srcWidth, srcHeight, u - 0.5, v - 0.5);
                }
            }
        }

        // Bilinear sample at a point in pixel-centre coordinates, clamped at the edges.
        private static int Sample(int[] src, int srcWidth, int srcHeight, double u, double v)
        {
            if (!(u >= 0)) u = 0;
            if (u > srcWidth - 1) u = srcWidth - 1;
            if (!(v >= 0)) v = 0;
            if (v > srcHeight - 1) v = srcHeight - 1;
            int x = (int)u;
            int y = (int)v;
            int x1 = Math.Min(x + 1, srcWidth - 1);
            int y1 = Math.Min(y + 1, srcHeight - 1);
            double fx = u - x;
            double fy = v - y;
            int p00 = src[y * srcWidth + x], p10 = src[y * srcWidth + x1];
            int p01 = src[y1 * srcWidth + x], p11 = src[y1 * srcWidth + x1];

            int pixel = 0;
            for (int shift = 0; shift < 32; shift += 8)
            {
                double top = ((p00 >> shift) & 0xFF) * (1 - fx) + ((p10 >> shift) & 0xFF) * fx;
                double bottom = ((p01 >> shift) & 0xFF) * (1 - fx) + ((p11 >> shift) & 0xFF) * fx;
                pixel |= Clamp(top * (1 - fy) + bottom * fy) << shift;
            }
            return pixel;
        }

        // Rounds a channel value to the range 0..255.
        private static int Clamp(double v)
        {
            return v <= 0 ? 0 : v >= 255 ? 255 : (int)(v + 0.5);
        }
    }
}
