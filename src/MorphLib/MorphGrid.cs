// MorphGrid: a mesh of (count+1)x(count+1) points over a canvas, count being the cells a side. It is
// drawn as lines between neighbouring points and a small ellipse on each point; an inner point
// follows the mouse while its ellipse is dragged.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace MorphLib
{
    /// <summary>
    /// Points are kept in canvas pixels and exchanged as fractions through SetPoints and
    /// GetFractions. Each conversion reads the canvas size at that moment, so fractions survive a
    /// round trip only when the canvas has a nonzero size at both calls.
    /// </summary>
    public class MorphGrid
    {
        private const double PointSize = 8;
        private readonly Canvas _canvas;
        private readonly List<Line> _lines = new List<Line>();
        /// <summary>
        /// Two point indexes per line, in the order of _lines: entries 2k and 2k+1 are the ends of
        /// line k.
        /// </summary>
        private readonly List<int> _lineEnds = new List<int>();
        private readonly List<Ellipse> _ellipses = new List<Ellipse>();
        private int _count;
        private Point[] _points;
        /// <summary>
        /// Holds -1 while no ellipse is held; otherwise it is an index into both _points and
        /// _ellipses, which share one order.
        /// </summary>
        private int _iDragIndex = -1;

        // A regular mesh whose edge points lie on the canvas's edges.
        public MorphGrid(Canvas canvas, int count)
        {
            _canvas = canvas;
            Point[] fractions = new Point[(count + 1) * (count + 1)];
            for (int i = 0; i < fractions.Length; i++)
            {
                // Index i is column i % (count+1) and row i / (count+1): with count 2 there are 9
                // points, and i = 5 is column 2, row 1, so its fraction is (1, 0.5).
                fractions[i] = new Point((double)(i % (count + 1)) / count, (double)(i / (count + 1)) / count);
            }
            SetPoints(count, fractions);
        }

        // Set on the grids that hold the built-in points.
        public bool IsAutoDraw { get; set; }

        internal int Count
        {
            get { return _count; }
        }

        private double CanvasWidth
        {
            get { return double.IsNaN(_canvas.Width) ? _canvas.ActualWidth : _canvas.Width; }
        }

        private double CanvasHeight
        {
            get { return double.IsNaN(_canvas.Height) ? _canvas.ActualHeight : _canvas.Height; }
        }

        // Puts points given as fractions of the canvas size, row by row from the top left.
        public void SetPoints(int count, IList<Point> fractions)
        {
            _count = count;
            // Draw and UpdatePositions index by count, so fractions must hold (count+1)*(count+1)
            // points.
            _points = new Point[fractions.Count];
            for (int i = 0; i < _points.Length; i++)
            {
                _points[i] = new Point(fractions[i].X * CanvasWidth, fractions[i].Y * CanvasHeight);
            }
        }

        // The points as fractions of the canvas size.
        internal Point[] GetFractions()
        {
            Point[] fractions = new Point[_points.Length];
            for (int i = 0; i < _points.Length; i++)
            {
                // A canvas with no size yields 0 here instead of dividing by zero.
                fractions[i] = new Point(CanvasWidth > 0 ? _points[i].X / CanvasWidth : 0, CanvasHeight > 0 ? _points[i].Y / CanvasHeight : 0);
            }
            return fractions;
        }

        // Replaces what the grid drew on its canvas before: the lines first, then the ellipses.
        public void Draw()
        {
            // Only the elements this grid added are removed, so other children of the canvas stay.
            foreach (UIElement element in _lines)
            {
                _canvas.Children.Remove(element);
            }
            foreach (UIElement element in _ellipses)
            {
                _canvas.Children.Remove(element);
            }
            _lines.Clear();
            _lineEnds.Clear();
            _ellipses.Clear();
            int side = _count + 1;
            for (int i = 0; i < _points.Length; i++)
            {
                // Each point links to its right neighbour unless it ends a row, and to the point
                // below unless it is in the last row; count 2 gives 6 + 6 = 12 lines.
                if (i % side < _count)
                {
                    AddLine(i, i + 1);
                }
                if (i / side < _count)
                {
                    AddLine(i, i + side);
                }
            }
            // Ellipses are added after all lines, so they lie above them and take the mouse where
            // the two overlap.
            for (int i = 0; i < _points.Length; i++)
            {
                Ellipse ellipse = new Ellipse();
                ellipse.Width = PointSize;
                ellipse.Height = PointSize;
                ellipse.Fill = new SolidColorBrush(Color.FromArgb(255, 255, 0, 0));
                // Only inner points get drag handlers, so edge points stay on the canvas edges;
                // with count 2 that is point 4 alone.
                if (i % side != 0 && i % side != _count && i / side != 0 && i / side != _count)
                {
                    ellipse.Cursor = Cursors.Hand;
                    ellipse.MouseLeftButtonDown += Ellipse_MouseLeftButtonDown;
                    ellipse.MouseMove += Ellipse_MouseMove;
                    ellipse.MouseLeftButtonUp += Ellipse_MouseLeftButtonUp;
                }
                _ellipses.Add(ellipse);
                _canvas.Children.Add(ellipse);
            }
            UpdatePositions();
        }

        private void AddLine(int from, int to)
        {
            Line line = new Line();
            line.Stroke = new SolidColorBrush(Color.FromArgb(255, 0, 255, 0));
            _lines.Add(line);
            _lineEnds.Add(from);
            _lineEnds.Add(to);
            _canvas.Children.Add(line);
        }

        private void UpdatePositions()
        {
            for (int i = 0; i < _lines.Count; i++)
            {
                Point from = _points[_lineEnds[i * 2]];
                Point to = _points[_lineEnds[i * 2 + 1]];
                _lines[i].X1 = from.X;
                _lines[i].Y1 = from.Y;
                _lines[i].X2 = to.X;
                _lines[i].Y2 = to.Y;
            }
            for (int i = 0; i < _ellipses.Count; i++)
            {
                // Offsetting by half of PointSize centres the ellipse on its point.
                Canvas.SetLeft(_ellipses[i], _points[i].X - PointSize / 2);
                Canvas.SetTop(_ellipses[i], _points[i].Y - PointSize / 2);
            }
        }

        private void Ellipse_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // IndexOf finds the matching point because ellipses were added in point order.
            // Capturing the mouse keeps moves coming when the pointer runs ahead of the ellipse,
            // and Handled keeps the press from bubbling to the canvas.
            _iDragIndex = _ellipses.IndexOf((Ellipse)sender);
            ((Ellipse)sender).CaptureMouse();
            e.Handled = true;
        }

        private void Ellipse_MouseMove(object sender, MouseEventArgs e)
        {
            if (_iDragIndex == -1)
            {
                return;
            }
            Point position = e.GetPosition(_canvas);
            // The point is clamped to the canvas: a mouse at x = -5 puts it at 0.
            _points[_iDragIndex] = new Point(Math.Max(0, Math.Min(CanvasWidth, position.X)), Math.Max(0, Math.Min(CanvasHeight, position.Y)));
            UpdatePositions();
        }

        private void Ellipse_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _iDragIndex = -1;
            ((Ellipse)sender).ReleaseMouseCapture();
        }
    }
}
