// Stand-in for Silverlight's XAML parser behind Application.LoadComponent: builds the tree of stand-in objects,
// registers x:Names, puts x:Keyed objects in Resources, hooks event attributes to the root object's methods, sets
// plain attribute values where the stand-in has the property and skips the rest, keeps DataTemplates unexpanded,
// and sets up one-way {Binding Path[, Source={StaticResource Key}]} bindings.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;

namespace System.Windows
{
    internal static class XamlLoader
    {
        private static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";

        private static readonly string[] DefaultNamespaces =
        {
            "System.Windows", "System.Windows.Controls", "System.Windows.Controls.Primitives", "System.Windows.Media.Imaging"
        };

        public static void Load(object component, Stream xaml)
        {
            var root = XDocument.Load(xaml).Root;
            var names = new Dictionary<string, object>();
            Fill(component, root, component, names);
            var element = component as FrameworkElement;
            if (element != null)
            {
                element.Names = names;
                element.RefreshBindings();
            }
        }

        internal static object Create(XElement e, object root)
        {
            var names = new Dictionary<string, object>();
            var obj = Create(e, root, names);
            var element = obj as FrameworkElement;
            if (element != null)
            {
                element.Names = names;
                element.RefreshBindings();
            }
            return obj;
        }

        private static object Create(XElement e, object root, Dictionary<string, object> names)
        {
            var type = ResolveType(e.Name);
            if (type == typeof(DataTemplate)) return new DataTemplate(e.Elements().FirstOrDefault(), root);
            var obj = Activator.CreateInstance(type);
            Fill(obj, e, root, names);
            return obj;
        }

        private static void Fill(object obj, XElement e, object root, Dictionary<string, object> names)
        {
            // Attributes with a dot in their name, such as Grid.Row, and any other attribute in a
            // namespace apart from x:Name are dropped here, whereas Silverlight's parser sets
            // attached properties.
            foreach (var a in e.Attributes().Where(a => !a.IsNamespaceDeclaration))
            {
                if (a.Name == X + "Name")
                {
                    names[a.Value] = obj;
                    var named = obj as FrameworkElement;
                    if (named != null) named.Name = a.Value;
                }
                else if (a.Name.Namespace == XNamespace.None && !a.Name.LocalName.Contains("."))
                {
                    SetAttribute(obj, a.Name.LocalName, a.Value, root);
                }
            }
            foreach (var child in e.Elements())
            {
                string local = child.Name.LocalName;
                int dot = local.IndexOf('.');
                if (dot < 0)
                {
                    AddChild(obj, Create(child, root, names));
                    continue;
                }
                var property = obj.GetType().GetProperty(local.Substring(dot + 1));
                // An unknown property element is skipped here, whereas Silverlight's parser throws
                // a XamlParseException for it.
                if (property == null) continue;
                foreach (var item in child.Elements())
                {
                    var value = Create(item, root, names);
                    var current = property.GetValue(obj);
                    if (current is IDictionary) ((IDictionary)current)[(string)item.Attribute(X + "Key")] = value;
                    else if (current is IList && !(value is IList)) ((IList)current).Add(value);
                    else property.SetValue(obj, value);
                }
            }
        }

        private static void AddChild(object parent, object child)
        {
            var bar = parent as Microsoft.Phone.Shell.ApplicationBar;
            if (bar != null) bar.Buttons.Add(child);
            else if (parent is FrameworkElement && child is FrameworkElement) ((FrameworkElement)parent).AddLogicalChild((FrameworkElement)child);
        }

        private static void SetAttribute(object obj, string name, string value, object root)
        {
            var evt = obj.GetType().GetEvent(name);
            if (evt != null)
            {
                var handler = FindMethod(root.GetType(), value);
                evt.AddEventHandler(obj, Delegate.CreateDelegate(evt.EventHandlerType, root, handler));
                return;
            }
            var property = obj.GetType().GetProperty(name);
            // An attribute that names no event and no writable property is skipped here, whereas
            // Silverlight's parser throws a XamlParseException.
            if (property == null || !property.CanWrite) return;
            if (value.StartsWith("{Binding"))
            {
                var owner = obj as FrameworkElement;
                var m = Regex.Match(value, @"^\{Binding\s*(?:Path=)?([\w.]*)\s*(?:,\s*Source=\{StaticResource\s+(\w+)\})?\s*\}$");
                if (owner == null || !m.Success) return;
                object source = m.Groups[2].Success ? FindResource(m.Groups[2].Value, root) : null;
                owner.Bindings.Add(new Binding(owner, property, m.Groups[1].Value, source));
                return;
            }
            object converted = value;
            if (value.StartsWith("{StaticResource"))
            {
                converted = FindResource(value.Substring(15).TrimEnd('}').Trim(), root);
                if (converted == null) return;
            }
            try
            {
                property.SetValue(obj, ConvertTo(converted, property.PropertyType));
            }
            catch (Exception)
            {
                // a value the stand-in can't hold is skipped, as styling values are
            }
        }

        private static MethodInfo FindMethod(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (m != null) return m;
            }
            throw new InvalidOperationException("No method " + name + " on " + type);
        }

        private static object FindResource(string key, object root)
        {
            object found;
            // Looks only in the application's Resources, whereas a real StaticResource lookup
            // first searches the Resources of the enclosing elements.
            var app = root as Application ?? Application.Current;
            return app != null && app.Resources.TryGetValue(key, out found) ? found : null;
        }

        internal static object ConvertTo(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value)) return value;
            var target = Nullable.GetUnderlyingType(type) ?? type;
            var text = value as string;
            if (text != null && target.IsEnum) return Enum.Parse(target, text, true);
            if (text != null && target == typeof(Uri)) return new Uri(text, UriKind.RelativeOrAbsolute);
            if (text != null && target == typeof(ImageSource)) return new BitmapImage(new Uri(text, UriKind.RelativeOrAbsolute));
            if (target == typeof(string)) return value.ToString();
            return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }

        private static Type ResolveType(XName name)
        {
            string xmlns = name.NamespaceName;
            IEnumerable<string> namespaces = xmlns.StartsWith("clr-namespace:")
                ? new[] { xmlns.Substring(14).Split(';')[0] }
                : DefaultNamespaces;
            var type = namespaces
                .SelectMany(ns => AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(ns + "." + name.LocalName)))
                .FirstOrDefault(t => t != null);
            if (type == null) throw new InvalidOperationException("Unknown XAML element " + name);
            return type;
        }
    }
}
