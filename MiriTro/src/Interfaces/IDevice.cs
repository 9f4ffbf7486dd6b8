/*
 * Device contract with read-only identity strings, clock and scaling facts, a renderer check for
 * Xamarin.Forms elements, and ways to get, list and set the device locale.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace MiriTro.Interfaces
{
    public interface IDevice
    {
        string Name { get; }
        string Manufacturer { get; }
        string HardwareVersion { get; }
        string FirmwareVersion { get; }
        string Brand { get; }
        bool IsTime12 { get; }
        double Scaling { get; }

        double GetNavigationBarHeight();

        bool HasRenderer(VisualElement element);

        DeviceLocaleInfo GetCurrentDeviceLocale();
        IEnumerable<DeviceLocaleInfo> GetAvailableDeviceLocales();
        void SetDeviceLocale(DeviceLocaleInfo deviceCulture);
    }
}
