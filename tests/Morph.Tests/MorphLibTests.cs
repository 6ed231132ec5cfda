/*
 * Runs MorphLib end to end. Host puts two canvases into a running HostEngine and draws a MorphGrid
 * on each. Builder sets up a MorphBuilder with 80 by 60 output, Build runs its Process on a
 * BackgroundWorker into a memory stream while the host loop waits, and Decode turns the GIF bytes
 * back into RGBA frames. Picture and Red are the pixel helpers on either side: one fills ARGB
 * bitmaps from a function, the other reads the red byte of a decoded frame. The tests check frame
 * count and timing, blending, grid warping, the watermark, cancellation and exact decoding of a
 * noisy frame.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Face_Photo;
using MorphLib;
using Silverlight.Hosting;
using StbImageSharp;
using Xunit;

namespace Morph.Tests
{
    // MorphLib as MainPage drives it: two grids on canvases in the host, and MorphBuilder run by a
    // BackgroundWorker; the GIFs are read back with StbImageSharp.
    public class MorphLibTests
    {
        /// <summary>
        /// Default output size for every MorphBuilder made by Builder and default canvas size in
        /// Host; the pixel positions asserted below are chosen against 80 by 60.
        /// </summary>
        private const int Width = 80;
        private const int Height = 60;

        /// <summary>
        /// Fills pixels row by row: index i maps to x = i % width and y = i / width, so with width
        /// 40, i = 85 is (5, 2). Values are packed ARGB ints.
        /// </summary>
        private static WriteableBitmap Picture(int width, int height, Func<int, int, int> pixel)
        {
            WriteableBitmap bitmap = new WriteableBitmap(width, height);
            for (int i = 0; i < bitmap.Pixels.Length; i++)
            {
                bitmap.Pixels[i] = pixel(i % width, i / width);
            }
            return bitmap;
        }

        /// <summary>
        /// The canvases are named canvas1 and canvas2 so tests can address them through the host,
        /// and each MorphGrid is built only after host.Start has taken the tree that holds its
        /// canvas.
        /// </summary>
        private static HostEngine Host(out MorphGrid sourceGrid, out MorphGrid targetGrid, int count = 4, int width = Width, int height = Height)
        {
            HostEngine host = new HostEngine();
            Canvas canvas1 = new Canvas { Name = "canvas1", Width = width, Height = height };
            Canvas canvas2 = new Canvas { Name = "canvas2", Width = width, Height = height };
            StackPanel root = new StackPanel();
            root.Children.Add(canvas1);
            root.Children.Add(canvas2);
            host.Start(root);
            sourceGrid = new MorphGrid(canvas1, count);
            sourceGrid.Draw();
            targetGrid = new MorphGrid(canvas2, count);
            targetGrid.Draw();
            return host;
        }

        /// <summary>
        /// Returns whatever Process wrote to the stream, whether the run finished or was cut short.
        /// </summary>
        private static byte[] Build(HostEngine host, MorphBuilder mb, bool cancel, List<int> progress)
        {
            MemoryStream stream = new MemoryStream();
            mb.Outstream = stream;
            // At 5 frames per second each decoded frame carries a 200 ms delay, which
            // GifRunsFromSourceToTarget checks.
            mb.FrameRate = 5;
            BackgroundWorker bw = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
            bool done = false;
            bw.DoWork += (s, e) => mb.Process(mb.Source.Dispatcher, bw);
            bw.ProgressChanged += (s, e) => progress.Add(e.ProgressPercentage);
            // done turns true only on an error-free finish; if Process throws, RunUntil runs out
            // its 60 s and the assert fails.
            bw.RunWorkerCompleted += (s, e) => done = e.Error == null;
            bw.RunWorkerAsync();
            // Cancellation is requested straight after the start, so the request is pending almost
            // from the first frame.
            if (cancel)
            {
                bw.CancelAsync();
            }
            Assert.True(host.RunUntil(() => done, 60000));
            return stream.ToArray();
        }

        private static List<AnimatedFrameResult> Decode(byte[] gif)
        {
            List<AnimatedFrameResult> frames = new List<AnimatedFrameResult>();
            foreach (AnimatedFrameResult frame in ImageResult.AnimatedGifFramesFromStream(new MemoryStream(gif), ColorComponents.RedGreenBlueAlpha))
            {
                // Each frame's pixels are copied into a new result, so every stored frame keeps
                // its own bytes while the decoder moves on.
                frames.Add(new AnimatedFrameResult { Width = frame.Width, Height = frame.Height, DelayInMs = frame.DelayInMs, Data = (byte[])frame.Data.Clone() });
            }
            return frames;
        }

        private static int Red(AnimatedFrameResult frame, int x, int y)
        {
            // Decoded data is RGBA, four bytes per pixel in rows of frame.Width; for (40, 30) in
            // an 80-wide frame the red byte sits at (30 * 80 + 40) * 4 = 9760, and +2 from there
            // is blue.
            return frame.Data[(y * frame.Width + x) * 4];
        }

        private static MorphBuilder Builder(WriteableBitmap source, WriteableBitmap target, MorphGrid sourceGrid, MorphGrid targetGrid, int between, bool back)
        {
            // Output is always 80 by 60, whatever size the pictures have; FramesBetween and
            // BackToOriginal decide how many frames the GIF holds.
            return new MorphBuilder { Source = source, Target = target, SourceGrid = sourceGrid, TargetGrid = targetGrid, FramesBetween = between, BackToOriginal = back, OutputWidth = Width, OutputHeight = Height };
        }

        /// <summary>
        /// With 3 frames between, a forward run has source, 3 blends and target, 5 frames; going
        /// back adds 3 more, 8 in all. Frame 4 is the target either way.
        /// </summary>
        [Theory]
        [InlineData(true, 8)]
        [InlineData(false, 5)]
        public void GifRunsFromSourceToTarget(bool back, int frameCount)
        {
            MorphGrid sourceGrid;
            MorphGrid targetGrid;
            using (HostEngine host = Host(out sourceGrid, out targetGrid))
            {
                WriteableBitmap red = Picture(40, 30, (x, y) => unchecked((int)0xFFFF0000));
                WriteableBitmap blue = Picture(40, 30, (x, y) => unchecked((int)0xFF0000FF));
                List<AnimatedFrameResult> frames = Decode(Build(host, Builder(red, blue, sourceGrid, targetGrid, 3, back), false, new List<int>()));
                Assert.Equal(frameCount, frames.Count);
                Assert.All(frames, f => Assert.Equal((Width, Height, 200), (f.Width, f.Height, f.DelayInMs)));
                Assert.Equal(new byte[] { 255, 0, 0, 255 }, frames[0].Data.Take(4));
                Assert.Equal(new byte[] { 0, 0, 255, 255 }, frames[4].Data.Take(4));
                // Frame 2 is halfway through the blend, so red and blue at the centre should both
                // sit near 128.
                Assert.InRange(Red(frames[2], 40, 30), 100, 160);
                Assert.InRange(frames[2].Data[(30 * Width + 40) * 4 + 2], 100, 160);
            }
        }

        [Fact]
        public void DraggedGridPointCarriesTheFeature()
        {
            MorphGrid sourceGrid;
            MorphGrid targetGrid;
            using (HostEngine host = Host(out sourceGrid, out targetGrid, 2))
            {
                // The source's white dot sits at (52,39); the user drags the grid's middle point
                // from (40,30) onto it, so halfway the dot lies halfway to the target's middle.
                WriteableBitmap dot = Picture(Width, Height, (x, y) => Math.Abs(x - 52) < 2 && Math.Abs(y - 39) < 2 ? -1 : unchecked((int)0xFF000000));
                WriteableBitmap black = Picture(Width, Height, (x, y) => unchecked((int)0xFF000000));
                // Moves the source grid's middle point onto the dot before the build reads the
                // grids.
                host.Drag("canvas1[16]", 40, 30, 52, 39);
                List<AnimatedFrameResult> frames = Decode(Build(host, Builder(dot, black, sourceGrid, targetGrid, 1, false), false, new List<int>()));
                // With one frame between there are 3 frames; in frame 1 the dot has gone half of
                // the way from (52, 39) to the undragged target middle (40, 30), near (46, 34.5),
                // and its old place is dark.
                Assert.InRange(Red(frames[1], 46, 34), 100, 255);
                Assert.InRange(Red(frames[1], 52, 39), 0, 40);
                Assert.InRange(Red(frames[0], 52, 39), 200, 255);
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void WatermarkLiesInTheCornerOnlyWhenSet(bool withLogo)
        {
            MorphGrid sourceGrid;
            MorphGrid targetGrid;
            using (HostEngine host = Host(out sourceGrid, out targetGrid))
            {
                WriteableBitmap black = Picture(Width, Height, (x, y) => unchecked((int)0xFF000000));
                MorphBuilder mb = Builder(black, black, sourceGrid, targetGrid, 1, false);
                // A white 20 by 10 logo, or none; -1 has every bit set, which is opaque white.
                mb.logo_bitmap = withLogo ? Picture(20, 10, (x, y) => -1) : null;
                AnimatedFrameResult frame = Decode(Build(host, mb, false, new List<int>()))[1];
                // In frame 1, (75, 55) lies in the bottom-right 20 by 10 corner, while (55, 55) is
                // just left of it and (75, 45) just above, so the logo must stay inside that
                // corner.
                Assert.Equal(withLogo ? 255 : 0, Red(frame, Width - 5, Height - 5));
                Assert.Equal(0, Red(frame, Width - 25, Height - 5));
                Assert.Equal(0, Red(frame, Width - 5, Height - 15));
            }
        }

        [Fact]
        public void CancellingEndsTheRunEarly()
        {
            MorphGrid sourceGrid;
            MorphGrid targetGrid;
            using (HostEngine host = Host(out sourceGrid, out targetGrid))
            {
                WriteableBitmap black = Picture(Width, Height, (x, y) => unchecked((int)0xFF000000));
                List<int> progress = new List<int>();
                // 50 frames between plus the way back make a long run, so the cancel sent at once
                // lands well before the end.
                byte[] gif = Build(host, Builder(black, black, sourceGrid, targetGrid, 50, true), true, progress);
                // No progress report at all, or a last one below 100, shows the work stopped
                // early.
                Assert.True(progress.Count == 0 || progress.Last() < 100);
                // 0x3B is the GIF trailer byte; a cancelled run must not end the stream with it.
                Assert.NotEqual(0x3B, gif.Last());
            }
        }

        [Fact]
        public void NoisyFrameSurvivesTheCodeTableReset()
        {
            MorphGrid sourceGrid;
            MorphGrid targetGrid;
            using (HostEngine host = Host(out sourceGrid, out targetGrid, 4, 200, 200))
            {
                // Palette colours only (6 levels of red and blue, 7 of green), so the picture comes
                // back exactly when every code is read right.
                Random random = new Random(7);
                // Seed 7 makes the noise repeatable. Red and blue take k * 51 for k in 0..5, green
                // (k * 255 + 3) / 6 for k in 0..6, that is 0, 43, 85, 128, 170, 213, 255; 6 * 7 *
                // 6 = 252 colours. * binds tighter than <<, so each level is scaled before it is
                // shifted.
                WriteableBitmap noise = Picture(200, 200, (x, y) => unchecked((int)0xFF000000) | random.Next(6) * 51 << 16 | (random.Next(7) * 255 + 3) / 6 << 8 | random.Next(6) * 51);
                MorphBuilder mb = Builder(noise, noise, sourceGrid, targetGrid, 1, false);
                mb.OutputWidth = 200;
                mb.OutputHeight = 200;
                // 200 by 200 gives 40000 noisy pixels, enough for the LZW code table to fill and
                // start over within frame 0.
                AnimatedFrameResult frame = Decode(Build(host, mb, false, new List<int>()))[0];
                for (int i = 0; i < noise.Pixels.Length; i++)
                {
                    // Alpha is masked off and the decoded bytes are packed back as 0xRRGGBB, so
                    // every pixel must match exactly.
                    Assert.Equal(noise.Pixels[i] & 0xFFFFFF, frame.Data[i * 4] << 16 | frame.Data[i * 4 + 1] << 8 | frame.Data[i * 4 + 2]);
                }
            }
        }

        [Fact]
        public void CircleUpdateDataPlacesTheFrameLines()
        {
            using (HostEngine host = new HostEngine())
            {
                Canvas canvas = new Canvas();
                Circle circle = new Circle();
                canvas.Children.Add(circle);
                host.Start(canvas);
                Grid layoutRoot = (Grid)host.Find("LayoutRoot");
                // LayoutRoot gets its 400 by 300 size before UpdateData runs; the expected line
                // position and image size are worked from it.
                layoutRoot.Width = 400;
                layoutRoot.Height = 300;
                circle.UpdateData();
                Assert.Equal(240, ((System.Windows.Shapes.Line)host.Find("LineBottom")).Y1);
                Image clipImage = (Image)host.Find("ClipImage");
                Assert.Equal((380.0, 230.0), (clipImage.Width, clipImage.Height));
            }
        }
    }
}
