// Stand-in for the Silverlight 5 runtime: the core of System.Windows (dependency objects, elements,
// the application, message boxes and the plain value types). Plain behaviour only, as
// shared/DESIGN.md sets out; it is not Silverlight itself.
using System.Collections.Generic;
using System.IO;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Resources;
using System.Windows.Threading;
using Silverlight.Hosting;

namespace System.Windows
{
    public class DependencyProperty
    {
        internal readonly string Name;
        internal readonly object DefaultValue;

        internal DependencyProperty(string name, object defaultValue)
        {
            Name = name;
            DefaultValue = defaultValue;
        }
    }

    public class DependencyObject
    {
        // Values of dependency properties, and the attached values that the XAML loader keeps by
        // their "Owner.Property" name.
        internal readonly Dictionary<object, object> Values = new Dictionary<object, object>();

        public Dispatcher Dispatcher
        {
            get { return Dispatcher.Main; }
        }

        public object GetValue(DependencyProperty dp)
        {
            object value;
            return Values.TryGetValue(dp, out value) ? value : dp.DefaultValue;
        }

        public void SetValue(DependencyProperty dp, object value)
        {
            // Stores the value as given, unlike Silverlight, which checks its type against the
            // property and runs the property's change callback.
            Values[dp] = value;
        }
    }

    public class UIElement : DependencyObject
    {
        internal static UIElement Captured;
        internal UIElement VisualParent;

        public Visibility Visibility { get; set; }
        public double Opacity { get; set; } = 1.0;
        public bool IsHitTestVisible { get; set; } = true;
        public Transform RenderTransform { get; set; }
        public Point RenderTransformOrigin { get; set; }

        public event MouseButtonEventHandler MouseLeftButtonDown;
        public event MouseButtonEventHandler MouseLeftButtonUp;
        public event MouseEventHandler MouseMove;
        public event MouseEventHandler MouseEnter;
        public event MouseEventHandler MouseLeave;

        public bool CaptureMouse()
        {
            // Capture is always taken and true returned, unlike Silverlight, which grants capture
            // only while the left mouse button is down and otherwise returns false.
            Captured = this;
            return true;
        }

        public void ReleaseMouseCapture()
        {
            if (Captured == this)
            {
                Captured = null;
            }
        }

        internal virtual IEnumerable<UIElement> VisualChildren
        {
            get { yield break; }
        }

        internal void RaiseMouse(MouseKind kind, MouseEventArgs e)
        {
            switch (kind)
            {
                case MouseKind.Down: MouseLeftButtonDown?.Invoke(this, (MouseButtonEventArgs)e); break;
                case MouseKind.Up: MouseLeftButtonUp?.Invoke(this, (MouseButtonEventArgs)e); break;
                case MouseKind.Move: MouseMove?.Invoke(this, e); break;
                case MouseKind.Enter: MouseEnter?.Invoke(this, e); break;
                case MouseKind.Leave: MouseLeave?.Invoke(this, e); break;
            }
        }

        internal static void Adopt(UIElement parent, object child)
        {
            UIElement element = child as UIElement;
            if (element != null)
            {
                element.VisualParent = parent;
            }
        }
    }

    public class FrameworkElement : UIElement
    {
        // The names of the XAML that this element is the root of.
        internal Dictionary<string, object> NameScope;
        internal bool IsLoaded;
        internal Size ShownSize;

        public double Width { get; set; } = double.NaN;
        public double Height { get; set; } = double.NaN;
        public double MaxWidth { get; set; } = double.PositiveInfinity;
        public double MaxHeight { get; set; } = double.PositiveInfinity;
        public double ActualWidth { get; internal set; }
        public double ActualHeight { get; internal set; }
        public Thickness Margin { get; set; }
        public HorizontalAlignment HorizontalAlignment { get; set; }
        public VerticalAlignment VerticalAlignment { get; set; }
        public Cursor Cursor { get; set; }
        public string Name { get; set; }
        public ResourceDictionary Resources { get; set; } = new ResourceDictionary();

        public DependencyObject Parent
        {
            get { return VisualParent; }
        }

        public event SizeChangedEventHandler SizeChanged;
        public event RoutedEventHandler Loaded;
        public event EventHandler LayoutUpdated;

        public object FindName(string name)
        {
            for (UIElement element = this; element != null; element = element.VisualParent)
            {
                FrameworkElement fe = element as FrameworkElement;
                if (fe != null && fe.NameScope != null)
                {
                    object value;
                    fe.NameScope.TryGetValue(name, out value);
                    return value;
                }
            }
            return null;
        }

        internal void RaiseSizeChanged(Size previous, Size size)
        {
            SizeChanged?.Invoke(this, new SizeChangedEventArgs(previous, size));
        }

        internal void RaiseLoaded()
        {
            Loaded?.Invoke(this, new RoutedEventArgs());
        }

        internal bool RaiseLayoutUpdated()
        {
            LayoutUpdated?.Invoke(this, EventArgs.Empty);
            return LayoutUpdated != null;
        }
    }

    public class ResourceDictionary : Dictionary<object, object>
    {
    }

    public class Application
    {
        public Application()
        {
            Current = this;
        }

        public static Application Current { get; internal set; }
        public ResourceDictionary Resources { get; set; } = new ResourceDictionary();
        public UIElement RootVisual { get; set; }

        public event EventHandler<StartupEventArgs> Startup;
        public event EventHandler Exit;
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        public static void LoadComponent(object component, Uri resourceLocator)
        {
            XamlLoader.Load(component, resourceLocator);
        }

        // The application's content (the XAP's files) lies beside its assembly.
        public static StreamResourceInfo GetResourceStream(Uri uriResource)
        {
            string path = ContentPath(uriResource);
            return File.Exists(path) ? new StreamResourceInfo(File.OpenRead(path), null) : null;
        }

        internal static string ContentPath(Uri uri)
        {
            Type type = Current != null ? Current.GetType() : typeof(Application);
            return Path.Combine(Path.GetDirectoryName(type.Assembly.Location), uri.OriginalString.TrimStart('/'));
        }

        internal void RaiseStartup()
        {
            Startup?.Invoke(this, new StartupEventArgs());
        }

        internal void RaiseExit()
        {
            Exit?.Invoke(this, EventArgs.Empty);
        }

        internal bool RaiseUnhandledException(Exception exception)
        {
            ApplicationUnhandledExceptionEventArgs e = new ApplicationUnhandledExceptionEventArgs(exception, false);
            UnhandledException?.Invoke(this, e);
            return e.Handled;
        }
    }

    public class Deployment : DependencyObject
    {
        public static Deployment Current { get; } = new Deployment();
    }

    public enum MessageBoxResult
    {
        None,
        OK
    }

    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText)
        {
            // No dialog is shown: the text goes to HostEngine.Report and OK comes back at once,
            // where Silverlight shows a modal box and waits for the user.
            HostEngine.Report("MessageBox: " + messageBoxText);
            return MessageBoxResult.OK;
        }
    }

    public class RoutedEventArgs : EventArgs
    {
        public object OriginalSource { get; internal set; }
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class SizeChangedEventArgs : RoutedEventArgs
    {
        internal SizeChangedEventArgs(Size previousSize, Size newSize)
        {
            PreviousSize = previousSize;
            NewSize = newSize;
        }

        public Size PreviousSize { get; private set; }
        public Size NewSize { get; private set; }
    }

    public delegate void SizeChangedEventHandler(object sender, SizeChangedEventArgs e);

    public class RoutedPropertyChangedEventArgs<T> : RoutedEventArgs
    {
        public RoutedPropertyChangedEventArgs(T oldValue, T newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public T OldValue { get; private set; }
        public T NewValue { get; private set; }
    }

    public delegate void RoutedPropertyChangedEventHandler<T>(object sender, RoutedPropertyChangedEventArgs<T> e);

    public class StartupEventArgs : EventArgs
    {
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception ex, bool isTerminating)
        {
            ExceptionObject = ex;
        }

        public Exception ExceptionObject { get; set; }
        public bool Handled { get; set; }
    }

    public struct Point
    {
        public Point(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }
        public double Y { get; set; }
    }

    public struct Size
    {
        public Size(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public double Width { get; set; }
        public double Height { get; set; }
    }

    public struct Rect
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
    }

    public struct Thickness
    {
        public Thickness(double uniformLength) : this(uniformLength, uniformLength, uniformLength, uniformLength)
        {
        }

        public Thickness(double left, double top, double right, double bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
    }

    public enum GridUnitType
    {
        Auto,
        Pixel,
        Star
    }

    public struct GridLength
    {
        public GridLength(double value, GridUnitType type)
        {
            Value = value;
            GridUnitType = type;
        }

        public double Value { get; private set; }
        public GridUnitType GridUnitType { get; private set; }
    }

    public struct Duration
    {
        public Duration(TimeSpan timeSpan)
        {
            TimeSpan = timeSpan;
        }

        public TimeSpan TimeSpan { get; private set; }
    }

    public enum Visibility
    {
        Visible,
        Collapsed
    }

    public enum HorizontalAlignment
    {
        Left,
        Center,
        Right,
        Stretch
    }

    public enum VerticalAlignment
    {
        Top,
        Center,
        Bottom,
        Stretch
    }

    public enum TextWrapping
    {
        NoWrap,
        Wrap
    }
}
