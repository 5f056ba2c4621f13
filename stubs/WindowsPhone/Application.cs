// Stand-in for Silverlight's Application (System.Windows) as the phone has it: Current, RootVisual, Resources,
// ApplicationLifetimeObjects, UnhandledException, GetResourceStream over the embedded resources of the named
// assembly and LoadComponent over the XAML loader; also MessageBox, which prints instead of showing.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Resources;

namespace System.Windows
{
    public class Application
    {
        public Application()
        {
            Current = this;
        }

        public static Application Current { get; private set; }

        public UIElement RootVisual { get; set; }

        public ResourceDictionary Resources { get; } = new ResourceDictionary();

        public IList ApplicationLifetimeObjects { get; } = new List<object>();

        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        internal void RaiseUnhandledException(ApplicationUnhandledExceptionEventArgs e)
        {
            UnhandledException?.Invoke(this, e);
        }

        /// <summary>The embedded resource that "/Assembly;component/path" names, or null when there is none.</summary>
        public static StreamResourceInfo GetResourceStream(Uri uriResource)
        {
            var stream = OpenResource(uriResource.OriginalString);
            return stream == null ? null : new StreamResourceInfo(stream);
        }

        public static void LoadComponent(object component, Uri resourceLocator)
        {
            using (var stream = OpenResource(resourceLocator.OriginalString))
            {
                if (stream == null) throw new IOException("Resource not found: " + resourceLocator);
                XamlLoader.Load(component, stream);
            }
        }

        internal static Stream OpenResource(string locator)
        {
            string[] parts = locator.TrimStart('/').Split(new[] { ";component/" }, 2, StringSplitOptions.None);
            if (parts.Length != 2) return null;
            var assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == parts[0])
                           ?? Assembly.Load(parts[0]);
            return OpenResource(assembly, parts[1]);
        }

        internal static Stream OpenResource(Assembly assembly, string path)
        {
            string name = assembly.GetManifestResourceNames()
                .FirstOrDefault(n => string.Equals(n.Replace('\\', '/'), path.TrimStart('/'), StringComparison.OrdinalIgnoreCase));
            return name == null ? null : assembly.GetManifestResourceStream(name);
        }
    }

    public class ResourceDictionary : Dictionary<object, object>
    {
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception ex, bool handled)
        {
            ExceptionObject = ex;
            Handled = handled;
        }

        public Exception ExceptionObject { get; set; }

        public bool Handled { get; set; }
    }

    public enum MessageBoxButton
    {
        OK,
        OKCancel
    }

    public enum MessageBoxResult
    {
        OK,
        Cancel
    }

    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            // Prints instead of showing a dialog and always returns OK, even for OKCancel; the
            // phone's MessageBox waits and returns what the user chose.
            Console.WriteLine("[message box] " + caption + " " + messageBoxText);
            return MessageBoxResult.OK;
        }
    }
}

namespace System.Windows.Resources
{
    public class StreamResourceInfo
    {
        public StreamResourceInfo(IO.Stream stream)
        {
            Stream = stream;
        }

        public IO.Stream Stream { get; }
    }
}
