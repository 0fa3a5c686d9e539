// Stand-in for BepInEx 5's configuration (BepInEx.Configuration): a small working replacement.
// The file is plain text, one "[Section]" line per section and one "Key = value" line per entry,
// each entry after its description as "## " lines.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly Dictionary<string, string> _savedValues = new Dictionary<string, string>();
        private readonly List<ConfigEntryBase> _entries = new List<ConfigEntryBase>();

        /// <summary>Reads the file at configPath, if there is one.</summary>
        public ConfigFile(string configPath)
        {
            ConfigFilePath = configPath;
            if (File.Exists(configPath))
            {
                string section = "";
                foreach (string raw in File.ReadAllLines(configPath))
                {
                    string line = raw.Trim();
                    if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                    else if (line.Length > 0 && !line.StartsWith("#") && line.Contains('='))
                    {
                        int eq = line.IndexOf('=');
                        _savedValues[section + "." + line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
                    }
                }
            }
        }

        public string ConfigFilePath { get; }

        /// <summary>While true, binding or setting an entry writes the file.</summary>
        public bool SaveOnConfigSet { get; set; } = true;

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        /// <summary>The entry takes the file's value when it has one that reads as a T, else the default.</summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            // Binding a section and key that are already bound adds a second entry in this stub,
            // which is then saved twice; BepInEx returns the existing entry instead.
            var entry = new ConfigEntry<T>(this, section, key, defaultValue, configDescription);
            if (_savedValues.TryGetValue(section + "." + key, out string saved))
            {
                // A value that fails to parse is dropped silently in this stub, while BepInEx logs
                // a warning.
                try { entry.Load((T)Read(saved, typeof(T))); }
                catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException) { }
            }
            _entries.Add(entry);
            if (SaveOnConfigSet) Save();
            return entry;
        }

        /// <summary>Writes every bound entry, grouped by section in the order they were bound.</summary>
        public void Save()
        {
            // Only bound entries are written, so values read for keys that were never bound are
            // lost on save. BepInEx writes such orphaned entries back.
            var sections = new List<string>();
            foreach (ConfigEntryBase entry in _entries)
            {
                if (!sections.Contains(entry.Section)) sections.Add(entry.Section);
            }

            var text = new StringBuilder();
            foreach (string section in sections)
            {
                text.Append('[').Append(section).Append("]\n\n");
                foreach (ConfigEntryBase entry in _entries)
                {
                    if (entry.Section != section) continue;
                    // Only the description lines are written. BepInEx also adds comment lines
                    // giving the setting type, the default value and the acceptable values.
                    foreach (string line in (entry.Description?.Description ?? "").Split('\n'))
                        text.Append("## ").Append(line).Append('\n');
                    text.Append(entry.Key).Append(" = ").Append(Write(entry.BoxedValue)).Append("\n\n");
                }
            }

            string folder = Path.GetDirectoryName(ConfigFilePath);
            if (!string.IsNullOrEmpty(folder)) Directory.CreateDirectory(folder);
            File.WriteAllText(ConfigFilePath, text.ToString());
        }

        private static object Read(string text, Type type) =>
            type.IsEnum ? Enum.Parse(type, text, true) : Convert.ChangeType(text, type, CultureInfo.InvariantCulture);

        private static string Write(object value) =>
            value is bool b ? (b ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    public abstract class ConfigEntryBase
    {
        protected ConfigEntryBase(ConfigFile configFile, string section, string key, ConfigDescription description)
        {
            ConfigFile = configFile;
            Section = section;
            Key = key;
            Description = description;
        }

        public ConfigFile ConfigFile { get; }
        public string Section { get; }
        public string Key { get; }
        public ConfigDescription Description { get; }
        public abstract object BoxedValue { get; }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T _value;

        internal ConfigEntry(ConfigFile configFile, string section, string key, T defaultValue, ConfigDescription description)
            : base(configFile, section, key, description)
        {
            Load(defaultValue);
        }

        public override object BoxedValue => _value;

        /// <summary>A new value is clamped by the acceptable values, and saved while SaveOnConfigSet is on.</summary>
        public T Value
        {
            get => _value;
            set
            {
                T clamped = Clamp(value);
                // No SettingChanged event exists in this stub, while BepInEx raises one after a
                // change.
                if (Equals(_value, clamped)) return;
                _value = clamped;
                if (ConfigFile.SaveOnConfigSet) ConfigFile.Save();
            }
        }

        internal void Load(T value) => _value = Clamp(value);

        private T Clamp(T value) => Description?.AcceptableValues != null ? (T)Description.AcceptableValues.Clamp(value) : value;
    }

    public class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
        {
            Description = description;
            AcceptableValues = acceptableValues;
        }

        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public AcceptableValueRange(T minValue, T maxValue)
        {
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public T MinValue { get; }
        public T MaxValue { get; }

        public override object Clamp(object value)
        {
            if (MinValue.CompareTo(value) > 0) return MinValue;
            if (MaxValue.CompareTo(value) < 0) return MaxValue;
            return value;
        }
    }
}
