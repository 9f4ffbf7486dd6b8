// Stand-in for Xam.Plugins.Settings (not served by NuGet): CrossSettings keeps its values in a
// settings file in the app's data folder, with only the members the project calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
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
            private readonly object _lock = new object();

            private static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "settings.json");

            private Dictionary<string, string> Load()
            {
                return File.Exists(FilePath)
                    ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath))
                    : new Dictionary<string, string>();
            }

            private string Get(string key)
            {
                lock (_lock)
                    return Load().TryGetValue(key, out var value) ? value : null;
            }

            private bool Set(string key, string value)
            {
                lock (_lock)
                {
                    var values = Load();
                    values[key] = value;
                    Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                    File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
                    return true;
                }
            }

            public bool GetValueOrDefault(string key, bool defaultValue) => bool.TryParse(Get(key), out var value) ? value : defaultValue;

            public string GetValueOrDefault(string key, string defaultValue) => Get(key) ?? defaultValue;

            public bool AddOrUpdateValue(string key, bool value) => Set(key, value.ToString());

            public bool AddOrUpdateValue(string key, string value) => Set(key, value);
        }
    }
}
