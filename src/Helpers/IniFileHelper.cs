using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ElmeZa.UI.Helpers
{
    /// <summary>
    /// Reads and writes "key=value" lines under "[section]" headers of a plain INI text file.
    /// </summary>
    public class IniFileHelper
    {
        private readonly string _path;

        public IniFileHelper(string path)
        {
            _path = path;
        }

        public string ReadString(string key, string defaultValue, string section)
        {
            List<string> lines = ReadLines();
            int index = FindKey(lines, key, section);
            return index < 0 ? defaultValue : lines[index].Substring(lines[index].IndexOf('=') + 1).Trim();
        }

        /// <summary>
        /// Replaces the key's line, or adds the key at the end of its section, or the section at the end
        /// of the file.
        /// </summary>
        public void WriteString(string key, string value, string section)
        {
            List<string> lines = ReadLines();
            int index = FindKey(lines, key, section);
            int sectionIndex = lines.FindIndex(x => x.Trim() == "[" + section + "]");
            if (index >= 0)
            {
                lines[index] = key + "=" + value;
            }
            else if (sectionIndex >= 0)
            {
                int end = lines.FindIndex(sectionIndex + 1, IsSection);
                lines.Insert(end < 0 ? lines.Count : end, key + "=" + value);
            }
            else
            {
                lines.Add("[" + section + "]");
                lines.Add(key + "=" + value);
            }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_path)));
            File.WriteAllLines(_path, lines);
        }

        private List<string> ReadLines()
        {
            return File.Exists(_path) ? File.ReadAllLines(_path).ToList() : new List<string>();
        }

        private static bool IsSection(string line)
        {
            return line.Trim().StartsWith("[");
        }

        /// <summary>
        /// The index of the key's line inside the section, or -1.
        /// </summary>
        private static int FindKey(List<string> lines, string key, string section)
        {
            bool inSection = false;
            for (int i = 0; i < lines.Count; i++)
            {
                if (IsSection(lines[i]))
                {
                    inSection = lines[i].Trim() == "[" + section + "]";
                }
                else if (inSection && lines[i].Contains('=') && lines[i].Substring(0, lines[i].IndexOf('=')).Trim() == key)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
