/*
 * Serves the program's text strings by numeric key from an embedded resource. The first call to
 * LoadEmbeddedString parses the whole resource into a static dictionary, and every later call only
 * looks a key up in that dictionary.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;

namespace App.Menus
{
    /// <summary>
    /// Строки программы: встроенный ресурс strings.txt (UTF-8),
    /// одна запись на строку "смещение<TAB>текст", "\n" в тексте - перевод строки.
    /// </summary>
    public class ResourceLoader
    {
        /// <summary>
        /// Stays null until the first lookup, then holds every parsed entry for the life of the
        /// process.
        /// </summary>
        private static Dictionary<int, string> table;
        private static readonly object sync = new object();

        public static string LoadEmbeddedString(int offset)
        {
            // Only the lazy load is locked, so two first callers cannot both parse the resource;
            // once table is set it is only read.
            lock (sync)
            {
                if (table == null)
                {
                    table = ReadTable();
                }
            }
            string text;
            // An unknown key throws instead of returning null, so a bad key fails at the call that
            // used it.
            if (!table.TryGetValue(offset, out text))
            {
                throw new KeyNotFoundException("strings.txt: no entry " + offset);
            }
            return text;
        }

        private static Dictionary<int, string> ReadTable()
        {
            Dictionary<int, string> t = new Dictionary<int, string>();
            // The manifest name must match exactly, with no namespace prefix; a null stream means
            // no resource has that name.
            Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream("strings.txt");
            if (s == null)
            {
                throw new FileNotFoundException("embedded resource strings.txt is missing");
            }
            using (StreamReader r = new StreamReader(s, Encoding.UTF8))
            {
                string line;
                while ((line = r.ReadLine()) != null)
                {
                    int tab = line.IndexOf('\t');
                    // Skips lines with no tab and lines whose tab comes first (an empty key).
                    if (tab < 1)
                    {
                        continue;
                    }
                    // A key that is not an integer makes int.Parse throw; a repeated key keeps the
                    // later line. The two characters backslash and n become a real newline, so
                    // "1<TAB>a\nb" is stored as two lines of text.
                    t[int.Parse(line.Substring(0, tab))] = line.Substring(tab + 1).Replace("\\n", "\n");
                }
            }
            return t;
        }
    }
}
