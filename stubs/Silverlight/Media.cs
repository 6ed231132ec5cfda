// Stand-in for the Silverlight 5 runtime: System.Windows.Media (brushes, transforms,
// CompositionTarget), .Imaging (PNG and JPEG decoding with StbImageSharp, WriteableBitmap pixels
// and the rendering of Image elements) and .Animation (storyboards keep their state only).
using System.Collections.Generic;
using System.IO;
using System.Windows.Controls;
using StbImageSharp;

namespace System.Windows.Media
{
    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            return new Color { A = a, R = r, G = g, B = b };
        }
    }

    public class Brush : DependencyObject
    {
    }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush(Color color)
        {
            Color = color;
        }

        public Color Color { get; set; }
    }

    public class GradientStop : DependencyObject
    {
        public Color Color { get; set; }
        public double Offset { get; set; }
    }

    public class GradientBrush : Brush
    {
        public List<GradientStop> GradientStops { get; } = new List<GradientStop>();
    }

    public class LinearGradientBrush : GradientBrush
    {
        public Point StartPoint { get; set; }
        public Point EndPoint { get; set; }
    }

    public class RadialGradientBrush : GradientBrush
    {
    }

    public class Transform : DependencyObject
    {
    }

    public class TranslateTransform : Transform
    {
        public double X { get; set; }
        public double Y { get; set; }
    }

    public class ScaleTransform : Transform
    {
        public double ScaleX { get; set; } = 1;
        public double ScaleY { get; set; } = 1;
    }

    public enum Stretch
    {
        None,
        Fill,
        Uniform,
        UniformToFill
    }

    public class ImageSource : DependencyObject
    {
    }

    public static class CompositionTarget
    {
        public static event EventHandler Rendering;

        internal static void RaiseRendering()
        {
            // Handlers get EventArgs.Empty, where Silverlight passes RenderingEventArgs.
            Rendering?.Invoke(null, EventArgs.Empty);
        }

        internal static void Reset()
        {
            Rendering = null;
        }
    }
}

namespace System.Windows.Media.Imaging
{
    public class BitmapSource : ImageSource
    {
        // Premultiplied ARGB, row by row.
        internal int[] Buffer = new int[0];

        public int PixelWidth { get; internal set; }
        public int PixelHeight { get; internal set; }

        public void SetSource(Stream streamSource)
        {
            MemoryStream buffer = new MemoryStream();
            streamSource.CopyTo(buffer);
            ImageResult image = ImageResult.FromMemory(buffer.ToArray(), ColorComponents.RedGreenBlueAlpha);
            int[] pixels = new int[image.Width * image.Height];
            for (int i = 0; i < pixels.Length; i++)
            {
                int a = image.Data[i * 4 + 3];
                int r = image.Data[i * 4] * a / 255;
                int g = image.Data[i * 4 + 1] * a / 255;
                int b = image.Data[i * 4 + 2] * a / 255;
                pixels[i] = (a << 24) | (r << 16) | (g << 8) | b;
            }
            PixelWidth = image.Width;
            PixelHeight = image.Height;
            Buffer = pixels;
        }
    }

    public class BitmapImage : BitmapSource
    {
        private Uri _uriSource;

        public BitmapImage()
        {
        }

        public BitmapImage(Uri uriSource)
        {
            UriSource = uriSource;
        }

        // A relative address is read from the application's content.
        public Uri UriSource
        {
            get { return _uriSource; }
            set
            {
                _uriSource = value;
                // The file is read and decoded at once inside the setter, so a missing file throws
                // here, unlike Silverlight, which loads the image in the background and reports a
                // failure through the ImageFailed event.
                using (Stream stream = File.OpenRead(Application.ContentPath(value)))
                {
                    SetSource(stream);
                }
            }
        }
    }

    public class WriteableBitmap : BitmapSource
    {
        public WriteableBitmap(int pixelWidth, int pixelHeight)
        {
            PixelWidth = pixelWidth;
            PixelHeight = pixelHeight;
            Buffer = new int[pixelWidth * pixelHeight];
        }

        public WriteableBitmap(BitmapSource source)
        {
            PixelWidth = source.PixelWidth;
            PixelHeight = source.PixelHeight;
            Buffer = (int[])source.Buffer.Clone();
        }

        public WriteableBitmap(UIElement element, Transform transform) : this((int)((FrameworkElement)element).ActualWidth, (int)((FrameworkElement)element).ActualHeight)
        {
            Render(element, transform);
        }

        public int[] Pixels
        {
            get { return Buffer; }
        }

        /// <summary>
        /// Does nothing in this stub, unlike Silverlight, where Invalidate asks for the bitmap to
        /// be redrawn; here Render and writes to Pixels change Buffer directly.
        /// </summary>
        public void Invalidate()
        {
        }

        // Draws an Image element: its source scaled by Stretch to the element's size, at the
        // offset of a TranslateTransform, laid over the pixels with its alpha.
        public void Render(UIElement element, Transform transform)
        {
            // Only an Image whose Source is a BitmapSource gets drawn, and only a
            // TranslateTransform is applied, unlike Silverlight, which renders any element and
            // applies any transform.
            Image image = element as Image;
            BitmapSource source = image == null ? null : image.Source as BitmapSource;
            if (source == null || source.PixelWidth == 0)
            {
                return;
            }
            Size size = image.Fit(double.IsNaN(image.Width) ? image.ActualWidth : image.Width, double.IsNaN(image.Height) ? image.ActualHeight : image.Height);
            TranslateTransform offset = transform as TranslateTransform ?? new TranslateTransform();
            for (int y = Math.Max(0, (int)offset.Y); y < Math.Min(PixelHeight, offset.Y + size.Height); y++)
            {
                int sy = (int)((y - offset.Y + 0.5) * source.PixelHeight / size.Height);
                if (sy < 0 || sy >= source.PixelHeight)
                {
                    continue;
                }
                for (int x = Math.Max(0, (int)offset.X); x < Math.Min(PixelWidth, offset.X + size.Width); x++)
                {
                    int sx = (int)((x - offset.X + 0.5) * source.PixelWidth / size.Width);
                    if (sx >= 0 && sx < source.PixelWidth)
                    {
                        Buffer[y * PixelWidth + x] = Over(source.Buffer[sy * source.PixelWidth + sx], Buffer[y * PixelWidth + x]);
                    }
                }
            }
        }

        private static int Over(int top, int bottom)
        {
            int keep = 255 - ((top >> 24) & 0xFF);
            int result = 0;
            for (int shift = 0; shift < 32; shift += 8)
            {
                int channel = ((top >> shift) & 0xFF) + ((bottom >> shift) & 0xFF) * keep / 255;
                result |= Math.Min(255, channel) << shift;
            }
            return result;
        }
    }
}

namespace System.Windows.Media.Animation
{
    public struct RepeatBehavior
    {
        public static RepeatBehavior Forever
        {
            get { return new RepeatBehavior(); }
        }
    }

    public class Timeline : DependencyObject
    {
        public bool AutoReverse { get; set; }
        public TimeSpan? BeginTime { get; set; }
        public Duration Duration { get; set; }
        public RepeatBehavior RepeatBehavior { get; set; }
    }

    public class DoubleAnimation : Timeline
    {
        public double? From { get; set; }
        public double? To { get; set; }
    }

    public class Storyboard : Timeline
    {
        internal bool IsRunning;

        public List<Timeline> Children { get; } = new List<Timeline>();

        public void Begin()
        {
            // Begin only marks the storyboard as running; unlike Silverlight, no child animation
            // ever changes a property.
            IsRunning = true;
        }

        public void Stop()
        {
            IsRunning = false;
        }
    }
}
