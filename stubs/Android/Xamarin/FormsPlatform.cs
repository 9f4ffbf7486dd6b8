// Stand-in for Xamarin.Forms.Platform.Android's start-up: Forms.Init gives Xamarin.Forms its
// platform services (a UI thread that runs queued work in order, timers, the app's assemblies for
// DependencyService and the renderer registrar, text measuring for layout), and
// FormsAppCompatActivity loads the application, shows its pages and takes its dialogs.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportCellAttribute : HandlerAttribute
    {
        public ExportCellAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportImageSourceHandlerAttribute : HandlerAttribute
    {
        public ExportImageSourceHandlerAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }

    public static class Forms
    {
        [Obsolete("Context is obsolete as of version 2.5. Please use a local context instead.")]
        public static Context Context { get; private set; }

        public static bool IsInitialized { get; private set; }

        public static void SetFlags(params string[] flags) => Device.SetFlags(flags);

        public static void Init(Context activity, Bundle bundle)
        {
#pragma warning disable CS0618
            Context = activity;
#pragma warning restore CS0618
            if (IsInitialized)
                return;
            Device.PlatformServices = new Platform.Android.AndroidPlatformServices();
            Device.Info = new Platform.Android.AndroidDeviceInfo();
            // Always Phone; Xamarin.Forms on Android picks Tablet when the screen's smallest width
            // is 600 dp or more, so tablet-only layouts never run here.
            Device.SetIdiom(TargetIdiom.Phone);
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute), typeof(ExportCellAttribute), typeof(ExportImageSourceHandlerAttribute) });
            DependencyService.Register<ISystemResourcesProvider, Platform.Android.SystemResourcesProvider>();
            IsInitialized = true;
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// The app's UI thread: one thread that runs queued work in order, with a synchronization
    /// context so that awaits on it come back to it, as Android's main looper does.
    /// </summary>
    public static class UiThread
    {
        private static readonly BlockingCollection<Action> _queue = new();
        private static Thread _thread;
        private static int _busy;

        public static bool IsCurrent => Thread.CurrentThread == _thread;

        /// <summary>True while work is queued or running.</summary>
        public static bool IsBusy => _queue.Count > 0 || Volatile.Read(ref _busy) > 0;

        /// <summary>Failures that escaped the app's code on the UI thread.</summary>
        public static event Action<Exception> UnhandledException;

        public static void Start()
        {
            if (_thread != null)
                return;
            _thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            _thread.Start();
        }

        public static void Post(Action action)
        {
            Interlocked.Increment(ref _busy);
            _queue.Add(() =>
            {
                try
                {
                    action();
                }
                finally
                {
                    Interlocked.Decrement(ref _busy);
                }
            });
        }

        /// <summary>Runs the function on the UI thread and waits for it.</summary>
        public static T Run<T>(Func<T> function)
        {
            if (IsCurrent)
                return function();
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(() =>
            {
                try
                {
                    done.SetResult(function());
                }
                catch (Exception ex)
                {
                    done.SetException(ex);
                }
            });
            return done.Task.GetAwaiter().GetResult();
        }

        public static void Run(Action action) => Run<object>(() => { action(); return null; });

        /// <summary>Runs each time the queued work is done, as Android lays out and draws a frame after the work of a loop pass.</summary>
        public static Action Frame { get; set; }

        private static void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new UiSynchronizationContext());
            foreach (var action in _queue.GetConsumingEnumerable())
            {
                Execute(action);
                if (_queue.Count == 0 && Frame is { } frame)
                {
                    Interlocked.Increment(ref _busy);
                    Execute(frame);
                    Interlocked.Decrement(ref _busy);
                }
            }
        }

        private static void Execute(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                UnhandledException?.Invoke(ex);
            }
        }

        private class UiSynchronizationContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => UiThread.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state) => Run(() => d(state));

            public override SynchronizationContext CreateCopy() => this;
        }
    }

    internal class AndroidPlatformServices : IPlatformServices
    {
        private Assembly[] _assemblies;

        public bool IsInvokeRequired => !UiThread.IsCurrent;

        /// <summary>
        /// Fixed at Light, where the real service reads the device's night mode, so dark-theme
        /// resources are never chosen.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => UiThread.Post(action);

        public Ticker CreateTicker() => new AndroidTicker();

        /// <summary>The app's assemblies: those loaded and those they reference, outside the framework.</summary>
        public Assembly[] GetAssemblies()
        {
            if (_assemblies != null)
                return _assemblies;
            var found = new Dictionary<string, Assembly>();
            // Unlike the real service, which returns the domain's loaded assemblies, this one also
            // loads their references and caches the list. Loaded framework assemblies stay in the
            // list, but no reference of or to one is followed, and a reference that fails to load
            // with IOException is skipped.
            var pending = new Queue<Assembly>(AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic));
            while (pending.Count > 0)
            {
                var assembly = pending.Dequeue();
                if (!found.TryAdd(assembly.GetName().Name, assembly) || IsFramework(assembly.GetName()))
                    continue;
                foreach (var reference in assembly.GetReferencedAssemblies().Where(r => !IsFramework(r) && !found.ContainsKey(r.Name)))
                {
                    try
                    {
                        pending.Enqueue(Assembly.Load(reference));
                    }
                    catch (IOException)
                    {
                    }
                }
            }
            return _assemblies = found.Values.ToArray();
        }

        private static bool IsFramework(AssemblyName name) =>
            name.Name is "mscorlib" or "netstandard" || name.Name.StartsWith("System") || name.Name.StartsWith("Microsoft.");

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10,
            NamedSize.Small => 14,
            NamedSize.Medium => 17,
            NamedSize.Large => 22,
            NamedSize.Body => 16,
            NamedSize.Caption => 12,
            NamedSize.Header => 96,
            NamedSize.Subtitle => 16,
            NamedSize.Title => 24,
            _ => 14
        };

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            using var client = new HttpClient();
            var response = await client.GetAsync(uri, cancellationToken);
            // Throws on an unsuccessful status, where the real service returns a null stream.
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsStreamAsync(cancellationToken);
        }

        /// <summary>
        /// Throws, where the real service gives the app's isolated storage.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("Isolated storage is not used by the app");

        /// <summary>
        /// Records the view intent for the host instead of starting an activity.
        /// </summary>
        public void OpenUriAction(Uri uri) => Stubs.AndroidSystem.StartedActivities.Enqueue(new Intent(Intent.ActionView).SetDataAndType(new global::Android.Net.Uri(uri.ToString()), null));

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => UiThread.Post(() =>
            {
                if (!callback())
                    timer.Dispose();
                else
                    timer.Change(interval, Timeout.InfiniteTimeSpan);
            }), null, interval, Timeout.InfiniteTimeSpan);
        }

        public void QuitApplication() => Stubs.AndroidSystem.Killed = true;

        /// <summary>
        /// The size a native view would ask for: text at about 0.55 em a character, wrapped to the
        /// width, one line of 1.3 em; controls around text get Android's touch-target height.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            var (text, fontSize, minHeight) = view switch
            {
                Label l => (l.Text ?? l.FormattedText?.ToString(), l.FontSize, 0d),
                Button b => (b.Text, b.FontSize, 48d),
                Entry e => (string.IsNullOrEmpty(e.Text) ? e.Placeholder : e.Text, e.FontSize, 48d),
                Editor e => (string.IsNullOrEmpty(e.Text) ? e.Placeholder : e.Text, e.FontSize, 48d),
                SearchBar s => (s.Text ?? s.Placeholder, s.FontSize, 48d),
                Picker p => (p.SelectedItem?.ToString() ?? p.Title, p.FontSize, 48d),
                DatePicker d => (d.Date.ToString(d.Format), d.FontSize, 48d),
                TimePicker t => (DateTime.Today.Add(t.Time).ToString(t.Format), t.FontSize, 48d),
                Switch or CheckBox => ("", 14d, 48d),
                _ => ("", 14d, 0d)
            };
            if (fontSize <= 0)
                fontSize = 14;
            var charWidth = fontSize * 0.55;
            var lineHeight = fontSize * 1.3;
            var textWidth = (text ?? "").Length * charWidth;
            var width = double.IsInfinity(widthConstraint) ? textWidth : Math.Min(textWidth, widthConstraint);
            // Estimates, where the real service measures the native view. A Label of 5 characters
            // at size 14 gives 38.5 wide and 18.2 high unconstrained; with a width constraint of
            // 20 it wraps to ceil(38.5 / 20) = 2 lines, so 20 by 36.4.
            var lines = width > 0 ? Math.Max(1, Math.Ceiling(textWidth / width)) : 1;
            var size = new Size(Math.Max(width, view is Switch or CheckBox ? 48 : 0), Math.Max(lines * lineHeight, minHeight));
            return new SizeRequest(size, size);
        }

        private class AndroidTicker : Ticker
        {
            private Timer _timer;

            protected override void EnableTimer() => _timer = new Timer(_ => UiThread.Post(() => SendSignals()), null, 16, 16);

            protected override void DisableTimer()
            {
                _timer?.Dispose();
                _timer = null;
            }
        }
    }

    /// <summary>A phone-sized portrait screen: 360 x 640 dp at 3 pixels a dp.</summary>
    internal class AndroidDeviceInfo : DeviceInfo
    {
        /// <summary>
        /// Fixed, where the real values come from the device's display metrics.
        /// </summary>
        public override Size PixelScreenSize => new Size(1080, 1920);

        public override Size ScaledScreenSize => new Size(360, 640);

        public override double ScalingFactor => 3;
    }

    internal class SystemResourcesProvider : ISystemResourcesProvider
    {
        /// <summary>
        /// Empty, where the real provider fills in the styles behind Device.Styles, so those keys
        /// are missing here.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroid(this Color color) =>
            new global::Android.Graphics.Color((int)(color.R * 255), (int)(color.G * 255), (int)(color.B * 255), (int)(color.A * 255));
    }

    public interface IImageViewHandler : IRegisterable
    {
        Task LoadImageAsync(ImageSource imagesource, global::Android.Widget.ImageView imageView, CancellationToken cancelationToken = default);
    }
}
