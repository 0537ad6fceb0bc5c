/*
 * Parses the ini file into a case-insensitive map of sections, each one a case-insensitive map of
 * keys to trimmed values, and answers later lookups from memory. Load must run before HasSection
 * or GetValue give any result. Each call to Load adds to, and can overwrite, what earlier calls
 * read.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace WelleVia.Configuration
{
    /// <summary>
    /// Reads CRS_App_Server.ini: [section] headers and key=value lines; keys and sections ignore
    /// case, and lines starting with ; or # are comments.
    /// </summary>
    public class IniFile
    {
        public const string CFileName = "CRS_App_Server.ini";

        private readonly Dictionary<string, Dictionary<string, string>> sections =
            new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        public void Load(string directory)
        {
            string path = Path.Combine(directory, CFileName);
            if (!File.Exists(path))
            {
                throw new AppConfigurationException($"Configuration file {path} not found");
            }

            // Stays null until the first header, so key=value lines that come before any [section]
            // are dropped.
            Dictionary<string, string> section = null;
            foreach (string rawLine in File.ReadAllLines(path))
            {
                string line = rawLine.Trim();
                if (line.Length == 0 || line.StartsWith(";") || line.StartsWith("#"))
                {
                    continue;
                }
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    // A header written as "[ Main ]" names the section Main: the brackets are cut
                    // off and the name is trimmed.
                    string name = line.Substring(1, line.Length - 2).Trim();
                    // A header seen again, in any case, reopens the same section, so its keys
                    // merge with the earlier ones.
                    if (!sections.TryGetValue(name, out section))
                    {
                        section = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        sections.Add(name, section);
                    }
                    continue;
                }
                int equals = line.IndexOf('=');
                // Requiring equals > 0 skips lines that have no = and lines that start with =,
                // since neither has a key.
                if (section != null && equals > 0)
                {
                    // Only the first = splits the line, so "Conn=a=b" stores key Conn with value
                    // a=b; a repeated key keeps the last value read.
                    section[line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
                }
            }
        }

        public bool HasSection(string section)
        {
            return sections.ContainsKey(section);
        }

        /// <summary>
        /// Null when the section or the key is missing.
        /// </summary>
        public string GetValue(string section, string key)
        {
            if (sections.TryGetValue(section, out var values) && values.TryGetValue(key, out var value))
            {
                return value;
            }
            return null;
        }
    }
}
