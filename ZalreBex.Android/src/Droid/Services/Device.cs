/*
 * Answers device questions from Android's Build values, display metrics and resources, and lists
 * and sets the locale for both Java and .NET.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Android.OS;
using MiriTro.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Locale = Java.Util.Locale;

[assembly: Dependency(typeof(ZalreBex.Droid.Services.Device))]
namespace ZalreBex.Droid.Services
{
    /// <summary>
    /// The device the app runs on, as Android describes it.
    /// </summary>
    public class Device : IDevice
    {
        public string Name => Build.Model;
        public string Manufacturer => Build.Manufacturer;
        public string HardwareVersion => Build.Hardware;
        public string FirmwareVersion => Build.VERSION.Release;
        public string Brand => Build.Brand;
#pragma warning disable CS0618
        public bool IsTime12 => !Android.Text.Format.DateFormat.Is24HourFormat(Forms.Context);
        public double Scaling => Forms.Context.Resources.DisplayMetrics.Density;

        /// <summary>
        /// In device-independent units; 0 when the system declares no navigation bar.
        /// </summary>
        public double GetNavigationBarHeight()
        {
            var resources = Forms.Context.Resources;
            var id = resources.GetIdentifier("navigation_bar_height", "dimen", "android");
            // Divides pixels by density to get device-independent units: 144 px at density 3 gives
            // 48.
            return id > 0 ? resources.GetDimensionPixelSize(id) / Scaling : 0;
        }
#pragma warning restore CS0618

        public bool HasRenderer(VisualElement element) => element?.GetRenderer() != null;

        public DeviceLocaleInfo GetCurrentDeviceLocale() => new DeviceLocaleInfo(Locale.Default.ToString());

        public IEnumerable<DeviceLocaleInfo> GetAvailableDeviceLocales() =>
            Locale.GetAvailableLocales().Select(l => new DeviceLocaleInfo(l.ToString())).Where(l => !l.IsEmpty);

        /// <summary>
        /// Makes the locale the app's own: Java's default locale and .NET's culture follow it.
        /// </summary>
        public void SetDeviceLocale(DeviceLocaleInfo deviceCulture)
        {
            // Java's locale is set even when .NET has no culture for the name; in that case the
            // catch leaves the .NET cultures unchanged, so the two can differ.
            Locale.Default = new Locale(deviceCulture.LanguageCode, deviceCulture.CountryCode);
            try
            {
                var culture = new CultureInfo(deviceCulture.ToString());
                // These defaults apply to threads that have not set a culture of their own.
                CultureInfo.DefaultThreadCurrentCulture = culture;
                CultureInfo.DefaultThreadCurrentUICulture = culture;
            }
            catch (CultureNotFoundException)
            {
            }
        }
    }
}
