// Stand-in for the mod loader's config file, config entries and acceptable-value checks.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly string _configPath;
        private readonly BepInPlugin _ownerMetadata;
        private readonly Dictionary<(string Section, string Key), string> _savedValues = new Dictionary<(string, string), string>();
        private readonly Dictionary<(string Section, string Key), ConfigEntryBase> _entries = new Dictionary<(string, string), ConfigEntryBase>();

        public ConfigFile(string configPath, bool saveOnInit, BepInPlugin ownerMetadata)
        {
            _configPath = Path.GetFullPath(configPath);
            _ownerMetadata = ownerMetadata;

            if (File.Exists(_configPath))
            {
                ReadSavedValues();
            }
            else if (saveOnInit)
            {
                Save();
            }
        }

        public event EventHandler<SettingChangedEventArgs> SettingChanged;

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            return Bind(section, key, defaultValue, new ConfigDescription(description));
        }

        /// <summary>
        /// Any setting type binds here. BepInEx's Bind throws for a type its TOML converter does
        /// not support.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            (string, string) id = (section, key);
            if (_entries.TryGetValue(id, out ConfigEntryBase existing))
            {
                return (ConfigEntry<T>)existing;
            }

            T initialValue = defaultValue;
            if (_savedValues.TryGetValue(id, out string savedText) && ValueConverter.TryParse(typeof(T), savedText, out object savedValue))
            {
                initialValue = (T)savedValue;
            }

            var entry = new ConfigEntry<T>(this, new ConfigDefinition(id.Item1, id.Item2), defaultValue, configDescription, initialValue);
            _entries.Add(id, entry);
            Save();
            return entry;
        }

        // Called by an entry whose value really changed.
        internal void OnSettingChanged()
        {
            Save();
            SettingChanged?.Invoke(this, new SettingChangedEventArgs());
        }

        private void ReadSavedValues()
        {
            string section = string.Empty;
            foreach (string rawLine in File.ReadAllLines(_configPath))
            {
                string line = rawLine.Trim();
                if (line.Length == 0 || line.StartsWith("#", StringComparison.Ordinal))
                {
                    continue;
                }

                if (line.StartsWith("[", StringComparison.Ordinal) && line.EndsWith("]", StringComparison.Ordinal))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }

                int equals = line.IndexOf('=');
                if (equals > 0)
                {
                    _savedValues[(section, line.Substring(0, equals).Trim())] = line.Substring(equals + 1).Trim();
                }
            }
        }

        // Writes every bound entry; saved lines for keys never bound are not written back.
        private void Save()
        {
            // BepInEx keeps unbound saved lines as orphaned entries and writes them back. Here
            // they are lost on the first save.
            var text = new StringBuilder();
            if (_ownerMetadata != null)
            {
                text.AppendLine($"## Settings file was created by plugin {_ownerMetadata.Name} v{_ownerMetadata.Version}");
                text.AppendLine($"## Plugin GUID: {_ownerMetadata.GUID}");
                text.AppendLine();
            }

            foreach (IGrouping<string, ConfigEntryBase> section in _entries.Values
                .OrderBy(e => e.Definition.Section, StringComparer.Ordinal)
                .ThenBy(e => e.Definition.Key, StringComparer.Ordinal)
                .GroupBy(e => e.Definition.Section))
            {
                text.AppendLine($"[{section.Key}]");
                text.AppendLine();

                foreach (ConfigEntryBase entry in section)
                {
                    string description = entry.Description.Description;
                    if (!string.IsNullOrEmpty(description))
                    {
                        foreach (string line in description.Replace("\r\n", "\n").Split('\n'))
                        {
                            text.AppendLine($"## {line}");
                        }
                    }

                    text.AppendLine($"# Setting type: {entry.SettingType.Name}");
                    text.AppendLine($"# Default value: {ValueConverter.Format(entry.DefaultValue)}");
                    if (entry.Description.AcceptableValues != null)
                    {
                        text.AppendLine($"# {entry.Description.AcceptableValues.ToDescriptionString()}");
                    }
                    else if (entry.SettingType.IsEnum)
                    {
                        text.AppendLine($"# Acceptable values: {string.Join(", ", Enum.GetNames(entry.SettingType))}");
                    }

                    text.AppendLine($"{entry.Definition.Key} = {ValueConverter.Format(entry.BoxedValue)}");
                    text.AppendLine();
                }
            }

            string folder = Path.GetDirectoryName(_configPath);
            if (!string.IsNullOrEmpty(folder))
            {
                Directory.CreateDirectory(folder);
            }

            File.WriteAllText(_configPath, text.ToString());
        }
    }

    public sealed class ConfigDefinition
    {
        internal ConfigDefinition(string section, string key)
        {
            Section = section;
            Key = key;
        }

        public string Section { get; }

        public string Key { get; }
    }

    public class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
        {
            Description = description ?? string.Empty;
            AcceptableValues = acceptableValues;
        }

        public string Description { get; }

        public AcceptableValueBase AcceptableValues { get; }
    }

    public abstract class ConfigEntryBase
    {
        internal ConfigEntryBase(ConfigFile configFile, ConfigDefinition definition, Type settingType, object defaultValue, ConfigDescription description)
        {
            ConfigFile = configFile;
            Definition = definition;
            SettingType = settingType;
            DefaultValue = defaultValue;
            Description = description;
        }

        public ConfigFile ConfigFile { get; }

        public ConfigDefinition Definition { get; }

        public ConfigDescription Description { get; }

        public Type SettingType { get; }

        public object DefaultValue { get; }

        public abstract object BoxedValue { get; }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T _value;

        internal ConfigEntry(ConfigFile configFile, ConfigDefinition definition, T defaultValue, ConfigDescription description, T initialValue)
            : base(configFile, definition, typeof(T), defaultValue, description)
        {
            _value = Check(initialValue);
        }

        public T Value
        {
            get => _value;
            set
            {
                T accepted = Check(value);
                if (EqualityComparer<T>.Default.Equals(accepted, _value))
                {
                    return;
                }

                _value = accepted;
                ConfigFile.OnSettingChanged();
            }
        }

        public override object BoxedValue => _value;

        private T Check(T value)
        {
            AcceptableValueBase acceptableValues = Description.AcceptableValues;
            return acceptableValues == null ? value : (T)acceptableValues.Clamp(value);
        }
    }

    /// <summary>
    /// Carries nothing here, unlike BepInEx's arguments, which give the changed entry as
    /// ChangedSetting.
    /// </summary>
    public class SettingChangedEventArgs : EventArgs
    {
    }

    public abstract class AcceptableValueBase
    {
        // Returns the value itself when it is acceptable, otherwise the acceptable value to use instead.
        public abstract object Clamp(object value);

        // One line for the config file, without the leading "# ".
        public abstract string ToDescriptionString();
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        private readonly T _minValue;
        private readonly T _maxValue;

        public AcceptableValueRange(T minValue, T maxValue)
        {
            // Any bounds are accepted here. BepInEx's constructor throws when the minimum is not
            // lower than the maximum.
            _minValue = minValue;
            _maxValue = maxValue;
        }

        public override object Clamp(object value)
        {
            if (_minValue.CompareTo(value) > 0)
            {
                return _minValue;
            }

            if (_maxValue.CompareTo(value) < 0)
            {
                return _maxValue;
            }

            return value;
        }

        public override string ToDescriptionString()
        {
            return $"Acceptable value range: From {ValueConverter.Format(_minValue)} to {ValueConverter.Format(_maxValue)}";
        }
    }

    public class AcceptableValueList<T> : AcceptableValueBase where T : IEquatable<T>
    {
        private readonly T[] _acceptableValues;

        public AcceptableValueList(params T[] acceptableValues)
        {
            // Null or empty lists are accepted here. BepInEx's constructor throws for both.
            _acceptableValues = acceptableValues;
        }

        // Only exact matches are kept; anything else becomes the first listed value.
        public override object Clamp(object value)
        {
            if (value is T candidate && _acceptableValues.Any(v => EqualityComparer<T>.Default.Equals(v, candidate)))
            {
                return candidate;
            }

            return _acceptableValues[0];
        }

        public override string ToDescriptionString()
        {
            return $"Acceptable values: {string.Join(", ", _acceptableValues.Select(v => ValueConverter.Format(v)))}";
        }
    }

    // Reads and writes setting values as invariant-culture text.
    internal static class ValueConverter
    {
        public static string Format(object value)
        {
            switch (value)
            {
                case null:
                    return string.Empty;
                case bool b:
                    return b ? "true" : "false";
                case float f:
                    return f.ToString("R", CultureInfo.InvariantCulture);
                case IFormattable formattable:
                    return formattable.ToString(null, CultureInfo.InvariantCulture);
                default:
                    return value.ToString();
            }
        }

        /// <summary>
        /// Only string, bool, int, float and enums are read back here; a saved value of any other
        /// type is ignored and the default kept. BepInEx's converter also reads types such as
        /// double and long.
        /// </summary>
        public static bool TryParse(Type type, string text, out object value)
        {
            text = text.Trim();
            value = null;

            if (type == typeof(string))
            {
                value = text;
            }
            else if (type == typeof(bool) && bool.TryParse(text, out bool b))
            {
                value = b;
            }
            else if (type == typeof(int) && int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i))
            {
                value = i;
            }
            else if (type == typeof(float) && float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float f))
            {
                value = f;
            }
            else if (type.IsEnum && Enum.GetNames(type).Contains(text))
            {
                value = Enum.Parse(type, text);
            }

            return value != null;
        }
    }
}
