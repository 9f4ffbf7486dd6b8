// Shared by the package stand-ins that keep values on the device: a JSON file of string values in
// the app's data folder, read and written whole under a lock.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace Stubs
{
    internal class KeyValueFile
    {
        private readonly string _name;

        public KeyValueFile(string name) => _name = name;

        private string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), _name);

        private Dictionary<string, string> Load() => File.Exists(FilePath)
            ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath))
            : new Dictionary<string, string>();

        public string Get(string key)
        {
            lock (this)
                return Load().TryGetValue(key, out var value) ? value : null;
        }

        public void Set(string key, string value)
        {
            lock (this)
            {
                var values = Load();
                values[key] = value;
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
            }
        }
    }
}
