// Stand-in for Xamarin.Forms.Platform.Android's platform services: Device.PlatformServices on the main loop,
// the system resources, the device info and a ticker that lets animations finish at once (nothing is drawn).
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

[assembly: Xamarin.Forms.Dependency(typeof(Xamarin.Forms.Platform.Android.SystemResourcesProvider))]

namespace Xamarin.Forms.Platform.Android
{
    class PlatformServices : IPlatformServices
    {
        readonly Assembly[] _assemblies;

        public PlatformServices(Assembly[] assemblies)
        {
            _assemblies = assemblies;
        }

        public bool IsInvokeRequired => Thread.CurrentThread != MainLoop.MainThread;

        /// <summary>
        /// The theme is always light here; Android reports dark when the system's night mode is on.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action)
        {
            MainLoop.Post(action);
        }

        public Ticker CreateTicker()
        {
            return new NoAnimationTicker();
        }

        public Assembly[] GetAssemblies()
        {
            return _assemblies;
        }

        public string GetHash(string input)
        {
            using (var md5 = MD5.Create())
            {
                var hash = new StringBuilder();
                foreach (byte b in md5.ComputeHash(Encoding.UTF8.GetBytes(input)))
                {
                    hash.Append(b.ToString("x2"));
                }
                return hash.ToString();
            }
        }

        public string GetMD5Hash(string input)
        {
            return GetHash(input);
        }

        public Color GetNamedColor(string name)
        {
            return Color.Default;
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro:
                    return 10;
                case NamedSize.Small:
                    return 14;
                case NamedSize.Medium:
                    return 18;
                case NamedSize.Large:
                    return 22;
                case NamedSize.Title:
                    return 24;
                case NamedSize.Caption:
                    return 12;
                default:
                    return 16;
            }
        }

        /// <summary>
        /// Every view measures as zero here; on Android the view's renderer measures the native
        /// control.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            return new SizeRequest(new Size(0, 0));
        }

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            return new HttpClient().GetStreamAsync(uri);
        }

        public IIsolatedStorageFile GetUserStoreForApplication()
        {
            throw new NotSupportedException("no isolated storage in the Android stand-in");
        }

        public void OpenUriAction(Uri uri)
        {
            TextScreen.Outside("[open] " + uri);
        }

        public void QuitApplication()
        {
            MainLoop.Quit();
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            MainLoop.StartTimer(interval, callback);
        }
    }

    // Animations finish at once when the system has them off.
    class NoAnimationTicker : Ticker
    {
        public override bool SystemEnabled => false;

        protected override void DisableTimer()
        {
        }

        protected override void EnableTimer()
        {
        }
    }

    class SystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            return new ResourceDictionary();
        }
    }

    class PhoneInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(1080, 1920);

        public override Size ScaledScreenSize => new Size(360, 640);

        public override double ScalingFactor => 3;
    }
}
