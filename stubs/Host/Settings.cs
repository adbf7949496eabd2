// Stand-in for the game's script host: ScriptSettings, a plain INI file ([Section], Key = Value).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace GTA
{
    public sealed class ScriptSettings
    {
        private readonly string path;
        private readonly Dictionary<string, Dictionary<string, string>> sections =
            new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        private ScriptSettings(string path) { this.path = path; }

        /// <summary>
        /// Reads the file when it exists; otherwise the settings start empty.
        /// </summary>
        public static ScriptSettings Load(string path)
        {
            var settings = new ScriptSettings(path);
            if (!File.Exists(path)) return settings;

            Dictionary<string, string> section = null;
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith(";") || line.StartsWith("#")) continue;
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = settings.Section(line.Substring(1, line.Length - 2).Trim());
                    continue;
                }
                int eq = line.IndexOf('=');
                if (eq > 0 && section != null)
                    section[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
            return settings;
        }

        private Dictionary<string, string> Section(string name)
        {
            if (!sections.TryGetValue(name, out var section))
                sections[name] = section = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            return section;
        }

        /// <summary>
        /// Parses int, float (invariant culture), string and enums (by name or number); a missing
        /// or unreadable value gives the default.
        /// </summary>
        public T GetValue<T>(string section, string name, T defaultValue)
        {
            if (!sections.TryGetValue(section, out var values) || !values.TryGetValue(name, out string text))
                return defaultValue;
            try
            {
                if (typeof(T).IsEnum) return (T)Enum.Parse(typeof(T), text, true);
                return (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException || e is InvalidCastException)
            {
                return defaultValue;
            }
        }

        public void SetValue<T>(string section, string name, T value)
        {
            Section(section)[name] = Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public bool Save()
        {
            var text = new StringBuilder();
            foreach (var section in sections)
            {
                text.Append('[').Append(section.Key).Append(']').AppendLine();
                foreach (var value in section.Value)
                    text.Append(value.Key).Append(" = ").Append(value.Value).AppendLine();
                text.AppendLine();
            }
            string folder = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(folder)) Directory.CreateDirectory(folder);
            File.WriteAllText(path, text.ToString());
            // Always returns true and lets a failed write throw, unlike ScriptHookVDotNet's
            // ScriptSettings.Save, which returns false when writing hits an IOException.
            return true;
        }
    }
}
