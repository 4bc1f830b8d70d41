// Stand-in for the Xam.Plugins.Settings package: app settings kept between starts, as a phone keeps them;
// here one "key=value" line each in a file of the personal folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        string GetValueOrDefault(string key, string defaultValue);
        bool AddOrUpdateValue(string key, string value);
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        public static Abstractions.ISettings Current { get; } = new FileSettings();
    }

    class FileSettings : Abstractions.ISettings
    {
        static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), ".settings");

        static Dictionary<string, string> Read()
        {
            return File.Exists(FilePath)
                ? File.ReadAllLines(FilePath).Select(l => l.Split(new[] { '=' }, 2)).ToDictionary(p => p[0], p => p[1])
                : new Dictionary<string, string>();
        }

        /// <summary>
        /// Only string values are kept in this stub; the package also stores other value types,
        /// such as bool and int.
        /// </summary>
        public string GetValueOrDefault(string key, string defaultValue)
        {
            string value;
            return Read().TryGetValue(key, out value) ? value : defaultValue;
        }

        public bool AddOrUpdateValue(string key, string value)
        {
            lock (this)
            {
                var values = Read();
                values[key] = value ?? "";
                File.WriteAllLines(FilePath, values.Select(p => p.Key + "=" + p.Value));
            }
            return true;
        }
    }
}
