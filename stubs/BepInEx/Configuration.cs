/*
 * Replacement for the BepInEx loader's settings files: a ConfigFile loads its file if it exists,
 * Bind gives each entry its stored value or else its default, clamped to the entry's range, and
 * Save writes every entry, grouped by section, in the form that loading reads back.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace BepInEx.Configuration
{
    /// <summary>
    /// Reads a settings file into text keyed by section and key. Bind gives each entry its stored
    /// text, or its default, clamped to the entry's range. Save rewrites the file from every known
    /// value.
    /// </summary>
    public class ConfigFile
    {
        private readonly string path;

        /// <summary>
        /// The text of every entry known, read from the file or bound, by section and key; values
        /// read and not yet bound stay, so a later Bind still finds them.
        /// </summary>
        private readonly Dictionary<(string Section, string Key), string> stored =
            new Dictionary<(string Section, string Key), string>();

        private readonly Dictionary<(string Section, string Key), ConfigEntryBase> entries =
            new Dictionary<(string Section, string Key), ConfigEntryBase>();

        public ConfigFile(string configPath, bool saveOnInit)
        {
            path = configPath;

            if (File.Exists(path))
                Reload();
            else if (saveOnInit)
                Save();
        }

        private void Reload()
        {
            string section = "";

            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();

                if (line.Length == 0 || line.StartsWith("#"))
                    continue;

                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }

                int equals = line.IndexOf('=');

                if (equals > 0)
                    stored[(section, line.Substring(0, equals).Trim())] = line.Substring(equals + 1).Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            return Bind(section, key, defaultValue, new ConfigDescription(description));
        }

        /// <summary>
        /// Binding a section and key a second time gives the entry bound first.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            if (entries.TryGetValue((section, key), out ConfigEntryBase bound))
                return (ConfigEntry<T>)bound;

            ConfigEntry<T> entry = new ConfigEntry<T>(defaultValue, configDescription);

            if (stored.TryGetValue((section, key), out string text))
                entry.SetSerializedValue(text);

            // Bind never writes the file here, unlike BepInEx, whose Bind saves when
            // SaveOnConfigSet is on, as it is by default.
            entries[(section, key)] = entry;

            return entry;
        }

        public void Save()
        {
            foreach (KeyValuePair<(string Section, string Key), ConfigEntryBase> pair in entries)
                stored[pair.Key] = pair.Value.GetSerializedValue();

            StringBuilder text = new StringBuilder();

            foreach (string section in stored.Keys.Select(k => k.Section).Distinct().OrderBy(s => s, StringComparer.Ordinal))
            {
                text.AppendLine("[" + section + "]");
                text.AppendLine();

                foreach (KeyValuePair<(string Section, string Key), string> pair in stored.Where(p => p.Key.Section == section))
                {
                    if (entries.TryGetValue(pair.Key, out ConfigEntryBase entry) &&
                        !string.IsNullOrEmpty(entry.Description.Description))
                        text.AppendLine("## " + entry.Description.Description);

                    // Only the description comes before each key here. BepInEx also writes
                    // setting-type and default-value comment lines.
                    text.AppendLine(pair.Key.Key + " = " + pair.Value);
                    text.AppendLine();
                }
            }

            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllText(path, text.ToString());
        }
    }

    public abstract class ConfigEntryBase
    {
        protected ConfigEntryBase(ConfigDescription description)
        {
            Description = description ?? new ConfigDescription("");
        }

        public ConfigDescription Description { get; }

        internal abstract string GetSerializedValue();

        internal abstract void SetSerializedValue(string text);
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T value;

        internal ConfigEntry(T defaultValue, ConfigDescription description)
            : base(description)
        {
            Value = defaultValue;
        }

        /// <summary>
        /// A value outside the entry's acceptable range is clamped into it.
        /// </summary>
        public T Value
        {
            get { return value; }
            // Setting Value here neither raises an event nor saves, unlike BepInEx, which raises
            // SettingChanged and saves.
            set { this.value = Description.AcceptableValues == null ? value : (T)Description.AcceptableValues.Clamp(value); }
        }

        internal override string GetSerializedValue()
        {
            if (value is bool flag)
                return flag ? "true" : "false";

            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Text that does not read as the entry's type leaves the value as it was.
        /// </summary>
        internal override void SetSerializedValue(string text)
        {
            try
            {
                Value = typeof(T).IsEnum
                    ? (T)Enum.Parse(typeof(T), text, true)
                    : (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (Exception exception) when (exception is FormatException || exception is ArgumentException || exception is OverflowException)
            {
            }
        }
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
            if (MinValue.CompareTo(value) > 0)
                return MinValue;

            if (MaxValue.CompareTo(value) < 0)
                return MaxValue;

            return value;
        }
    }
}
