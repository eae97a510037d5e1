using System;
using System.Collections.Generic;
using System.IO;

namespace IniTool
{
    /// <summary>
    /// Reads an .ini file: "[Section]" lines open a section, "key=value" lines fill it; blank lines
    /// and lines starting with ';' or '#' are skipped.
    /// </summary>
    public class IniReader
    {
        public List<IniSection> Content { get; } = new List<IniSection>();

        /// <summary>
        /// Throws FileNotFoundException when the file does not exist.
        /// </summary>
        public void Load(string path)
        {
            Content.Clear();
            IniSection section = null;
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith(";") || line.StartsWith("#"))
                    continue;

                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = new IniSection(line.Substring(1, line.Length - 2).Trim());
                    Content.Add(section);
                    continue;
                }

                int eq = line.IndexOf('=');
                if (section != null && eq > 0)
                    section.Values[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
        }
    }

    public class IniSection
    {
        public string Name { get; }

        internal Dictionary<string, string> Values { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        internal IniSection(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Null when the section has no such key.
        /// </summary>
        public string GetValue(string key)
        {
            return Values.TryGetValue(key, out string value) ? value : null;
        }
    }
}
