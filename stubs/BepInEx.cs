// Stand-in for the BepInEx mod loader (not served by a registry here): the plugin attributes, the
// plugin base class with its Logger and its Config file (<Paths.ConfigPath>/<GUID>.cfg, as the
// loader makes it), and a working settings file: "[Section]" and "Key = value" lines.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        /// <summary>
        /// Version is dropped in this stub; the loader's attribute keeps it as a System.Version.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
        }

        public string GUID { get; }
        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        /// <summary>
        /// The GUID is ignored here, so nothing is checked; the loader does not load a plugin whose
        /// hard dependency is missing.
        /// </summary>
        public BepInDependency(string DependencyGUID) { }
    }

    public static class Paths
    {
        /// <summary>The folder of the plugins' settings files; the loader's start sets it.</summary>
        public static string ConfigPath { get; set; } = Path.Combine("BepInEx", "config");
    }

    public abstract class BaseUnityPlugin : UnityEngine.MonoBehaviour
    {
        /// <summary>
        /// Without a BepInPlugin attribute this fails on a null. The log source is also not
        /// registered with the loader's logging, as the loader's class does.
        /// </summary>
        protected BaseUnityPlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"));
        }

        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public ManualLogSource(string sourceName) => SourceName = sourceName;

        public string SourceName { get; }

        /// <summary>
        /// Writes straight to the console; the loader's log source passes each message to its log
        /// listeners.
        /// </summary>
        public void LogInfo(object data) => Console.WriteLine($"[Info   :{SourceName}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public sealed class ConfigDefinition : IEquatable<ConfigDefinition>
    {
        public ConfigDefinition(string section, string key)
        {
            Section = section;
            Key = key;
        }

        public string Section { get; }
        public string Key { get; }

        public bool Equals(ConfigDefinition other) => other != null && Section == other.Section && Key == other.Key;
        public override bool Equals(object obj) => Equals(obj as ConfigDefinition);
        public override int GetHashCode() => (Section, Key).GetHashCode();
        public override string ToString() => Section + "." + Key;
    }

    public abstract class AcceptableValueBase { }

    public sealed class ConfigDescription
    {
        /// <summary>
        /// The acceptable values are ignored, so entries never clamp a value; the loader's entries
        /// clamp to them.
        /// </summary>
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
        {
            Description = description;
            Tags = tags ?? new object[0];
        }

        public string Description { get; }
        public object[] Tags { get; }
    }

    public abstract class ConfigEntryBase
    {
        internal ConfigEntryBase(ConfigFile file, ConfigDefinition definition, Type settingType, object defaultValue, ConfigDescription description)
        {
            ConfigFile = file;
            Definition = definition;
            SettingType = settingType;
            DefaultValue = defaultValue;
            Description = description;
        }

        public ConfigFile ConfigFile { get; }
        public ConfigDefinition Definition { get; }
        public Type SettingType { get; }
        public object DefaultValue { get; }
        public ConfigDescription Description { get; }
        public abstract object BoxedValue { get; }
        internal abstract void SetSerializedValue(string text);
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T m_value;

        internal ConfigEntry(ConfigFile file, ConfigDefinition definition, T defaultValue, ConfigDescription description)
            : base(file, definition, typeof(T), defaultValue, description) => m_value = defaultValue;

        public T Value
        {
            get => m_value;
            set
            {
                if (EqualityComparer<T>.Default.Equals(m_value, value)) return;
                m_value = value;
                ConfigFile.OnSettingChanged();
            }
        }

        public override object BoxedValue => m_value;

        internal override void SetSerializedValue(string text) => m_value = (T)TomlTypeConverter.ConvertToValue(text, typeof(T));
    }

    /// <summary>
    /// Only bool, float and string convert here and any other type throws; the loader's converter
    /// also covers integers, enums and more.
    /// </summary>
    public static class TomlTypeConverter
    {
        public static string ConvertToString(object value, Type valueType)
        {
            if (valueType == typeof(bool)) return (bool)value ? "true" : "false";
            if (valueType == typeof(float)) return ((float)value).ToString(CultureInfo.InvariantCulture);
            if (valueType == typeof(string)) return (string)value;
            throw new InvalidOperationException("No converter for " + valueType);
        }

        /// <summary>Throws on text that is not a value of the type.</summary>
        public static object ConvertToValue(string value, Type valueType)
        {
            if (valueType == typeof(bool)) return bool.Parse(value);
            if (valueType == typeof(float)) return float.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture);
            if (valueType == typeof(string)) return value;
            throw new InvalidOperationException("No converter for " + valueType);
        }
    }

    public class ConfigFile
    {
        private readonly Dictionary<ConfigDefinition, ConfigEntryBase> m_entries = new Dictionary<ConfigDefinition, ConfigEntryBase>();

        public ConfigFile(string configPath)
        {
            ConfigFilePath = configPath;
            if (File.Exists(configPath)) Reload();
        }

        public string ConfigFilePath { get; }

        /// <summary>Values read from the file that no entry is bound to (yet).</summary>
        protected Dictionary<ConfigDefinition, string> OrphanedEntries { get; } = new Dictionary<ConfigDefinition, string>();

        public ICollection<ConfigDefinition> Keys => m_entries.Keys;

        public event EventHandler SettingChanged;

        /// <summary>
        /// The file's value wins over the default; bad text keeps the default. A setting the file
        /// lacks is written to it at once.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            var definition = new ConfigDefinition(section, key);
            if (m_entries.TryGetValue(definition, out var existing)) return (ConfigEntry<T>)existing;

            var entry = new ConfigEntry<T>(this, definition, defaultValue, configDescription);
            m_entries[definition] = entry;
            if (OrphanedEntries.TryGetValue(definition, out var text))
            {
                OrphanedEntries.Remove(definition);
                // Bad text is dropped silently here; the loader's entry also keeps the default but
                // logs a warning.
                try { entry.SetSerializedValue(text); }
                catch (Exception) { }
            }
            else
            {
                Save();
            }
            return entry;
        }

        public bool TryGetEntry<T>(ConfigDefinition key, out ConfigEntry<T> entry)
        {
            entry = m_entries.TryGetValue(key, out var found) ? found as ConfigEntry<T> : null;
            return entry != null;
        }

        public bool Remove(ConfigDefinition key) => m_entries.Remove(key);

        private void Reload()
        {
            string section = "";
            foreach (var raw in File.ReadAllLines(ConfigFilePath))
            {
                var line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2);
                    continue;
                }
                int split = line.IndexOf('=');
                if (split < 0) continue;
                var definition = new ConfigDefinition(section, line.Substring(0, split).Trim());
                var value = line.Substring(split + 1).Trim();
                OrphanedEntries[definition] = value;
            }
        }

        /// <summary>Writes the bound entries and the remaining orphans, by section.</summary>
        public void Save()
        {
            var text = new StringBuilder();
            var lines = m_entries.Values.Select(e => (e.Definition, Line: EntryText(e)))
                .Concat(OrphanedEntries.Select(o => (Definition: o.Key, Line: $"{o.Key.Key} = {o.Value}\n")));
            foreach (var section in lines.GroupBy(l => l.Definition.Section).OrderBy(g => g.Key, StringComparer.Ordinal))
            {
                text.Append('[').Append(section.Key).Append("]\n\n");
                foreach (var entry in section) text.Append(entry.Line).Append('\n');
            }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(ConfigFilePath)));
            File.WriteAllText(ConfigFilePath, text.ToString());
        }

        private static string EntryText(ConfigEntryBase entry) =>
            $"## {entry.Description?.Description}\n" +
            $"# Setting type: {entry.SettingType.Name}\n" +
            $"# Default value: {TomlTypeConverter.ConvertToString(entry.DefaultValue, entry.SettingType)}\n" +
            $"{entry.Definition.Key} = {TomlTypeConverter.ConvertToString(entry.BoxedValue, entry.SettingType)}\n";

        internal void OnSettingChanged()
        {
            SettingChanged?.Invoke(this, EventArgs.Empty);
            Save();
        }
    }
}
