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
            int[] source = null;
            int[] target = null;
            int[] logo = null;
            Point[] sourceMesh = null;
            Point[] targetMesh = null;
            Exception error = null;
            using (ManualResetEvent done = new ManualResetEvent(false))
            {
                dispatcher.BeginInvoke(() =>
                {
                    try
                    {
                        source = (int[])Source.Pixels.Clone();
                        target = (int[])Target.Pixels.Clone();
                        logo = logo_bitmap == null ? null : (int[])logo_bitmap.Pixels.Clone();
                        sourceMesh = SourceGrid.GetFractions();
                        targetMesh = TargetGrid.GetFractions();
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
                    double[] meshX = new double[sourceMesh.Length];
                    double[] meshY = new double[sourceMesh.Length];
                    for (int p = 0; p < meshX.Length; p++)
                    {
                        meshX[p] = ((1 - t) * sourceMesh[p].X + t * targetMesh[p].X) * OutputWidth;
                        meshY[p] = ((1 - t) * sourceMesh[p].Y + t * targetMesh[p].Y) * OutputHeight;
                    }
                    int[] from = WarpOnto(source, Source, sourceMesh, SourceGrid.Count, meshX, meshY);
                    int[] to = WarpOnto(target, Target, targetMesh, TargetGrid.Count, meshX, meshY);
                    frames[i] = Warp.Blend(from, to, t);
                    if (logo != null)
                    {
                        Warp.Overlay(frames[i], OutputWidth, OutputHeight, logo, logo_bitmap.PixelWidth, logo_bitmap.PixelHeight);
                    }
                }
                gif.AddFrame(frames[i]);
                worker.ReportProgress((k + 1) * 100 / order.Count);
            }
            gif.Finish();
        }

        private int[] WarpOnto(int[] pixels, WriteableBitmap bitmap, Point[] mesh, int count, double[] meshX, double[] meshY)
        {
            double[] x = new double[mesh.Length];
            double[] y = new double[mesh.Length];
            for (int p = 0; p < mesh.Length; p++)
            {
                x[p] = mesh[p].X * bitmap.PixelWidth;
                y[p] = mesh[p].Y * bitmap.PixelHeight;
            }
            return Warp.WarpMesh(pixels, bitmap.PixelWidth, bitmap.PixelHeight, x, y, meshX, meshY, count, OutputWidth, OutputHeight);
        }
    }
}
