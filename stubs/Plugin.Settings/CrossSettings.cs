// Stand-in for Xam.Plugins.Settings: CrossSettings.Current, whose values are kept in one JSON file
// so that they outlive a restart. The file's place is CrossSettings.FilePath.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings.Abstractions
{
    /// <summary>
    /// The plugin's interface also covers numbers, dates, Guids, Remove, Clear and Contains; this
    /// stub has only string and bool.
    /// </summary>
    public interface ISettings
    {
        string GetValueOrDefault(string key, string defaultValue);
        bool GetValueOrDefault(string key, bool defaultValue);
        bool AddOrUpdateValue(string key, string value);
        bool AddOrUpdateValue(string key, bool value);
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        /// <summary>
        /// The file that holds the values; SETTINGS_FILE, else settings.json in the user's data folder.
        /// </summary>
        public static string FilePath { get; set; } = Environment.GetEnvironmentVariable("SETTINGS_FILE")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "LanreRix", "settings.json");

        public static ISettings Current { get; } = new FileSettings();
    }

    /// <summary>
    /// Unlike the plugin, which uses the platform's preference store, every get rereads this JSON
    /// file and every set rewrites it whole.
    /// </summary>
    internal class FileSettings : ISettings
    {
        private readonly object gate = new object();

        public string GetValueOrDefault(string key, string defaultValue)
        {
            return Read().TryGetValue(key, out var value) ? value : defaultValue;
        }

        public bool GetValueOrDefault(string key, bool defaultValue)
        {
            return Read().TryGetValue(key, out var value) ? bool.Parse(value) : defaultValue;
        }

        public bool AddOrUpdateValue(string key, string value)
        {
            lock (gate)
            {
                var values = Read();
                values[key] = value;
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(CrossSettings.FilePath)));
                File.WriteAllText(CrossSettings.FilePath, JsonConvert.SerializeObject(values, Formatting.Indented));
                return true;
            }
        }

        public bool AddOrUpdateValue(string key, bool value)
        {
            return AddOrUpdateValue(key, value.ToString());
        }

        private Dictionary<string, string> Read()
        {
            lock (gate)
            {
                if (!File.Exists(CrossSettings.FilePath))
                {
                    return new Dictionary<string, string>();
                }
                return JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(CrossSettings.FilePath))
                    ?? new Dictionary<string, string>();
            }
        }
    }
}
