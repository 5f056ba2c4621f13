// Stand-in for the phone's shell services (Microsoft.Phone.Shell, .Scheduler, .BackgroundTransfer): the app's
// lifetime events raised on the host's word, the primary start tile (updates are printed), the application bar,
// the scheduled action registry and the agent base class the host runs, and background transfers that download
// into the isolated store.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Threading.Tasks;

namespace Microsoft.Phone.Shell
{
    public class LaunchingEventArgs : EventArgs
    {
    }

    public class ClosingEventArgs : EventArgs
    {
    }

    public class DeactivatedEventArgs : EventArgs
    {
    }

    public class ActivatedEventArgs : EventArgs
    {
        public ActivatedEventArgs(bool isApplicationInstancePreserved)
        {
            IsApplicationInstancePreserved = isApplicationInstancePreserved;
        }

        public bool IsApplicationInstancePreserved { get; }
    }

    public class PhoneApplicationService
    {
        public PhoneApplicationService()
        {
            Current = this;
        }

        public static PhoneApplicationService Current { get; private set; }

        public event EventHandler<LaunchingEventArgs> Launching;

        public event EventHandler<ClosingEventArgs> Closing;

        public event EventHandler<ActivatedEventArgs> Activated;

        public event EventHandler<DeactivatedEventArgs> Deactivated;

        /// <summary>Host-facing: raise the lifetime events.</summary>
        public void RaiseLaunching()
        {
            Launching?.Invoke(this, new LaunchingEventArgs());
        }

        public void RaiseClosing()
        {
            Closing?.Invoke(this, new ClosingEventArgs());
        }

        public void RaiseDeactivated()
        {
            Deactivated?.Invoke(this, new DeactivatedEventArgs());
        }

        public void RaiseActivated(bool isApplicationInstancePreserved)
        {
            Activated?.Invoke(this, new ActivatedEventArgs(isApplicationInstancePreserved));
        }
    }

    public abstract class ShellTileData
    {
        public string Title { get; set; }

        public Uri BackgroundImage { get; set; }

        public string BackTitle { get; set; }

        public Uri BackBackgroundImage { get; set; }

        public string BackContent { get; set; }
    }

    public class StandardTileData : ShellTileData
    {
        public int? Count { get; set; }
    }

    public sealed class ShellTile
    {
        private static readonly ShellTile[] tiles = { new ShellTile() };

        public static IEnumerable<ShellTile> ActiveTiles
        {
            get { return tiles; }
        }

        public void Update(ShellTileData data)
        {
            // Nothing is kept, so a later Update does not build on earlier values the way the
            // phone does, where the properties left unset keep their former values.
            Console.WriteLine("[tile] " + data.Title + " | back: " + data.BackTitle + " | " + data.BackContent);
        }
    }

    public interface IApplicationBar
    {
        bool IsVisible { get; set; }

        IList Buttons { get; }
    }

    public class ApplicationBar : IApplicationBar
    {
        /// <summary>
        /// This defaults to false here, unlike the phone's ApplicationBar, which starts visible.
        /// </summary>
        public bool IsVisible { get; set; }

        /// <summary>
        /// No limit is enforced, unlike the phone's bar, which throws when more than four buttons
        /// are added.
        /// </summary>
        public IList Buttons { get; } = new List<object>();
    }

    public class ApplicationBarIconButton
    {
        public Uri IconUri { get; set; }

        public string Text { get; set; }

        public event EventHandler Click;

        /// <summary>Host-facing: a tap on the button.</summary>
        public void Press()
        {
            Click?.Invoke(this, EventArgs.Empty);
        }
    }
}

namespace Microsoft.Phone.Scheduler
{
    public abstract class ScheduledAction
    {
        protected ScheduledAction(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public abstract class ScheduledTask : ScheduledAction
    {
        protected ScheduledTask(string name) : base(name)
        {
        }

        public string Description { get; set; }
    }

    public sealed class PeriodicTask : ScheduledTask
    {
        public PeriodicTask(string name) : base(name)
        {
        }
    }

    public static class ScheduledActionService
    {
        private static readonly Dictionary<string, ScheduledAction> actions = new Dictionary<string, ScheduledAction>();

        public static ScheduledAction Find(string name)
        {
            lock (actions) return actions.TryGetValue(name, out var action) ? action : null;
        }

        public static void Add(ScheduledAction action)
        {
            lock (actions)
            {
                if (actions.ContainsKey(action.Name)) throw new InvalidOperationException("BNS Error: The action is already added");
                // Description is not checked here; the phone's Add refuses a PeriodicTask whose
                // Description is not set.
                actions[action.Name] = action;
            }
        }

        public static void Remove(string name)
        {
            lock (actions)
            {
                if (!actions.Remove(name)) throw new InvalidOperationException("BNS Error: The action does not exist");
            }
        }

        public static IEnumerable<T> GetActions<T>() where T : ScheduledAction
        {
            lock (actions) return actions.Values.OfType<T>().ToList();
        }
    }

    public abstract class BackgroundAgent
    {
        /// <summary>Host-facing: told when the agent calls NotifyComplete.</summary>
        public event EventHandler Completed;

        protected void NotifyComplete()
        {
            Completed?.Invoke(this, EventArgs.Empty);
        }
    }

    public abstract class ScheduledTaskAgent : BackgroundAgent
    {
        protected virtual void OnInvoke(ScheduledTask task)
        {
        }

        /// <summary>Host-facing: run the agent once for the task.</summary>
        public void Invoke(ScheduledTask task)
        {
            OnInvoke(task);
        }
    }
}

namespace Microsoft.Phone.BackgroundTransfer
{
    public enum TransferStatus
    {
        None,
        Transferring,
        Completed
    }

    public enum TransferPreferences
    {
        None = 0,
        AllowBattery = 2
    }

    public class BackgroundTransferEventArgs : EventArgs
    {
        public BackgroundTransferEventArgs(BackgroundTransferRequest request)
        {
            Request = request;
        }

        public BackgroundTransferRequest Request { get; }
    }

    public sealed class BackgroundTransferRequest
    {
        public BackgroundTransferRequest(Uri requestUri)
        {
            RequestUri = requestUri;
        }

        public Uri RequestUri { get; }

        public string Method { get; set; }

        public Uri DownloadLocation { get; set; }

        public TransferPreferences TransferPreferences { get; set; }

        public TransferStatus TransferStatus { get; internal set; }

        public Exception TransferError { get; internal set; }

        public event EventHandler<BackgroundTransferEventArgs> TransferStatusChanged;

        internal void RaiseStatusChanged()
        {
            TransferStatusChanged?.Invoke(this, new BackgroundTransferEventArgs(this));
        }
    }

    public static class BackgroundTransferService
    {
        /// <summary>Downloads the request's URI into the isolated store at DownloadLocation, then reports Completed
        /// (with TransferError set when it failed), as the phone does.</summary>
        public static void Add(BackgroundTransferRequest request)
        {
            request.TransferStatus = TransferStatus.Transferring;
            Task.Run(async () =>
            {
                try
                {
                    byte[] data;
                    using (var client = System.Net.PhoneHttp.Create())
                        data = await client.GetByteArrayAsync(request.RequestUri);
                    // Any store path is accepted, unlike the phone, which takes downloads only
                    // under /shared/transfers.
                    string path = request.DownloadLocation.OriginalString.TrimStart('/');
                    var store = IsolatedStorageFile.GetUserStoreForApplication();
                    string folder = Path.GetDirectoryName(path);
                    if (!string.IsNullOrEmpty(folder)) store.CreateDirectory(folder);
                    using (var file = store.CreateFile(path)) file.Write(data, 0, data.Length);
                }
                catch (Exception e)
                {
                    request.TransferError = e;
                }
                request.TransferStatus = TransferStatus.Completed;
                request.RaiseStatusChanged();
            });
        }

        /// <summary>
        /// This does nothing, so a download that is under way still finishes and reports Completed,
        /// unlike the phone, where Remove cancels the transfer.
        /// </summary>
        public static void Remove(BackgroundTransferRequest request)
        {
        }
    }
}

namespace Microsoft.Phone.Tasks
{
    // The app names this namespace in its usings only.
    internal static class NamespaceHolder
    {
    }
}

namespace Microsoft.Phone.Marketplace
{
    // The app names this namespace in its usings only.
    internal static class NamespaceHolder
    {
    }
}
