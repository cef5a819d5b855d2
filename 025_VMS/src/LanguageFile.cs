using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace VMS
{
    /// <summary>
    /// A language file beside CMS.exe, Language_&lt;name&gt;.csv: "key,text" lines, the keys "MW:&lt;field&gt;" for the
    /// main window's captions (and the keys of the parts it hosts, LS:, RS:). A key the file lacks gives the default.
    /// </summary>
    public class LanguageFile
    {
        public readonly Dictionary<string, string> Texts = new Dictionary<string, string>();

        public LanguageFile(string folder, string name)
        {
            string path = Path.Combine(folder, "Language_" + name + ".csv");
            if (!File.Exists(path)) return;
            foreach (string line in File.ReadAllLines(path))
            {
                int comma = line.IndexOf(',');
                if (comma > 0) Texts[line.Substring(0, comma)] = line.Substring(comma + 1);
            }
        }

        public string Get(string key, string text)
        {
            string value;
            return Texts.TryGetValue(key, out value) ? value : text;
        }

        /// <summary>
        /// The names of the language files in the folder ("English" for Language_English.csv).
        /// </summary>
        public static List<string> Names(string folder)
        {
            return Directory.GetFiles(folder, "Language_*.csv").Select(f => Path.GetFileNameWithoutExtension(f).Substring("Language_".Length)).OrderBy(n => n).ToList();
        }
    }
}
