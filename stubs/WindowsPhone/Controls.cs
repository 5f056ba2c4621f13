// Stand-in for Silverlight's element tree on the phone (System.Windows, System.Windows.Controls, .Primitives,
// .Input, .Media, .Media.Imaging) and the LazyListBox control: plain holders of their values, with the inherited
// DataContext and one-way bindings of the XAML loader, selection kept in step with SelectionChanged, and Press()
// for the host's device shell (a tap: manipulation, mouse-down and click events). No rendering or layout.
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Linq;

namespace System.Windows
{
    public class DependencyObject
    {
    }

    public struct Point
    {
        public double X { get; set; }

        public double Y { get; set; }
    }

    public class RoutedEventArgs : EventArgs
    {
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class UIElement : DependencyObject
    {
        public double Opacity { get; set; } = 1;

        public event MouseButtonEventHandler MouseLeftButtonDown;

        public event EventHandler<ManipulationStartedEventArgs> ManipulationStarted;

        public event EventHandler<ManipulationCompletedEventArgs> ManipulationCompleted;

        /// <summary>Host-facing: a tap on the element.</summary>
        public virtual void Press()
        {
            ManipulationStarted?.Invoke(this, new ManipulationStartedEventArgs());
            MouseLeftButtonDown?.Invoke(this, new MouseButtonEventArgs());
            ManipulationCompleted?.Invoke(this, new ManipulationCompletedEventArgs());
        }
    }

    public class FrameworkElement : UIElement
    {
        private object dataContext;
        internal readonly List<FrameworkElement> LogicalChildren = new List<FrameworkElement>();
        internal readonly List<Binding> Bindings = new List<Binding>();
        internal Dictionary<string, object> Names;

        public string Name { get; set; }

        /// <summary>
        /// Unset, this is 0 here, unlike Silverlight, where an unset Height is NaN and the element
        /// sizes itself.
        /// </summary>
        public double Height { get; set; }

        public FrameworkElement Parent { get; private set; }

        /// <summary>Inherited: the parent's when none is set here.</summary>
        public object DataContext
        {
            get { return dataContext ?? Parent?.DataContext; }
            set
            {
                if (ReferenceEquals(dataContext, value)) return;
                dataContext = value;
                RefreshBindings(false);
            }
        }

        public event RoutedEventHandler Loaded;

        internal void RaiseLoaded()
        {
            Loaded?.Invoke(this, new RoutedEventArgs());
        }

        public object FindName(string name)
        {
            for (var e = this; e != null; e = e.Parent)
            {
                object found;
                if (e.Names != null && e.Names.TryGetValue(name, out found)) return found;
            }
            return null;
        }

        /// <summary>Host-facing: the x:Names registered by the XAML this element was loaded from.</summary>
        public IEnumerable<string> ElementNames
        {
            get { return Names == null ? Enumerable.Empty<string>() : Names.Keys.ToList(); }
        }

        internal void AddLogicalChild(FrameworkElement child)
        {
            child.Parent = this;
            LogicalChildren.Add(child);
        }

        internal void RefreshBindings(bool own = true)
        {
            foreach (var binding in Bindings.ToList())
            {
                if (own || binding.Property.Name != "DataContext") binding.Refresh();
            }
            foreach (var child in LogicalChildren) child.RefreshBindings();
        }
    }

    /// <summary>One-way {Binding}: reads the path from the source (or the inherited DataContext) and reads it again
    /// when an object on the path raises PropertyChanged.</summary>
    internal class Binding
    {
        private readonly FrameworkElement owner;
        private readonly string[] path;
        private readonly object source;
        private readonly List<INotifyPropertyChanged> watched = new List<INotifyPropertyChanged>();

        public Binding(FrameworkElement owner, PropertyInfo property, string path, object source)
        {
            this.owner = owner;
            Property = property;
            this.path = string.IsNullOrEmpty(path) || path == "." ? new string[0] : path.Split('.');
            this.source = source;
        }

        public PropertyInfo Property { get; }

        public void Refresh()
        {
            foreach (var n in watched) n.PropertyChanged -= OnChanged;
            watched.Clear();
            object value = source ?? (Property.Name == "DataContext" ? owner.Parent?.DataContext : owner.DataContext);
            foreach (string part in path)
            {
                if (value == null) break;
                var notifier = value as INotifyPropertyChanged;
                if (notifier != null)
                {
                    notifier.PropertyChanged += OnChanged;
                    watched.Add(notifier);
                }
                value = value.GetType().GetProperty(part)?.GetValue(value);
            }
            try
            {
                Property.SetValue(owner, XamlLoader.ConvertTo(value, Property.PropertyType));
            }
            catch (Exception)
            {
                // a value that does not fit the target is left out, as a failed conversion is
            }
        }

        private void OnChanged(object sender, PropertyChangedEventArgs e)
        {
            Refresh();
        }
    }
}

namespace System.Windows.Input
{
    public class MouseButtonEventArgs : RoutedEventArgs
    {
    }

    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);

    public class ManipulationStartedEventArgs : RoutedEventArgs
    {
        public Point ManipulationOrigin { get; set; }
    }

    public class ManipulationCompletedEventArgs : RoutedEventArgs
    {
        public Point ManipulationOrigin { get; set; }
    }
}

namespace System.Windows.Controls
{
    public class Control : FrameworkElement
    {
    }

    public class ContentControl : Control
    {
        public object Content { get; set; }
    }

    public class UserControl : Control
    {
    }

    public class Panel : FrameworkElement
    {
    }

    public class Grid : Panel
    {
    }

    public class StackPanel : Panel
    {
    }

    public class TextBlock : FrameworkElement
    {
        /// <summary>
        /// Unset, this is null here, unlike Silverlight, where TextBlock.Text defaults to an empty
        /// string.
        /// </summary>
        public string Text { get; set; }
    }

    public class Image : FrameworkElement
    {
        public ImageSource Source { get; set; }
    }

    public class DataTemplate : DependencyObject
    {
        private readonly XElement content;
        private readonly object root;

        internal DataTemplate(XElement content, object root)
        {
            this.content = content;
            this.root = root;
        }

        /// <summary>Builds the template's elements, their events hooked to the object that loaded the XAML.</summary>
        public DependencyObject LoadContent()
        {
            return content == null ? null : (DependencyObject)XamlLoader.Create(content, root);
        }
    }

    public class ItemsControl : Control
    {
        public IEnumerable ItemsSource { get; set; }

        public DataTemplate ItemTemplate { get; set; }

        /// <summary>The items as the selection counts them.</summary>
        public virtual IList<object> Items
        {
            // Each read builds a new list from ItemsSource, so adding to or removing from the
            // returned list changes nothing, unlike Silverlight, where Items is the control's own
            // ItemCollection.
            get { return ItemsSource == null ? new List<object>() : ItemsSource.Cast<object>().ToList(); }
        }
    }

    public class ListBox : Primitives.Selector
    {
    }

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
        public SelectionChangedEventArgs(IList removedItems, IList addedItems)
        {
            RemovedItems = removedItems;
            AddedItems = addedItems;
        }

        public IList AddedItems { get; }

        public IList RemovedItems { get; }
    }

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);
}

namespace System.Windows.Controls.Primitives
{
    public class Selector : ItemsControl
    {
        private int selectedIndex = -1;

        public int SelectedIndex
        {
            get { return selectedIndex; }
            set
            {
                if (value == selectedIndex) return;
                var removed = SelectedItem;
                selectedIndex = value;
                var added = SelectedItem;
                SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(
                    removed == null ? new object[0] : new[] { removed }, added == null ? new object[0] : new[] { added }));
            }
        }

        public object SelectedItem
        {
            get
            {
                var items = Items;
                return selectedIndex >= 0 && selectedIndex < items.Count ? items[selectedIndex] : null;
            }
            set { SelectedIndex = Items.IndexOf(value); }
        }

        public event SelectionChangedEventHandler SelectionChanged;

        /// <summary>A tap on the selected item: each element of its template gets the tap, as it bubbles up.</summary>
        public override void Press()
        {
            var item = ItemTemplate?.LoadContent() as FrameworkElement;
            if (item == null || SelectedItem == null)
            {
                base.Press();
                return;
            }
            item.DataContext = SelectedItem;
            PressAll(item);
        }

        private static void PressAll(FrameworkElement element)
        {
            element.Press();
            foreach (var child in element.LogicalChildren) PressAll(child);
        }
    }

    public class Popup : FrameworkElement
    {
    }
}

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

    public class ImageSource : DependencyObject
    {
    }
}

namespace System.Windows.Media.Imaging
{
    public class BitmapSource : ImageSource
    {
        private byte[] data;

        /// <summary>
        /// The stream is copied into memory from its current position and never decoded, unlike
        /// Silverlight, which decodes the image and gives it pixel dimensions.
        /// </summary>
        public void SetSource(Stream streamSource)
        {
            var copy = new MemoryStream();
            streamSource.CopyTo(copy);
            data = copy.ToArray();
        }
    }

    public class BitmapImage : BitmapSource
    {
        public BitmapImage()
        {
        }

        public BitmapImage(Uri uriSource)
        {
            UriSource = uriSource;
        }

        public Uri UriSource { get; set; }
    }
}

namespace System.Windows.Media.Animation
{
    // The app names this namespace in its usings only.
    internal static class NamespaceHolder
    {
    }
}

namespace System.Windows.Ink
{
    // The app names this namespace in its usings only.
    internal static class NamespaceHolder
    {
    }
}

namespace System.Windows.Documents
{
    // The app names this namespace in its usings only.
    internal static class NamespaceHolder
    {
    }
}

namespace LazyListBox
{
    public class LazyListBox : System.Windows.Controls.ListBox
    {
    }
}
