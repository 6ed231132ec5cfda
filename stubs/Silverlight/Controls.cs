// Stand-in for the Silverlight 5 runtime: System.Windows.Controls (with the toolkit's Label and
// NumericUpDown, the file dialogs and ChildWindow) and System.Windows.Shapes. Plain behaviour only,
// as shared/DESIGN.md sets out; nothing is drawn on screen.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Silverlight.Hosting;

namespace System.Windows.Controls
{
    public class Control : FrameworkElement
    {
        public bool IsEnabled { get; set; } = true;
        public Brush Background { get; set; }
        public HorizontalAlignment HorizontalContentAlignment { get; set; }
    }

    public class UserControl : Control
    {
        private UIElement _content;

        public UIElement Content
        {
            get { return _content; }
            set { _content = value; Adopt(this, value); }
        }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get { return _content == null ? new UIElement[0] : new[] { _content }; }
        }
    }

    public class ContentControl : Control
    {
        private object _content;

        // Raised each time Content is set, for the XAML loader's bindings.
        internal event EventHandler ContentChanged;

        public object Content
        {
            get { return _content; }
            set { _content = value; Adopt(this, value); ContentChanged?.Invoke(this, EventArgs.Empty); }
        }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get { return _content is UIElement ? new[] { (UIElement)_content } : new UIElement[0]; }
        }
    }

    public class ContentPresenter : FrameworkElement
    {
        /// <summary>
        /// Content set here joins no VisualChildren, so the host's layout and Find never reach it,
        /// whereas Silverlight's ContentPresenter displays its content.
        /// </summary>
        public object Content { get; set; }
    }

    public class UIElementCollection : Collection<UIElement>
    {
        private readonly UIElement _owner;

        internal UIElementCollection(UIElement owner)
        {
            _owner = owner;
        }

        protected override void InsertItem(int index, UIElement item)
        {
            base.InsertItem(index, item);
            item.VisualParent = _owner;
        }

        protected override void RemoveItem(int index)
        {
            this[index].VisualParent = null;
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (UIElement item in this)
            {
                item.VisualParent = null;
            }
            base.ClearItems();
        }
    }

    public class Panel : FrameworkElement
    {
        public Panel()
        {
            Children = new UIElementCollection(this);
        }

        public UIElementCollection Children { get; private set; }
        public Brush Background { get; set; }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get { return Children; }
        }
    }

    public class Grid : Panel
    {
        public List<RowDefinition> RowDefinitions { get; } = new List<RowDefinition>();
        public List<ColumnDefinition> ColumnDefinitions { get; } = new List<ColumnDefinition>();
    }

    public class RowDefinition
    {
        public GridLength Height { get; set; }
    }

    public class ColumnDefinition
    {
        public GridLength Width { get; set; }
    }

    public enum Orientation
    {
        Vertical,
        Horizontal
    }

    public class StackPanel : Panel
    {
        public Orientation Orientation { get; set; }
    }

    public class Canvas : Panel
    {
        public static readonly DependencyProperty LeftProperty = new DependencyProperty("Left", 0.0);
        public static readonly DependencyProperty TopProperty = new DependencyProperty("Top", 0.0);

        public static void SetLeft(UIElement element, double length)
        {
            element.SetValue(LeftProperty, length);
        }

        public static void SetTop(UIElement element, double length)
        {
            element.SetValue(TopProperty, length);
        }
    }

    public class Border : FrameworkElement
    {
        private UIElement _child;

        public UIElement Child
        {
            get { return _child; }
            set { _child = value; Adopt(this, value); }
        }

        public Brush Background { get; set; }
        public Brush BorderBrush { get; set; }
        public Thickness BorderThickness { get; set; }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get { return _child == null ? new UIElement[0] : new[] { _child }; }
        }
    }

    public class Image : FrameworkElement
    {
        private ImageSource _source;
        internal bool IsOpenPending;

        public ImageSource Source
        {
            get { return _source; }
            set
            {
                _source = value;
                IsOpenPending = value is Media.Imaging.BitmapImage;
            }
        }

        public Stretch Stretch { get; set; } = Stretch.Uniform;

        public event EventHandler<RoutedEventArgs> ImageOpened;

        internal void RaiseImageOpened()
        {
            ImageOpened?.Invoke(this, new RoutedEventArgs());
        }

        // The size that the source takes when it is scaled by Stretch into a box.
        internal Size Fit(double boxWidth, double boxHeight)
        {
            Media.Imaging.BitmapSource source = _source as Media.Imaging.BitmapSource;
            if (source == null || source.PixelWidth == 0)
            {
                return new Size();
            }
            double scaleX = boxWidth / source.PixelWidth;
            double scaleY = boxHeight / source.PixelHeight;
            if (Stretch == Stretch.Fill)
            {
                return new Size(double.IsInfinity(boxWidth) ? source.PixelWidth : boxWidth, double.IsInfinity(boxHeight) ? source.PixelHeight : boxHeight);
            }
            // UniformToFill takes the smaller scale here, just as Uniform does, whereas
            // Silverlight's UniformToFill takes the larger scale and crops.
            double scale = Stretch == Stretch.None ? 1 : Math.Min(scaleX, scaleY);
            if (double.IsInfinity(scale))
            {
                scale = 1;
            }
            return new Size(source.PixelWidth * scale, source.PixelHeight * scale);
        }
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; } = "";
        public TextWrapping TextWrapping { get; set; }
    }

    public class TextBox : Control
    {
        /// <summary>
        /// Setting Text raises no TextChanged in this stub, unlike Silverlight's TextBox.
        /// </summary>
        public string Text { get; set; } = "";
        public bool IsReadOnly { get; set; }
        public TextWrapping TextWrapping { get; set; }
    }

    public class PasswordBox : Control
    {
        public string Password { get; set; } = "";
    }

    public class Button : ButtonBase
    {
    }

    public class HyperlinkButton : ButtonBase
    {
    }

    public class CheckBox : ToggleButton
    {
    }

    public class RadioButton : ToggleButton
    {
        public string GroupName { get; set; }

        /// <summary>
        /// Checking a button here leaves the others with the same GroupName checked, unlike
        /// Silverlight, which unchecks them.
        /// </summary>
        internal override void OnClick()
        {
            if (IsChecked != true)
            {
                IsChecked = true;
            }
            RaiseClick();
        }
    }

    public class ProgressBar : RangeBase
    {
    }

    public class WebBrowser : FrameworkElement
    {
    }

    public class Label : ContentControl
    {
    }

    public class NumericUpDown : Control
    {
        private double _value;

        public double Minimum { get; set; }
        public double Maximum { get; set; } = 100;
        public int DecimalPlaces { get; set; }

        public double Value
        {
            get { return _value; }
            set
            {
                double old = _value;
                _value = Math.Max(Minimum, Math.Min(Maximum, value));
                if (old != _value)
                {
                    ValueChanged?.Invoke(this, new RoutedPropertyChangedEventArgs<double>(old, _value));
                }
            }
        }

        public event RoutedPropertyChangedEventHandler<double> ValueChanged;
    }

    // The dialogs take the next answer that the host was given: a path, or a cancel.
    public class OpenFileDialog
    {
        public string Filter { get; set; }
        public int FilterIndex { get; set; }
        public FileInfo File { get; private set; }

        /// <summary>
        /// No check is made that the call comes from a user-initiated handler, unlike Silverlight,
        /// which throws a SecurityException otherwise.
        /// </summary>
        public bool? ShowDialog()
        {
            string path = HostEngine.NextFileAnswer();
            File = path == null ? null : new FileInfo(path);
            return path != null;
        }
    }

    public class SaveFileDialog
    {
        private string _path;

        public string DefaultExt { get; set; }
        public string Filter { get; set; }
        public int FilterIndex { get; set; }

        public bool? ShowDialog()
        {
            _path = HostEngine.NextFileAnswer();
            return _path != null;
        }

        public Stream OpenFile()
        {
            return new FileStream(_path, FileMode.Create, FileAccess.ReadWrite);
        }
    }

    public class ChildWindow : ContentControl
    {
        private bool? _dialogResult;

        public object Title { get; set; }

        public bool? DialogResult
        {
            get { return _dialogResult; }
            set { _dialogResult = value; Close(); }
        }

        public event EventHandler<CancelEventArgs> Closing;
        public event EventHandler Closed;

        public void Show()
        {
            HostEngine.Current.Windows.Add(this);
        }

        public void Close()
        {
            CancelEventArgs e = new CancelEventArgs();
            Closing?.Invoke(this, e);
            if (!e.Cancel && HostEngine.Current.Windows.Remove(this))
            {
                Closed?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}

namespace System.Windows.Controls.Primitives
{
    public class ButtonBase : ContentControl
    {
        public event RoutedEventHandler Click;

        internal virtual void OnClick()
        {
            RaiseClick();
        }

        internal void RaiseClick()
        {
            Click?.Invoke(this, new RoutedEventArgs { OriginalSource = this });
        }
    }

    public class ToggleButton : ButtonBase
    {
        private bool? _isChecked = false;

        public bool? IsChecked
        {
            get { return _isChecked; }
            set
            {
                // Checked or Unchecked is raised on every set, even when the value is unchanged,
                // and null raises Unchecked; Silverlight raises these only on a change, and raises
                // Indeterminate for null.
                _isChecked = value;
                RoutedEventHandler handler = value == true ? Checked : Unchecked;
                handler?.Invoke(this, new RoutedEventArgs { OriginalSource = this });
            }
        }

        public event RoutedEventHandler Checked;
        public event RoutedEventHandler Unchecked;

        internal override void OnClick()
        {
            IsChecked = IsChecked != true;
            RaiseClick();
        }
    }

    public class RangeBase : Control
    {
        public double Minimum { get; set; }
        public double Maximum { get; set; } = 1;
        /// <summary>
        /// Value is kept as given, even outside Minimum and Maximum, and no ValueChanged is raised,
        /// unlike Silverlight's RangeBase, which keeps Value within that range.
        /// </summary>
        public double Value { get; set; }
    }
}

namespace System.Windows.Shapes
{
    public class Shape : FrameworkElement
    {
        public Brush Fill { get; set; }
        public Brush Stroke { get; set; }
        public double StrokeThickness { get; set; } = 1;
    }

    public class Line : Shape
    {
        public double X1 { get; set; }
        public double Y1 { get; set; }
        public double X2 { get; set; }
        public double Y2 { get; set; }
    }

    public class Ellipse : Shape
    {
    }

    public class Rectangle : Shape
    {
    }
}
