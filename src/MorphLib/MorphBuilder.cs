// MorphBuilder: writes the animated GIF that morphs Source into Target. Each frame warps both
// pictures onto the mesh between SourceGrid and TargetGrid at its time and blends them; the
// watermark, where logo_bitmap is set, lies over the bottom-right corner.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using MorphLib.Graphics;

namespace MorphLib
{
    public class MorphBuilder
    {
        public WriteableBitmap logo_bitmap;

        public Stream Outstream { get; set; }
        public int FrameRate { get; set; }
        public int FramesBetween { get; set; }
        public int OutputWidth { get; set; }
        public int OutputHeight { get; set; }
        public bool BackToOriginal { get; set; }
        public WriteableBitmap Source { get; set; }
        public WriteableBitmap Target { get; set; }
        public MorphGrid SourceGrid { get; set; }
        public MorphGrid TargetGrid { get; set; }

        // Runs on the worker's thread. The pixels and the grid points are read on the UI thread,
        // the only one that Silverlight lets touch them. Stops early once cancellation is pending;
        // Outstream is flushed and left open.
        public void Process(Dispatcher dispatcher, BackgroundWorker worker)
        {
            Picture source = null;
            Picture target = null;
            int[] logo = null;
            int logoWidth = 0;
            int logoHeight = 0;
            Exception error = null;
            using (ManualResetEvent done = new ManualResetEvent(false))
            {
                dispatcher.BeginInvoke(() =>
                {
                    try
                    {
                        source = new Picture(Source, SourceGrid);
                        target = new Picture(Target, TargetGrid);
                        if (logo_bitmap != null)
                        {
                            logo = (int[])logo_bitmap.Pixels.Clone();
                            logoWidth = logo_bitmap.PixelWidth;
                            logoHeight = logo_bitmap.PixelHeight;
                        }
                    }
                    catch (Exception ex)
                    {
                        error = ex;
                    }
                    done.Set();
                });
                done.WaitOne();
            }
            if (error != null)
            {
                throw error;
            }

            // The forward frames at t = i / (FramesBetween + 1), then with BackToOriginal the frames
            // between again in reverse order.
            List<int> order = new List<int>();
            for (int i = 0; i <= FramesBetween + 1; i++)
            {
                order.Add(i);
            }
            for (int i = FramesBetween; BackToOriginal && i >= 1; i--)
            {
                order.Add(i);
            }
            int[][] frames = new int[FramesBetween + 2][];
            GifWriter gif = new GifWriter(Outstream, OutputWidth, OutputHeight, 100 / FrameRate);
            for (int k = 0; k < order.Count; k++)
            {
                if (worker.CancellationPending)
                {
                    return;
                }
                int i = order[k];
                if (frames[i] == null)
                {
                    double t = (double)i / (FramesBetween + 1);
                    double[] meshX = new double[source.Mesh.Length];
                    double[] meshY = new double[source.Mesh.Length];
                    for (int p = 0; p < meshX.Length; p++)
                    {
                        meshX[p] = ((1 - t) * source.Mesh[p].X + t * target.Mesh[p].X) * OutputWidth;
                        meshY[p] = ((1 - t) * source.Mesh[p].Y + t * target.Mesh[p].Y) * OutputHeight;
                    }
                    int[] from = source.WarpOnto(meshX, meshY, OutputWidth, OutputHeight);
                    int[] to = target.WarpOnto(meshX, meshY, OutputWidth, OutputHeight);
                    frames[i] = Warp.Blend(from, to, t);
                    if (logo != null)
                    {
                        Warp.Overlay(frames[i], OutputWidth, OutputHeight, logo, logoWidth, logoHeight);
                    }
                }
                gif.AddFrame(frames[i]);
                worker.ReportProgress((k + 1) * 100 / order.Count);
            }
            gif.Finish();
        }

        // A picture's pixels and its grid, read once on the UI thread: the points as fractions of
        // the canvas, and in the picture's own pixels.
        private class Picture
        {
            public readonly Point[] Mesh;
            private readonly int[] _pixels;
            private readonly int _width;
            private readonly int _height;
            private readonly int _count;
            private readonly double[] _x;
            private readonly double[] _y;

            public Picture(WriteableBitmap bitmap, MorphGrid grid)
            {
                _pixels = (int[])bitmap.Pixels.Clone();
                _width = bitmap.PixelWidth;
                _height = bitmap.PixelHeight;
                _count = grid.Count;
                Mesh = grid.GetFractions();
                _x = new double[Mesh.Length];
                _y = new double[Mesh.Length];
                for (int p = 0; p < Mesh.Length; p++)
                {
                    _x[p] = Mesh[p].X * _width;
                    _y[p] = Mesh[p].Y * _height;
                }
            }

            public int[] WarpOnto(double[] meshX, double[] meshY, int width, int height)
            {
                return Warp.WarpMesh(_pixels, _width, _height, _x, _y, meshX, meshY, _count, width, height);
            }
        }
    }
}
