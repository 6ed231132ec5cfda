// Stand-in for the Silverlight browser plug-in's host (not a Silverlight type): starts an
// application, runs its UI thread (the BeginInvoke queue, timers, CompositionTarget.Rendering and a
// plain layout pass) and plays the user's input on elements found by x:Name. The tests use it in
// process; stubs/SilverlightHost is its console.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace Silverlight.Hosting
{
    public sealed class HostEngine : IDisposable
    {
        internal static HostEngine Current;
        internal readonly List<ChildWindow> Windows = new List<ChildWindow>();
        private readonly Queue<string> _fileAnswers = new Queue<string>();
        private readonly SynchronizationContext _previousContext = SynchronizationContext.Current;
        private readonly Dispatcher _dispatcher = new Dispatcher();
        private UIElement _root;
        private Point _mouse;
        private DateTime _nextFrame;

        // The UI thread is the thread that creates the host.
        public HostEngine()
        {
            Current = this;
            Dispatcher.Main = _dispatcher;
            Application.Current = null;
            UIElement.Captured = null;
            CompositionTarget.Reset();
            SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext());
        }

        // MessageBox texts and Eval scripts, in order.
        public List<string> Log { get; } = new List<string>();

        public Action<string> Echo { get; set; }

        public UIElement Root
        {
            get { return Application.Current != null ? Application.Current.RootVisual : _root; }
        }

        public void Start(Type applicationType)
        {
            Invoke(() => ((Application)Activator.CreateInstance(applicationType)).RaiseStartup());
            Run(0);
        }

        public void Start(UIElement root)
        {
            _root = root;
            Run(0);
        }

        internal static void Report(string line)
        {
            Current.Log.Add(line);
            Current.Echo?.Invoke(line);
        }

        internal static string NextFileAnswer()
        {
            return Current._fileAnswers.Count > 0 ? Current._fileAnswers.Dequeue() : null;
        }

        // The next file dialog takes this path; null cancels it.
        public void AnswerFile(string path)
        {
            _fileAnswers.Enqueue(path);
        }

        public void Run(int milliseconds)
        {
            RunUntil(() => false, milliseconds);
        }

        public bool RunUntil(Func<bool> condition, int timeoutMilliseconds)
        {
            DateTime end = DateTime.UtcNow.AddMilliseconds(timeoutMilliseconds);
            while (true)
            {
                Round();
                if (condition())
                {
                    return true;
                }
                DateTime now = DateTime.UtcNow;
                if (now >= end)
                {
                    return false;
                }
                DateTime next = _dispatcher.Timers.Select(t => t.Due).Append(_nextFrame).Append(end).Min();
                _dispatcher.Signal.WaitOne(next > now ? next - now : TimeSpan.Zero);
            }
        }

        private void Round()
        {
            foreach (Action action in _dispatcher.TakeAll())
            {
                Invoke(action);
            }
            DateTime now = DateTime.UtcNow;
            foreach (DispatcherTimer timer in _dispatcher.Timers.ToArray())
            {
                if (timer.Due <= now && timer.IsEnabled)
                {
                    Invoke(timer.RaiseTick);
                }
            }
            if (now >= _nextFrame)
            {
                _nextFrame = now.AddMilliseconds(16);
                Invoke(CompositionTarget.RaiseRendering);
            }
            Invoke(Layout);
        }

        // An exception that escapes a handler goes to Application.UnhandledException; one that the
        // application leaves unhandled stops the host.
        private void Invoke(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                Exception inner = ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
                if (Application.Current == null || !Application.Current.RaiseUnhandledException(inner))
                {
                    throw;
                }
            }
        }

        private IEnumerable<UIElement> Tops()
        {
            return Enumerable.Reverse(Windows.Cast<UIElement>()).Append(Root).Where(e => e != null).ToArray();
        }

        private void Layout()
        {
            List<FrameworkElement> all = new List<FrameworkElement>();
            foreach (UIElement top in Tops())
            {
                Measure(top, null, true, all);
            }
            foreach (FrameworkElement element in all)
            {
                // LayoutUpdated is raised for every element on every round, even when nothing
                // changed, whereas Silverlight runs a layout pass only after layout has been
                // invalidated.
                element.RaiseLayoutUpdated();
            }
        }

        private static void Measure(UIElement element, FrameworkElement parent, bool visible, List<FrameworkElement> all)
        {
            visible = visible && element.Visibility == Visibility.Visible;
            FrameworkElement fe = element as FrameworkElement;
            if (fe != null)
            {
                all.Add(fe);
                if (!fe.IsLoaded)
                {
                    fe.IsLoaded = true;
                    fe.RaiseLoaded();
                }
                // A collapsed element measures 0, but collapsing is no resize: SizeChanged compares
                // the sizes that the element had while shown.
                Size size = visible ? SizeOf(fe, parent) : fe.ShownSize;
                fe.ActualWidth = visible ? size.Width : 0;
                fe.ActualHeight = visible ? size.Height : 0;
                if (size.Width != fe.ShownSize.Width || size.Height != fe.ShownSize.Height)
                {
                    Size previous = fe.ShownSize;
                    fe.ShownSize = size;
                    fe.RaiseSizeChanged(previous, size);
                }
                Image image = fe as Image;
                if (image != null && image.IsOpenPending)
                {
                    image.IsOpenPending = false;
                    image.RaiseImageOpened();
                }
            }
            foreach (UIElement child in element.VisualChildren.ToArray())
            {
                Measure(child, fe, visible, all);
            }
        }

        // An Image shows its source scaled into the box of its own size, else its maximum size,
        // else its parent's explicit size (less a Border's thickness); the others take their own.
        private static Size SizeOf(FrameworkElement element, FrameworkElement parent)
        {
            Image image = element as Image;
            if (image == null || !(image.Source is BitmapSource))
            {
                // Without an explicit Width or Height, an element here measures 0 whatever its
                // content or parent, unlike Silverlight's layout, which sizes it from its content
                // and the space its parent gives; so a Canvas with no Width has ActualWidth 0.
                return new Size(double.IsNaN(element.Width) ? 0 : element.Width, double.IsNaN(element.Height) ? 0 : element.Height);
            }
            Thickness border = parent is Border ? ((Border)parent).BorderThickness : new Thickness();
            double parentWidth = parent == null || double.IsNaN(parent.Width) ? double.PositiveInfinity : parent.Width - border.Left - border.Right;
            double parentHeight = parent == null || double.IsNaN(parent.Height) ? double.PositiveInfinity : parent.Height - border.Top - border.Bottom;
            double width = !double.IsNaN(element.Width) ? element.Width : !double.IsInfinity(element.MaxWidth) ? element.MaxWidth : parentWidth;
            double height = !double.IsNaN(element.Height) ? element.Height : !double.IsInfinity(element.MaxHeight) ? element.MaxHeight : parentHeight;
            return image.Fit(width, height);
        }

        // Finds an element by x:Name across the live tree, open windows first; NAME[i] is the
        // i-th child of a panel.
        public UIElement Find(string name)
        {
            int bracket = name.IndexOf('[');
            string plain = bracket < 0 ? name : name.Substring(0, bracket);
            UIElement found = Tops().Select(top => Search(top, plain)).FirstOrDefault(e => e != null);
            if (found == null)
            {
                throw new InvalidOperationException("no element named " + plain);
            }
            if (bracket >= 0)
            {
                int index = int.Parse(name.Substring(bracket + 1).TrimEnd(']'), CultureInfo.InvariantCulture);
                Panel panel = found as Panel;
                if (panel == null || index < 0 || index >= panel.Children.Count)
                {
                    throw new InvalidOperationException("no child " + name);
                }
                found = panel.Children[index];
            }
            return found;
        }

        private static UIElement Search(UIElement element, string name)
        {
            if (element is FrameworkElement && ((FrameworkElement)element).Name == name)
            {
                return element;
            }
            return element.VisualChildren.Select(child => Search(child, name)).FirstOrDefault(e => e != null);
        }

        // The plug-in gives no input to an element that is collapsed, not hit-test visible or
        // disabled, nor to anything behind an open ChildWindow.
        private UIElement Target(string name)
        {
            UIElement element = Find(name);
            UIElement top = element;
            for (UIElement e = element; e != null; e = e.VisualParent)
            {
                if (e.Visibility == Visibility.Collapsed || !e.IsHitTestVisible || (e is Control && !((Control)e).IsEnabled))
                {
                    throw new InvalidOperationException(name + " takes no input (" + (e.Visibility == Visibility.Collapsed ? "collapsed" : !e.IsHitTestVisible ? "not hit-test visible" : "disabled") + ")");
                }
                top = e;
            }
            if (Windows.Count > 0 && top != Windows[Windows.Count - 1])
            {
                throw new InvalidOperationException(name + " takes no input: a window is open");
            }
            return element;
        }

        public void Click(string name)
        {
            UIElement element = Target(name);
            Act(() =>
            {
                if (element is ButtonBase)
                {
                    ((ButtonBase)element).OnClick();
                }
                else
                {
                    Press(element, 1);
                }
            });
        }

        public void DoubleClick(string name)
        {
            UIElement element = Target(name);
            Act(() => Press(element, 1));
            Act(() => Press(element, 2));
        }

        // Button down at the first point, a move to the second, and the release there.
        public void Drag(string name, double x1, double y1, double x2, double y2)
        {
            UIElement element = Target(name);
            _mouse = new Point(x1, y1);
            Act(() => Bubble(element, MouseKind.Down, new MouseButtonEventArgs { ClickCount = 1 }));
            _mouse = new Point(x2, y2);
            // Only one MouseMove is raised, at the end point, where a real drag in the plug-in
            // gives a stream of moves along the path.
            Act(() => Bubble(UIElement.Captured ?? element, MouseKind.Move, new MouseEventArgs()));
            Act(() => Bubble(UIElement.Captured ?? element, MouseKind.Up, new MouseButtonEventArgs()));
        }

        public void Hover(string name, double x, double y)
        {
            UIElement element = Target(name);
            _mouse = new Point(x, y);
            // Only MouseEnter on the named element is raised, with no MouseMove and nothing on its
            // ancestors, while in the plug-in a pointer arriving there also moves and enters every
            // element that contains it.
            Act(() => element.RaiseMouse(MouseKind.Enter, new MouseEventArgs { Position = _mouse }));
        }

        public void Leave(string name)
        {
            UIElement element = Find(name);
            Act(() => element.RaiseMouse(MouseKind.Leave, new MouseEventArgs { Position = _mouse }));
        }

        public void Type(string name, string text)
        {
            UIElement element = Target(name);
            Act(() =>
            {
                if (element is PasswordBox)
                {
                    ((PasswordBox)element).Password = text;
                }
                else
                {
                    ((TextBox)element).Text = text;
                }
            });
        }

        public void Set(string name, double value)
        {
            NumericUpDown element = (NumericUpDown)Target(name);
            Act(() => element.Value = value);
        }

        private void Press(UIElement element, int clickCount)
        {
            Bubble(element, MouseKind.Down, new MouseButtonEventArgs { ClickCount = clickCount });
            Bubble(UIElement.Captured ?? element, MouseKind.Up, new MouseButtonEventArgs());
        }

        private void Bubble(UIElement element, MouseKind kind, MouseEventArgs e)
        {
            e.Position = _mouse;
            e.OriginalSource = element;
            for (UIElement target = element; target != null; target = target.VisualParent)
            {
                target.RaiseMouse(kind, e);
                if (e is MouseButtonEventArgs && ((MouseButtonEventArgs)e).Handled)
                {
                    break;
                }
            }
        }

        private void Act(Action action)
        {
            Invoke(action);
            Run(0);
        }

        // One line about an element: type, effective visibility, enabled, opacity, actual size, and
        // what it shows.
        public string Show(string name)
        {
            UIElement element = Find(name);
            FrameworkElement fe = element as FrameworkElement;
            bool visible = true;
            bool enabled = true;
            for (UIElement e = element; e != null; e = e.VisualParent)
            {
                visible = visible && e.Visibility == Visibility.Visible;
                enabled = enabled && !(e is Control && !((Control)e).IsEnabled);
            }
            CultureInfo c = CultureInfo.InvariantCulture;
            List<string> parts = new List<string> { name + ": " + element.GetType().Name, visible ? "Visible" : "Collapsed", "enabled=" + enabled, "opacity=" + element.Opacity.ToString(c) };
            if (fe != null)
            {
                parts.Add("size=" + fe.ActualWidth.ToString(c) + "x" + fe.ActualHeight.ToString(c));
            }
            foreach (string property in new[] { "Text", "Content", "Value", "IsChecked" })
            {
                PropertyInfo info = element.GetType().GetProperty(property);
                object value = info == null ? null : info.GetValue(element);
                if (value != null && !(value is UIElement))
                {
                    parts.Add(property.ToLowerInvariant() + "=" + System.Convert.ToString(value, c));
                }
            }
            if (element.Values.ContainsKey(Canvas.LeftProperty) || element.Values.ContainsKey(Canvas.TopProperty))
            {
                parts.Add("left=" + System.Convert.ToString(element.GetValue(Canvas.LeftProperty), c) + " top=" + System.Convert.ToString(element.GetValue(Canvas.TopProperty), c));
            }
            BitmapSource source = element is Image ? ((Image)element).Source as BitmapSource : null;
            if (source != null)
            {
                parts.Add("pixels=" + source.PixelWidth + "x" + source.PixelHeight);
            }
            return string.Join(" ", parts);
        }

        // Runs one line of the host's commands; returns false for quit.
        public bool Execute(string line)
        {
            string[] words = line.Trim().Split(' ');
            Func<int, double> number = i => double.Parse(words[i], CultureInfo.InvariantCulture);
            try
            {
                switch (words[0])
                {
                    case "": break;
                    case "click": Click(words[1]); break;
                    case "dblclick": DoubleClick(words[1]); break;
                    case "drag": Drag(words[1], number(2), number(3), number(4), number(5)); break;
                    case "hover": Hover(words[1], number(2), number(3)); break;
                    case "leave": Leave(words[1]); break;
                    case "type": Type(words[1], string.Join(" ", words.Skip(2))); break;
                    case "set": Set(words[1], number(2)); break;
                    case "file": AnswerFile(words[1] == "cancel" ? null : string.Join(" ", words.Skip(1))); break;
                    case "wait": Run((int)number(1)); break;
                    case "show": Echo?.Invoke(Show(words[1])); break;
                    case "quit": return false;
                    default: throw new InvalidOperationException("unknown command " + words[0]);
                }
            }
            catch (Exception ex) when (ex is InvalidOperationException || ex is IndexOutOfRangeException || ex is FormatException || ex is InvalidCastException)
            {
                Echo?.Invoke("error: " + ex.Message);
            }
            return true;
        }

        // Raises Exit and gives the thread back its own synchronization context.
        public void Dispose()
        {
            if (Application.Current != null)
            {
                Invoke(Application.Current.RaiseExit);
            }
            SynchronizationContext.SetSynchronizationContext(_previousContext);
        }
    }
}
