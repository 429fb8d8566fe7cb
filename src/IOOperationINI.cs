using System;
using System.IO;

namespace CommLibrary
{
    /// <summary>
    /// Reads values from an INI file: [section] lines and key=value lines below them. Sections
    /// and keys compare trimmed and without regard to case, as Windows compares them.
    /// </summary>
    public class IOOperationINI
    {
        private readonly string path;

        public IOOperationINI(string path)
        {
            this.path = path;
        }

        public bool ExistINIFile()
        {
            return File.Exists(path);
        }

        /// <summary>
        /// The trimmed value, or "" where the file, the section or the key is missing.
        /// </summary>
        public string IniReadValue(string section, string key)
        {
            if (!ExistINIFile())
                return "";
            string current = null;
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    current = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }
                int eq = line.IndexOf('=');
                if (eq > 0 && Same(current, section) && Same(line.Substring(0, eq), key))
                    return line.Substring(eq + 1).Trim();
            }
            return "";
        }

        private static bool Same(string a, string b)
        {
            return a != null && string.Equals(a.Trim(), b.Trim(), StringComparison.OrdinalIgnoreCase);
        }
    }
}
