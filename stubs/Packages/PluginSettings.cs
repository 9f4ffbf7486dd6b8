// Stand-in for Xam.Plugins.Settings (not served by NuGet): CrossSettings keeps its values in a
// settings file in the app's data folder, with only the members the project calls.
using System;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        bool GetValueOrDefault(string key, bool defaultValue);
        string GetValueOrDefault(string key, string defaultValue);
        bool AddOrUpdateValue(string key, bool value);
        bool AddOrUpdateValue(string key, string value);
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        public static ISettings Current { get; } = new FileSettings();

        private class FileSettings : ISettings
        {
            private readonly Stubs.KeyValueFile _file = new Stubs.KeyValueFile("settings.json");

            private string Get(string key) => _file.Get(key);

            private bool Set(string key, string value)
            {
                _file.Set(key, value);
                return true;
            }

            public bool GetValueOrDefault(string key, bool defaultValue) => bool.TryParse(Get(key), out var value) ? value : defaultValue;

            public string GetValueOrDefault(string key, string defaultValue) => Get(key) ?? defaultValue;

            public bool AddOrUpdateValue(string key, bool value) => Set(key, value.ToString());

            public bool AddOrUpdateValue(string key, string value) => Set(key, value);
        }
    }
}
