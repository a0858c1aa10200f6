// Replacement for the plug-in loader's configuration (BepInEx.Configuration): Bind reads the values a
// user stored in the plug-in's .cfg file, in [Section] and Key = Value lines, and falls back to the
// default for a key that is missing or does not parse.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

        public ConfigFile(string path)
        {
            if (!File.Exists(path))
            {
                return;
            }
            string section = "";
            foreach (string rawLine in File.ReadAllLines(path))
            {
                string line = rawLine.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }
                int equals = line.IndexOf('=');
                if (line.StartsWith("#") || equals <= 0)
                {
                    continue;
                }
                _values[section + "\n" + line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            ConfigEntry<T> entry = new ConfigEntry<T> { Value = defaultValue };
            if (!_values.TryGetValue(section + "\n" + key, out string stored))
            {
                return entry;
            }
            try
            {
                object value = Convert.ChangeType(stored, typeof(T), CultureInfo.InvariantCulture);
                if (configDescription?.AcceptableValues != null)
                {
                    value = configDescription.AcceptableValues.Clamp(value);
                }
                entry.Value = (T)value;
            }
            catch (Exception e) when (e is FormatException || e is OverflowException)
            {
                // A value that does not parse leaves the default in place.
            }
            return entry;
        }
    }

    public class ConfigEntry<T>
    {
        public T Value { get; set; }
    }

    public class ConfigDescription
    {
        // The description text is only shown to users by the loader, so it is not kept here.
        public ConfigDescription(string description, AcceptableValueBase acceptableValues)
        {
            AcceptableValues = acceptableValues;
        }

        public AcceptableValueBase AcceptableValues { get; }
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        private readonly T _minValue;
        private readonly T _maxValue;

        public AcceptableValueRange(T minValue, T maxValue)
        {
            _minValue = minValue;
            _maxValue = maxValue;
        }

        public override object Clamp(object value)
        {
            if (_minValue.CompareTo(value) > 0)
            {
                return _minValue;
            }
            return _maxValue.CompareTo(value) < 0 ? _maxValue : value;
        }
    }
}
