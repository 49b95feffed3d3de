// Stand-in for Xamarin.Forms.Platform.Android (the part of Xamarin.Forms that only runs on a phone):
// Forms.Init gives Xamarin.Forms its platform services, FormsAppCompatActivity loads the app.
// The "main thread" is the thread that called Forms.Init; work posted to it runs when its owner
// (the handheld stand-in, or a test) calls RunUntilIdle.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.Entry), typeof(Xamarin.Forms.Platform.Android.EntryRenderer))]

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public static class Forms
    {
        public static void Init(global::Android.Content.Context activity, global::Android.OS.Bundle bundle)
        {
            MainThread.Attach();
            Device.PlatformServices = new PlatformServices();
            Device.Info = new HandheldDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
        }
    }

    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        /// <summary>Nothing to draw it on: the app is Application.Current from its construction.</summary>
        public void LoadApplication(Application application)
        {
        }
    }

    /// <summary>The app's main thread: a queue of work run in order on the thread that owns it.</summary>
    public sealed class MainThread : SynchronizationContext
    {
        readonly Queue<Action> _queue = new Queue<Action>();
        Thread _thread;

        public static MainThread Instance { get; } = new MainThread();

        public bool IsCurrentThread => Thread.CurrentThread == _thread;

        /// <summary>The app still works outside the queue while it shows a loading dialog.</summary>
        static bool Busy()
        {
            return Acr.UserDialogs.UserDialogs.Open.Any(d => d.Kind == "loading");
        }

        internal static void Attach()
        {
            Instance._thread = Thread.CurrentThread;
            SetSynchronizationContext(Instance);
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            Enqueue(() => d(state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsCurrentThread)
            {
                d(state);
                return;
            }
            using (var done = new ManualResetEventSlim())
            {
                Enqueue(() => { try { d(state); } finally { done.Set(); } });
                done.Wait();
            }
        }

        public override SynchronizationContext CreateCopy()
        {
            return this;
        }

        public void Enqueue(Action action)
        {
            lock (_queue)
            {
                _queue.Enqueue(action);
                Monitor.PulseAll(_queue);
            }
        }

        /// <summary>
        /// Runs queued work on the calling (main) thread until nothing has been queued for
        /// quietMs and nothing is busy, or until maxMs have passed.
        /// </summary>
        public void RunUntilIdle(int quietMs = 250, int maxMs = 60000)
        {
            var deadline = DateTime.UtcNow.AddMilliseconds(maxMs);
            var quietSince = DateTime.UtcNow;
            while (DateTime.UtcNow < deadline)
            {
                Action next = null;
                lock (_queue)
                {
                    if (_queue.Count == 0)
                        Monitor.Wait(_queue, 20);
                    if (_queue.Count > 0)
                        next = _queue.Dequeue();
                }
                if (next != null)
                {
                    next();
                    quietSince = DateTime.UtcNow;
                }
                else if (Busy())
                {
                    quietSince = DateTime.UtcNow;
                }
                else if ((DateTime.UtcNow - quietSince).TotalMilliseconds >= quietMs)
                {
                    return;
                }
            }
        }
    }

    class PlatformServices : IPlatformServices
    {
        public bool IsInvokeRequired => !MainThread.Instance.IsCurrentThread;

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action)
        {
            MainThread.Instance.Enqueue(action);
        }

        public Ticker CreateTicker()
        {
            return new HandheldTicker();
        }

        public Assembly[] GetAssemblies()
        {
            return AppDomain.CurrentDomain.GetAssemblies();
        }

        public string GetHash(string input)
        {
            return GetMD5Hash(input);
        }

        public string GetMD5Hash(string input)
        {
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
        }

        /// <summary>Android's named text sizes, in scaled pixels.</summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name)
        {
            return Color.Default;
        }

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            throw new NotSupportedException("The handheld stand-in has no network streams.");
        }

        public IIsolatedStorageFile GetUserStoreForApplication()
        {
            throw new NotSupportedException("The handheld stand-in has no isolated storage.");
        }

        public void OpenUriAction(Uri uri)
        {
            Console.Error.WriteLine("open: " + uri);
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => MainThread.Instance.Enqueue(() =>
            {
                if (!callback())
                    timer.Dispose();
            }), null, interval, interval);
        }

        public void QuitApplication()
        {
            Environment.Exit(0);
        }

        /// <summary>Nothing is drawn, so every view asks for one line of text.</summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            return new SizeRequest(new Size(Math.Min(widthConstraint, 100), Math.Min(heightConstraint, 20)));
        }
    }

    /// <summary>Sends animation frames to the main thread about 60 times a second.</summary>
    class HandheldTicker : Ticker
    {
        Timer _timer;

        protected override void EnableTimer()
        {
            _timer = new Timer(_ => MainThread.Instance.Enqueue(() => SendSignals()), null, 16, 16);
        }

        protected override void DisableTimer()
        {
            _timer?.Dispose();
            _timer = null;
        }
    }

    /// <summary>A TC52 screen: 1080 x 1920 pixels at 2.625 pixels per unit.</summary>
    class HandheldDeviceInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(1080, 1920);

        public override Size ScaledScreenSize => new Size(1080 / ScalingFactor, 1920 / ScalingFactor);

        public override double ScalingFactor => 2.625;
    }

    class SystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            return new ResourceDictionary();
        }
    }
}
