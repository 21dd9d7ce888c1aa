// Stand-in for the plug-in loader (BepInEx, IL2CPP build): plug-in attributes, base class, log and config file.
using BepInEx.Configuration;
using BepInEx.Logging;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace BepInEx
{
    /// <summary>
    /// Version is accepted but dropped here, while the BepInEx attribute keeps it as a property.
    /// </summary>
    public class BepInPlugin(string GUID, string Name, string Version) : Attribute
    {
        public string GUID { get; } = GUID;
        public string Name { get; } = Name;
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public enum DependencyFlags { HardDependency }

        public BepInDependency(string DependencyGUID, DependencyFlags Flags) { }
    }
}

namespace BepInEx.Unity.IL2CPP
{
    public abstract class BasePlugin
    {
        public ManualLogSource Log { get; }
        public ConfigFile Config { get; }

        protected BasePlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>();
            Log = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
        }

        public abstract void Load();
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource(string SourceName)
    {
        public void LogInfo(object data) => Console.WriteLine($"[Info:{SourceName}] {data}");
        public void LogWarning(object data) => Console.WriteLine($"[Warning:{SourceName}] {data}");
        public void LogError(object data) => Console.WriteLine($"[Error:{SourceName}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

        public ConfigFile(string path)
        {
            string section = "";
            foreach (var line in File.Exists(path) ? File.ReadAllLines(path) : [])
            {
                var pair = line.Trim().Split('=', 2);
                if (pair[0].StartsWith('['))
                    section = pair[0].Trim('[', ']');
                else if (pair.Length == 2 && !pair[0].StartsWith('#'))
                    _values[section + "\n" + pair[0].Trim()] = pair[1].Trim();
            }
        }

        /// <summary>
        /// Each call makes a new entry and writes nothing back, unlike BepInEx, which returns the
        /// existing entry for a repeated key and saves the setting to the file.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var entry = new ConfigEntry<T> { Value = defaultValue };
            if (_values.TryGetValue(section + "\n" + key, out var text))
                entry.Value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            return entry;
        }
    }

    public class ConfigEntry<T>
    {
        public T Value { get; set; }
    }
}
