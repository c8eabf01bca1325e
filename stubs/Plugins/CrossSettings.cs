// Stand-in for Plugin.Settings (Xam.Plugins.Settings), which NuGet does not serve here. Values are kept in
// a JSON file so they survive a restart, as on the tablet: $PRILEFEN_SETTINGS, or settings.json under
// the user's local application data.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Plugin.Settings
{
    /// <summary>
    /// Holds every setting as text, read from the file once when Current is built and rewritten
    /// whole on each change; ints are kept as text and parsed back.
    /// </summary>
    public static class CrossSettings
    {
        public static SettingsFile Current { get; } = new SettingsFile(Environment.GetEnvironmentVariable("PRILEFEN_SETTINGS")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PrileFen", "settings.json"));
    }

    public class SettingsFile
    {
        private readonly string _strPath;
        private readonly Dictionary<string, string> _objValues = new Dictionary<string, string>();

        public SettingsFile(string strPath)
        {
            _strPath = strPath;
            if (File.Exists(strPath))
            {
                _objValues = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(strPath)) ?? _objValues;
            }
        }

        public string GetValueOrDefault(string key, string defaultValue)
        {
            lock (_objValues)
            {
                return _objValues.TryGetValue(key, out string value) ? value : defaultValue;
            }
        }

        public int GetValueOrDefault(string key, int defaultValue)
        {
            return int.TryParse(GetValueOrDefault(key, (string)null), out int value) ? value : defaultValue;
        }

        public bool AddOrUpdateValue(string key, string value)
        {
            lock (_objValues)
            {
                _objValues[key] = value;
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_strPath)));
                File.WriteAllText(_strPath, JsonConvert.SerializeObject(_objValues, Formatting.Indented));
            }
            return true;
        }

        public bool AddOrUpdateValue(string key, int value)
        {
            return AddOrUpdateValue(key, value.ToString());
        }
    }
}
