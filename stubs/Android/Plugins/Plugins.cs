// Stand-ins for three plugins that NuGet does not serve here: Plugin.Settings (values kept in a
// file in the personal folder, as SharedPreferences keep them), Plugin.DeviceInfo (the handheld
// stand-in sets model and manufacturer; the id is made once and kept) and Plugin.CurrentActivity.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        string GetValueOrDefault(string key, string defaultValue, string fileName = null);
        int GetValueOrDefault(string key, int defaultValue, string fileName = null);
        bool AddOrUpdateValue(string key, string value, string fileName = null);
        bool AddOrUpdateValue(string key, int value, string fileName = null);
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        static readonly Lazy<Abstractions.ISettings> _current = new Lazy<Abstractions.ISettings>(() => new FileSettings());

        public static Abstractions.ISettings Current => _current.Value;

        class FileSettings : Abstractions.ISettings
        {
            static string PathFor(string fileName)
            {
                // A null fileName gives settings.json in the personal folder, whereas the Android
                // plugin uses the default SharedPreferences.
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), (fileName ?? "settings") + ".json");
            }

            static Dictionary<string, string> Load(string fileName)
            {
                var path = PathFor(fileName);
                return File.Exists(path)
                    ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path))
                    : new Dictionary<string, string>();
            }

            public string GetValueOrDefault(string key, string defaultValue, string fileName = null)
            {
                lock (this)
                    return Load(fileName).TryGetValue(key, out var v) ? v : defaultValue;
            }

            public int GetValueOrDefault(string key, int defaultValue, string fileName = null)
            {
                return int.TryParse(GetValueOrDefault(key, (string)null, fileName), out var v) ? v : defaultValue;
            }

            public bool AddOrUpdateValue(string key, string value, string fileName = null)
            {
                lock (this)
                {
                    var values = Load(fileName);
                    values[key] = value;
                    File.WriteAllText(PathFor(fileName), JsonSerializer.Serialize(values));
                    return true;
                }
            }

            public bool AddOrUpdateValue(string key, int value, string fileName = null)
            {
                return AddOrUpdateValue(key, value.ToString(), fileName);
            }
        }
    }
}

namespace Plugin.DeviceInfo.Abstractions
{
    public interface IDeviceInfo
    {
        string Id { get; }
        string Model { get; }
        string Manufacturer { get; }
    }
}

namespace Plugin.DeviceInfo
{
    public class DeviceInfoImplementation : Abstractions.IDeviceInfo
    {
        /// <summary>
        /// These are fixed defaults that Main can overwrite, unlike the plugin, which reads the
        /// model and maker from the device build and offers no setters.
        /// </summary>
        public string Model { get; set; } = "TC52";

        public string Manufacturer { get; set; } = "Zebra Technologies";

        public string Id
        {
            get
            {
                var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "device-id");
                if (!File.Exists(path))
                    File.WriteAllText(path, Guid.NewGuid().ToString("N").Substring(0, 16));
                return File.ReadAllText(path);
            }
        }
    }

    public static class CrossDeviceInfo
    {
        public static Abstractions.IDeviceInfo Current { get; } = new DeviceInfoImplementation();
    }
}

namespace Plugin.CurrentActivity
{
    public class CurrentActivityImplementation
    {
        public Android.App.Activity Activity { get; set; }

        public void Init(Android.App.Activity activity, Android.OS.Bundle bundle)
        {
            // Only keeps the activity and ignores the bundle, unlike the plugin, which also
            // follows later activities through lifecycle callbacks.
            Activity = activity;
        }
    }

    public static class CrossCurrentActivity
    {
        public static CurrentActivityImplementation Current { get; } = new CurrentActivityImplementation();
    }
}
