// Stand-in for BepInEx: the plug-in attributes, the base plug-in class, the .cfg settings file, the
// log (written to standard output) and the loader that puts a plug-in on a GameObject.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID, Name, Version;
        public BepInPlugin(string guid, string name, string version) { GUID = guid; Name = name; Version = version; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }
        public string DependencyGUID;
        public DependencyFlags Flags;
        public BepInDependency(string guid, DependencyFlags flags = DependencyFlags.HardDependency) { DependencyGUID = guid; Flags = flags; }
    }

    public static class Paths
    {
        public static string ConfigPath { get; set; } = Path.GetFullPath(Path.Combine("BepInEx", "config"));
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }

        protected BaseUnityPlugin()
        {
            BepInPlugin info = GetType().GetCustomAttribute<BepInPlugin>();
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"));
            Logger = new ManualLogSource(info.Name);
        }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        // As BepInEx does: each plug-in lives on a GameObject of its own, and Awake runs at once.
        public static BaseUnityPlugin LoadPlugin(Type type)
        {
            GameObject go = new GameObject(type.GetCustomAttribute<BepInPlugin>().Name);
            return (BaseUnityPlugin)go.AddComponent(type);
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string _source;
        public ManualLogSource(string source) { _source = source; }
        public void LogInfo(object data) => Write("Info", data);
        public void LogWarning(object data) => Write("Warning", data);
        public void LogError(object data) => Write("Error", data);
        private void Write(string level, object data) => System.Console.WriteLine("[" + level + ": " + _source + "] " + data);
    }
}

namespace BepInEx.Configuration
{
    // Settings in BepInEx's form: [Section] headers and Key = Value lines, saved on every change.
    public class ConfigFile
    {
        private readonly string _path;
        private readonly Dictionary<string, string> _stored = new Dictionary<string, string>();
        private readonly List<ConfigEntryBase> _entries = new List<ConfigEntryBase>();

        public ConfigFile(string path)
        {
            _path = path;
            if (!File.Exists(path)) return;
            string section = "";
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                int eq = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (eq > 0 && !line.StartsWith("#")) _stored[section + "\n" + line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
        }

        /// <summary>
        /// A section and key that were never bound give null here; BepInEx's indexer throws
        /// KeyNotFoundException instead.
        /// </summary>
        public ConfigEntryBase this[string section, string key] => _entries.Find(e => e.Section == section && e.Key == key);

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription description)
        {
            // Binding the same section and key twice adds a second entry here; BepInEx returns the
            // entry already bound.
            ConfigEntry<T> entry = new ConfigEntry<T>(this, section, key, defaultValue, description);
            // A stored value that can't be read is passed over, and the default stays.
            if (_stored.TryGetValue(section + "\n" + key, out string value))
            {
                try { entry.SetSerializedValue(value); }
                catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException)
                {
                    System.Console.WriteLine("[Warning: BepInEx] " + key + " = " + value + " can't be read; the default stays.");
                }
            }
            _entries.Add(entry);
            Save();
            return entry;
        }

        internal void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            using StreamWriter w = new StreamWriter(_path);
            foreach (IGrouping<string, ConfigEntryBase> section in _entries.GroupBy(e => e.Section))
            {
                w.WriteLine("[" + section.Key + "]");
                // Each entry gets only its description after a single '#'; BepInEx writes "## "
                // before the description and adds lines for the setting's type and default.
                foreach (ConfigEntryBase e in section) w.WriteLine("# " + e.Description.Description + "\n" + e.Key + " = " + e.GetSerializedValue() + "\n");
            }
        }
    }

    public abstract class ConfigEntryBase
    {
        public string Section, Key;
        public ConfigDescription Description;
        public abstract string GetSerializedValue();
        public abstract void SetSerializedValue(string value);
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private readonly ConfigFile _file;
        private T _value;
        public event EventHandler SettingChanged;

        internal ConfigEntry(ConfigFile file, string section, string key, T defaultValue, ConfigDescription description)
        {
            _file = file; Section = section; Key = key; Description = description;
            _value = (T)Clamp(defaultValue);
        }

        public T Value
        {
            get => _value;
            set
            {
                value = (T)Clamp(value);
                if (Equals(_value, value)) return;
                _value = value;
                SettingChanged?.Invoke(this, EventArgs.Empty);
                _file.Save();
            }
        }

        private object Clamp(object value) => Description.AcceptableValues != null ? Description.AcceptableValues.Clamp(value) : value;

        public override string GetSerializedValue() => Convert.ToString(_value, CultureInfo.InvariantCulture);

        /// <summary>
        /// A value that can't be converted throws here; BepInEx's SetSerializedValue logs a warning
        /// and keeps the old value instead.
        /// </summary>
        public override void SetSerializedValue(string value) =>
            Value = typeof(T).IsEnum ? (T)Enum.Parse(typeof(T), value.Trim(), true) : (T)Convert.ChangeType(value.Trim(), typeof(T), CultureInfo.InvariantCulture);
    }

    public class ConfigDescription
    {
        public string Description;
        public AcceptableValueBase AcceptableValues;
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null) { Description = description; AcceptableValues = acceptableValues; }
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public T MinValue, MaxValue;
        public AcceptableValueRange(T minValue, T maxValue) { MinValue = minValue; MaxValue = maxValue; }
        public override object Clamp(object value) =>
            MinValue.CompareTo(value) > 0 ? MinValue : MaxValue.CompareTo(value) < 0 ? MaxValue : value;
    }
}
