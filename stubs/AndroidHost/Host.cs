// Plays Android's part for the app, and no more: reads the app's manifest, gives the app its data
// folder and device profile, creates the application and the launcher activity, runs their
// lifecycle on the UI thread, delivers what a user and the devices do (Execute) and prints the
// screen once the UI thread is idle (Screen.cs).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Activity = Android.App.Activity;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Stubs.Devices;
using Xamarin.Forms.Platform.Android;

namespace Stubs.AndroidHost
{
    public sealed partial class Host : IDisposable, IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
    {
        /// <summary>
        /// Launches the app from AndroidManifest.xml. Start fills AndroidSystem with the package,
        /// version, provider authorities and the device's maker, and finds the application class,
        /// the launcher activity and the messaging service by their Java names. It then creates the
        /// application on the UI thread and walks the activity through create, start and resume,
        /// calling the registered lifecycle callbacks after each step. The diagnostic listener
        /// subscriptions count outgoing HTTP requests. WaitIdle treats the app as idle only once
        /// the UI thread is free and that count is zero for the Settle time, or once MaxWait runs
        /// out. Later input, such as keys, scans, pushes and links, also goes through the UI
        /// thread.
        /// </summary>
        private static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";

        private readonly string _dataDir;
        private readonly string _device;
        private readonly XElement _manifest;
        private readonly List<IDisposable> _subscriptions = new();
        private int _httpRequests;
        private Android.App.Application _application;
        private Activity _activity;
        private Type _messagingService;

        /// <summary>The quiet time after which the UI thread counts as idle: longer than the app's 250 ms progress delay.</summary>
        public TimeSpan Settle { get; set; } = TimeSpan.FromMilliseconds(350);

        /// <summary>The longest wait for the app to become idle before the screen is printed anyway.</summary>
        public TimeSpan MaxWait { get; set; } = TimeSpan.FromSeconds(30);

        public bool Ended { get; private set; }

        /// <summary>The extras of the intent that launches the activity, as a tapped notification gives them.</summary>
        private readonly Dictionary<string, string> _launchExtras;

        public Host(string dataDir, string device = "none", Dictionary<string, string> launchExtras = null)
        {
            _dataDir = Path.GetFullPath(dataDir);
            _device = device;
            _launchExtras = launchExtras ?? new();
            _manifest = XElement.Load(Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml"));
        }

        /// <summary>Installs and launches the app as Android does, and returns the first screen.</summary>
        public string Start()
        {
            Directory.CreateDirectory(Path.Combine(_dataDir, "Documents"));
            Environment.SetEnvironmentVariable("HOME", _dataDir);
            AndroidSystem.DataDir = _dataDir;
            AndroidSystem.PackageName = (string)_manifest.Attribute("package");
            AndroidSystem.VersionName = (string)_manifest.Attribute(AndroidNs + "versionName");
            foreach (var authority in _manifest.Descendants("provider").Select(p => (string)p.Attribute(AndroidNs + "authorities")))
                AndroidSystem.FileProviderAuthorities.Add(authority);
            (AndroidSystem.Manufacturer, AndroidSystem.Brand) = _device switch
            {
                "alien" => ("Alien", "Alien"),
                "zebra" => ("Zebra Technologies", "Zebra"),
                "none" => ("Google", "google"),
                _ => throw new ArgumentException($"Unknown device {_device}: alien, zebra or none")
            };

            var application = _manifest.Element("application");
            var launcher = application.Elements("activity").First(a => a.Descendants("category").Any(c => (string)c.Attribute(AndroidNs + "name") == "android.intent.category.LAUNCHER"));
            var applicationType = JavaType((string)application.Attribute(AndroidNs + "name"));
            var activityType = JavaType((string)launcher.Attribute(AndroidNs + "name"));
            _messagingService = application.Elements("service")
                .Where(s => s.Descendants("action").Any(a => (string)a.Attribute(AndroidNs + "name") == "com.google.firebase.MESSAGING_EVENT"))
                .Select(s => JavaType((string)s.Attribute(AndroidNs + "name"))).FirstOrDefault();
            UseResources(activityType.Assembly, activityType.Namespace + ".Resource");

            _subscriptions.Add(DiagnosticListener.AllListeners.Subscribe(this));
            Android.App.Activity.PermissionsRequested += (activity, permissions, requestCode) =>
                _permissionRequests.Add((activity, permissions, requestCode));
            Android.App.Activity.ActivityForResultStarted += (activity, intent, requestCode) =>
                _resultRequests.Add((activity, intent, requestCode));
            UiThread.UnhandledException += ex => _output.Add("crash: " + ex);
            UiThread.Frame = Frame;
            UiThread.Start();

            UiThread.Run(() =>
            {
                _application = (Android.App.Application)Activator.CreateInstance(applicationType, new object[] { JavaVM.Jvm.StableHandle(new object()), JniHandleOwnership.DoNotTransfer });
                Android.App.Application.Context = _application;
                _application.OnCreate();

                _activity = (Activity)Activator.CreateInstance(activityType);
                _activity.Application = _application;
                // Android launches the launcher activity with the LAUNCHER category as well as the
                // MAIN action; this intent carries only the action.
                _activity.Intent = new Intent("android.intent.action.MAIN");
                // Extras are only strings here, whereas an Android intent can carry other value
                // types too.
                foreach (var (key, value) in _launchExtras)
                    _activity.Intent.PutExtra(key, value);
                Activity.Lifecycle.Create(_activity, null);
                Each(c => c.OnActivityCreated(_activity, null));
                Activity.Lifecycle.Start(_activity);
                Each(c => c.OnActivityStarted(_activity));
                Activity.Lifecycle.Resume(_activity);
                Each(c => c.OnActivityResumed(_activity));
            });
            return Screen();
        }

        private void Each(Action<Android.App.Application.IActivityLifecycleCallbacks> call)
        {
            foreach (var callback in _application.LifecycleCallbacks.ToArray())
                call(callback);
        }

        /// <summary>The classes of the installed app's assemblies (those built against Mono.Android), read once.</summary>
        private static readonly Lazy<Type[]> AppTypes = new(() => Directory.GetFiles(AppContext.BaseDirectory, "*.dll")
            .Select(f => Assembly.Load(AssemblyName.GetAssemblyName(f)))
            .Where(a => a.GetReferencedAssemblies().Any(r => r.Name == "Mono.Android"))
            .SelectMany(a => a.GetTypes()).ToArray());

        /// <summary>The C# class of a Java class name, as the lower-case package naming gives it.</summary>
        private static Type JavaType(string javaName)
        {
            var dot = javaName.LastIndexOf('.');
            var (package, name) = (javaName.Substring(0, dot), javaName.Substring(dot + 1));
            return AppTypes.Value.First(t => t.Name == name && string.Equals(t.Namespace, package, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The app's resources: the files under res/ and the ids aapt gave them.</summary>
        private static void UseResources(Assembly assembly, string resourceClass)
        {
            var ids = assembly.GetType(resourceClass, true).GetNestedTypes()
                .SelectMany(t => t.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.IsLiteral)
                    .Select(f => (Name: char.ToLowerInvariant(t.Name[0]) + t.Name.Substring(1) + "/" + f.Name, Id: (int)f.GetRawConstantValue())))
                .ToList();
            AndroidSystem.ResourceDir = Path.Combine(AppContext.BaseDirectory, "res");
            AndroidSystem.ResourceName = id => ids.Where(i => i.Id == id).Select(i => i.Name).FirstOrDefault();
            AndroidSystem.ResourceId = name => ids.Where(i => string.Equals(i.Name, name, StringComparison.OrdinalIgnoreCase)).Select(i => i.Id).FirstOrDefault();
        }

        /// <summary>Waits until the UI thread has had nothing to do, and no request was out, for the settle time.</summary>
        private void WaitIdle()
        {
            var deadline = DateTime.UtcNow + MaxWait;
            var quietSince = DateTime.UtcNow;
            while (DateTime.UtcNow < deadline)
            {
                if (UiThread.IsBusy || Volatile.Read(ref _httpRequests) > 0)
                    quietSince = DateTime.UtcNow;
                else if (DateTime.UtcNow - quietSince >= Settle)
                    return;
                Thread.Sleep(10);
            }
        }

        void IObserver<DiagnosticListener>.OnNext(DiagnosticListener listener)
        {
            if (listener.Name == "HttpHandlerDiagnosticListener")
                _subscriptions.Add(listener.Subscribe(this, name => name.StartsWith("System.Net.Http.HttpRequestOut")));
        }

        void IObserver<KeyValuePair<string, object>>.OnNext(KeyValuePair<string, object> value)
        {
            if (value.Key == "System.Net.Http.HttpRequestOut.Start")
                Interlocked.Increment(ref _httpRequests);
            else if (value.Key == "System.Net.Http.HttpRequestOut.Stop")
                Interlocked.Decrement(ref _httpRequests);
        }

        void IObserver<DiagnosticListener>.OnCompleted()
        {
        }

        void IObserver<DiagnosticListener>.OnError(Exception error)
        {
        }

        void IObserver<KeyValuePair<string, object>>.OnCompleted()
        {
        }

        void IObserver<KeyValuePair<string, object>>.OnError(Exception error)
        {
        }

        public void Dispose()
        {
            foreach (var subscription in _subscriptions)
                subscription.Dispose();
        }

        private void Lifecycle(string step)
        {
            UiThread.Run(() =>
            {
                if (step == "pause")
                {
                    // Pausing stops at onPause: the activity is never stopped, unlike Android,
                    // which calls onStop once the activity is no longer visible.
                    Activity.Lifecycle.Pause(_activity);
                    Each(c => c.OnActivityPaused(_activity));
                    ActivityManager.ProcessImportance = Importance.Cached;
                }
                else
                {
                    ActivityManager.ProcessImportance = Importance.Foreground;
                    Activity.Lifecycle.Resume(_activity);
                    Each(c => c.OnActivityResumed(_activity));
                }
            });
        }

        private void Key(string key, string action)
        {
            var code = Enum.TryParse<Keycode>(key, true, out var named) ? named : (Keycode)int.Parse(key, CultureInfo.InvariantCulture);
            UiThread.Run(() =>
            {
                if (action == "down")
                    _activity.OnKeyDown(code, new KeyEvent(code, 0));
                else
                    _activity.OnKeyUp(code, new KeyEvent(code, 0));
            });
        }

        private void Scan(string code)
        {
            switch (_device)
            {
                case "alien":
                    AlienDevice.Barcode(code);
                    break;
                case "zebra":
                    ZebraDevice.Barcode(code);
                    break;
                default:
                    throw new InvalidOperationException("This device has no barcode imager; the camera scans with `camera FILE`");
            }
        }

        private void Rfid(string epc, double rssi)
        {
            switch (_device)
            {
                case "alien":
                    AlienDevice.Tag(epc, rssi);
                    break;
                case "zebra":
                    ZebraDevice.Tag(epc, rssi);
                    break;
                default:
                    throw new InvalidOperationException("This device has no RFID reader");
            }
        }

        /// <summary>A push message from the messaging service: title and body are its notification, the rest its data.</summary>
        private void Push(Dictionary<string, string> values)
        {
            values.Remove("title", out var title);
            values.Remove("body", out var body);
            UiThread.Run(() => Firebase.Messaging.FirebaseMessagingService.Deliver(_messagingService, values, title, body));
        }

        /// <summary>A tap on the oldest notification in the tray opens the activity again with its intent.</summary>
        private void TapNotification()
        {
            if (!AndroidSystem.Notifications.TryDequeue(out var notification))
                throw new InvalidOperationException("The notification tray is empty");
            OpenAgain(notification.Intent);
        }

        private void Link(string url) => OpenAgain(new Intent(Intent.ActionView, Android.Net.Uri.Parse(url)));

        /// <summary>An intent opens the running activity again, as singleTask does: paused, new intent, resumed.</summary>
        private void OpenAgain(Intent intent)
        {
            Lifecycle("pause");
            UiThread.Run(() => Activity.Lifecycle.NewIntent(_activity, intent));
            Lifecycle("resume");
        }
    }
}
