// Stand-in for the Silverlight 5 runtime: the XAML loader behind Application.LoadComponent. It reads
// the XAML that Silverlight.targets embedded and fills the component with System.Xml and
// reflection; an unknown type or member is an error that names it.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Xml.Linq;

namespace System.Windows
{
    internal static class XamlLoader
    {
        private const string Presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        private const string Xaml = "http://schemas.microsoft.com/winfx/2006/xaml";
        private static readonly string[] Namespaces = { "System.Windows", "System.Windows.Controls", "System.Windows.Shapes", "System.Windows.Media", "System.Windows.Media.Animation", "System.Windows.Media.Imaging" };

        // The locator is "/ASSEMBLY;component/PATH".
        internal static void Load(object component, Uri locator)
        {
            string[] parts = locator.OriginalString.TrimStart('/').Split(new[] { ";component/" }, StringSplitOptions.None);
            Assembly assembly = component.GetType().Assembly;
            if (assembly.GetName().Name != parts[0])
            {
                assembly = Assembly.Load(parts[0]);
            }
            XElement root;
            using (Stream stream = assembly.GetManifestResourceStream(parts[1]))
            {
                if (stream == null)
                {
                    throw new InvalidOperationException("XAML not found: " + locator);
                }
                root = XDocument.Load(stream).Root;
            }
            Dictionary<string, object> scope = new Dictionary<string, object>();
            if (component is FrameworkElement)
            {
                ((FrameworkElement)component).NameScope = scope;
            }
            List<Action> bindings = new List<Action>();
            Fill(component, root, new List<object>(), component, scope, bindings);
            bindings.ForEach(bind => bind());
        }

        private static object Create(XElement element, List<object> parents, object root, Dictionary<string, object> scope, List<Action> bindings)
        {
            object value = Activator.CreateInstance(Resolve(element.Name));
            Fill(value, element, parents, root, scope, bindings);
            return value;
        }

        private static void Fill(object target, XElement element, List<object> parents, object root, Dictionary<string, object> scope, List<Action> bindings)
        {
            parents.Add(target);
            Type type = target.GetType();
            foreach (XAttribute attribute in element.Attributes().Where(a => !a.IsNamespaceDeclaration))
            {
                string name = attribute.Name.LocalName;
                string text = attribute.Value;
                if (attribute.Name.NamespaceName == Xaml)
                {
                    if (name == "Name")
                    {
                        scope[text] = target;
                        if (target is FrameworkElement)
                        {
                            ((FrameworkElement)target).Name = text;
                        }
                    }
                    continue;
                }
                if (attribute.Name.NamespaceName != "")
                {
                    continue;
                }
                if (name.Contains('.'))
                {
                    SetAttached((DependencyObject)target, name, text, parents);
                    continue;
                }
                EventInfo ev = type.GetEvent(name);
                if (ev != null)
                {
                    MethodInfo method = root.GetType().GetMethod(text, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    if (method == null)
                    {
                        throw new InvalidOperationException("Unknown handler " + root.GetType().Name + "." + text);
                    }
                    ev.AddEventHandler(target, Delegate.CreateDelegate(ev.EventHandlerType, root, method));
                    continue;
                }
                PropertyInfo property = Property(type, name);
                if (text.StartsWith("{Binding"))
                {
                    bindings.Add(() => Bind(target, property, text, scope));
                    continue;
                }
                property.SetValue(target, Convert(text, property.PropertyType, parents));
            }
            foreach (XElement child in element.Elements())
            {
                string local = child.Name.LocalName;
                if (!local.Contains('.'))
                {
                    AddContent(target, Create(child, parents, root, scope, bindings));
                    continue;
                }
                PropertyInfo property = Property(type, local.Substring(local.IndexOf('.') + 1));
                object current = property.GetValue(target);
                foreach (XElement item in child.Elements())
                {
                    object value = Create(item, parents, root, scope, bindings);
                    if (current is IDictionary)
                    {
                        XAttribute key = item.Attribute(XName.Get("Key", Xaml)) ?? item.Attribute(XName.Get("Name", Xaml));
                        ((IDictionary)current)[key.Value] = value;
                    }
                    else if (current is IList)
                    {
                        ((IList)current).Add(value);
                    }
                    else
                    {
                        property.SetValue(target, value);
                    }
                }
            }
            parents.RemoveAt(parents.Count - 1);
        }

        // The one binding form that the files use, {Binding Content, ElementName=NAME} on a
        // ContentControl: the target shows the named element's Content and follows each set of it.
        private static void Bind(object target, PropertyInfo property, string text, Dictionary<string, object> scope)
        {
            string[] parts = text.Substring(8).TrimEnd('}').Split(',').Select(p => p.Trim()).ToArray();
            object source;
            if (parts.Length != 2 || parts[0] != "Content" || !parts[1].StartsWith("ElementName=") || !scope.TryGetValue(parts[1].Substring(12), out source) || !(source is ContentControl))
            {
                throw new InvalidOperationException("Cannot honour binding " + text);
            }
            ContentControl element = (ContentControl)source;
            property.SetValue(target, element.Content);
            element.ContentChanged += (sender, e) => property.SetValue(target, element.Content);
        }

        private static PropertyInfo Property(Type type, string name)
        {
            PropertyInfo property = type.GetProperty(name);
            if (property == null)
            {
                throw new InvalidOperationException("Unknown member " + type.Name + "." + name);
            }
            return property;
        }

        private static void AddContent(object target, object value)
        {
            if (target is Panel)
            {
                ((Panel)target).Children.Add((UIElement)value);
            }
            else if (target is Border)
            {
                ((Border)target).Child = (UIElement)value;
            }
            else if (target is UserControl)
            {
                ((UserControl)target).Content = (UIElement)value;
            }
            else if (target is ContentControl)
            {
                ((ContentControl)target).Content = value;
            }
            else if (target is Storyboard)
            {
                ((Storyboard)target).Children.Add((Timeline)value);
            }
            else if (target is GradientBrush)
            {
                ((GradientBrush)target).GradientStops.Add((GradientStop)value);
            }
            else
            {
                throw new InvalidOperationException("Unknown content of " + target.GetType().Name);
            }
        }

        // Canvas.Left and Canvas.Top go through their dependency properties; other attached values
        // are kept by their name.
        private static void SetAttached(DependencyObject target, string name, string text, List<object> parents)
        {
            Type owner = Resolve(XName.Get(name.Substring(0, name.IndexOf('.')), Presentation));
            FieldInfo field = owner.GetField(name.Substring(name.IndexOf('.') + 1) + "Property");
            if (field == null)
            {
                target.Values[name] = text;
                return;
            }
            DependencyProperty dp = (DependencyProperty)field.GetValue(null);
            target.SetValue(dp, Convert(text, dp.DefaultValue.GetType(), parents));
        }

        private static Type Resolve(XName name)
        {
            string ns = name.NamespaceName;
            IEnumerable<string> candidates = new string[0];
            if (ns == Presentation)
            {
                candidates = Namespaces.Select(n => n + "." + name.LocalName);
            }
            else if (ns.StartsWith("clr-namespace:"))
            {
                candidates = new[] { ns.Substring(14).Split(';')[0] + "." + name.LocalName };
            }
            foreach (string full in candidates)
            {
                Type type = typeof(UIElement).Assembly.GetType(full) ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(full)).FirstOrDefault(t => t != null);
                if (type != null)
                {
                    return type;
                }
            }
            // Failures here are InvalidOperationException with the item's name, while Silverlight
            // reports XAML errors as XamlParseException.
            throw new InvalidOperationException("Unknown type " + name);
        }

        private static object Convert(string text, Type type, List<object> parents)
        {
            if (text.StartsWith("{StaticResource "))
            {
                string key = text.Substring(16).TrimEnd('}').Trim();
                foreach (object parent in Enumerable.Reverse(parents).Append(Application.Current))
                {
                    ResourceDictionary resources = parent is FrameworkElement ? ((FrameworkElement)parent).Resources : parent is Application ? ((Application)parent).Resources : null;
                    if (resources != null && resources.ContainsKey(key))
                    {
                        return resources[key];
                    }
                }
                throw new InvalidOperationException("Unknown resource " + key);
            }
            Type plain = Nullable.GetUnderlyingType(type) ?? type;
            CultureInfo invariant = CultureInfo.InvariantCulture;
            // Text that is neither a number nor Auto becomes 0 here, where Silverlight's parser
            // rejects the value with an error.
            double[] numbers = text.Split(',').Select(s => s.Trim() == "Auto" ? double.NaN : double.TryParse(s, NumberStyles.Float, invariant, out double n) ? n : 0).ToArray();
            if (plain == typeof(string) || plain == typeof(object))
            {
                return text;
            }
            if (plain == typeof(double))
            {
                return numbers[0];
            }
            if (plain == typeof(int))
            {
                return (int)numbers[0];
            }
            if (plain == typeof(bool))
            {
                return bool.Parse(text);
            }
            if (plain.IsEnum)
            {
                return Enum.Parse(plain, text, true);
            }
            if (plain == typeof(Thickness))
            {
                return numbers.Length == 1 ? new Thickness(numbers[0]) : numbers.Length == 2 ? new Thickness(numbers[0], numbers[1], numbers[0], numbers[1]) : new Thickness(numbers[0], numbers[1], numbers[2], numbers[3]);
            }
            if (plain == typeof(Point))
            {
                return new Point(numbers[0], numbers[1]);
            }
            if (plain == typeof(Color) || plain == typeof(Brush))
            {
                Color color;
                if (text.StartsWith("#"))
                {
                    uint argb = uint.Parse(text.Substring(1), NumberStyles.HexNumber) | (text.Length == 7 ? 0xFF000000 : 0);
                    color = Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
                }
                else
                {
                    System.Drawing.Color known = System.Drawing.Color.FromName(text);
                    if (!known.IsKnownColor)
                    {
                        throw new InvalidOperationException("Unknown colour " + text);
                    }
                    color = Color.FromArgb(known.A, known.R, known.G, known.B);
                }
                return plain == typeof(Color) ? (object)color : new SolidColorBrush(color);
            }
            if (plain == typeof(GridLength))
            {
                if (text == "Auto")
                {
                    return new GridLength(1, GridUnitType.Auto);
                }
                return text.EndsWith("*") ? new GridLength(text == "*" ? 1 : double.Parse(text.TrimEnd('*'), invariant), GridUnitType.Star) : new GridLength(numbers[0], GridUnitType.Pixel);
            }
            if (plain == typeof(TimeSpan))
            {
                return TimeSpan.Parse(text, invariant);
            }
            // Only a time span is read; Silverlight also accepts Automatic and Forever for a
            // Duration, and TimeSpan.Parse throws on those here.
            if (plain == typeof(Duration))
            {
                return new Duration(TimeSpan.Parse(text, invariant));
            }
            // Only Forever is converted; Silverlight also reads a repeat count such as 3x or a
            // time span, and here these reach the final error.
            if (plain == typeof(RepeatBehavior) && text == "Forever")
            {
                return RepeatBehavior.Forever;
            }
            if (plain == typeof(Cursor))
            {
                return typeof(Cursors).GetProperty(text).GetValue(null);
            }
            if (plain == typeof(Uri))
            {
                return new Uri(text, UriKind.RelativeOrAbsolute);
            }
            if (plain == typeof(ImageSource))
            {
                return new BitmapImage(new Uri(text, UriKind.RelativeOrAbsolute));
            }
            throw new InvalidOperationException("Cannot convert '" + text + "' to " + type.Name);
        }
    }
}
