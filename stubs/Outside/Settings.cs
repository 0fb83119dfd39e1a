// Stand-in for Cheesebaron's MvvmCross settings plugin: typed key/value settings kept in one JSON file,
// written on every change. The roaming flag selects the same store.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Cheesebaron.MvxPlugins.Settings.Interfaces
{
    public interface ISettings
    {
        T GetValue<T>(string key, T defaultValue = default, bool roaming = false);

        bool AddOrUpdateValue<T>(string key, T value, bool roaming = false);
    }
}

namespace Cheesebaron.MvxPlugins.Settings
{
    using Cheesebaron.MvxPlugins.Settings.Interfaces;

    /// <summary>
    /// Values are kept in memory and written to this one JSON file, whereas the real plugin keeps
    /// them in the platform's own preference store (SharedPreferences on Android, NSUserDefaults on
    /// iOS).
    /// </summary>
    public class JsonFileSettings : ISettings
    {
        private readonly object _lock = new object();
        private readonly string _path;
        private readonly Dictionary<string, JToken> _values = new Dictionary<string, JToken>();

        /// <summary>Settings kept in the JSON file at path (read now if it exists).</summary>
        public JsonFileSettings(string path)
        {
            _path = Path.GetFullPath(path ?? throw new ArgumentNullException(nameof(path)));
            if (File.Exists(_path))
            {
                try
                {
                    foreach (var property in JObject.Parse(File.ReadAllText(_path)).Properties())
                    {
                        _values[property.Name] = property.Value;
                    }
                }
                catch (JsonException)
                {
                    // An unreadable file counts as empty settings; the next write replaces it.
                }
            }
        }

        public T GetValue<T>(string key, T defaultValue = default, bool roaming = false)
        {
            lock (_lock)
            {
                if (!_values.TryGetValue(key, out var token))
                {
                    return defaultValue;
                }
                try
                {
                    return token.ToObject<T>();
                }
                catch (Exception e) when (e is JsonException || e is ArgumentException || e is FormatException || e is InvalidCastException)
                {
                    return defaultValue;
                }
            }
        }

        public bool AddOrUpdateValue<T>(string key, T value, bool roaming = false)
        {
            lock (_lock)
            {
                _values[key] = value == null ? JValue.CreateNull() : JToken.FromObject(value);
                try
                {
                    var folder = Path.GetDirectoryName(_path);
                    if (!string.IsNullOrEmpty(folder))
                    {
                        Directory.CreateDirectory(folder);
                    }
                    var temporary = _path + ".tmp";
                    File.WriteAllText(temporary, new JObject(ToProperties()).ToString(Formatting.Indented));
                    if (File.Exists(_path))
                    {
                        File.Replace(temporary, _path, null);
                    }
                    else
                    {
                        File.Move(temporary, _path);
                    }
                    return true;
                }
                catch (IOException)
                {
                    return false;
                }
                catch (UnauthorizedAccessException)
                {
                    return false;
                }
            }
        }

        private IEnumerable<JProperty> ToProperties()
        {
            foreach (var pair in _values)
            {
                yield return new JProperty(pair.Key, pair.Value);
            }
        }
    }
}
