/*
 * Turns lists of definition entries into tab-separated text and back by reflection. Write emits a
 * header of every public readable and writable property name, then one line per entry. Read maps
 * header names back to properties and converts each cell with Convert.ChangeType. Both sides use
 * the invariant culture, so files don't depend on the machine's locale.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Ixsarix.Pegasus.Data.DefinitionDatabase.Converter
{
    /// <summary>
    /// The table format: a header line of property names, then one tab-separated line per entry,
    /// values in the invariant culture. Columns are matched by name; unknown ones are skipped and
    /// missing ones keep their default.
    /// </summary>
    public static class DefinitionTableConverter
    {
        private const char Separator = '\t';

        public static string Write<T>(IEnumerable<T> entries)
        {
            // OrderBy on a bool puts false first, so the properties declared on
            // IxsarixDefinitionBase (Identifier, IsActive) lead every table; the stable sort keeps
            // the rest in the order reflection gives.
            var properties = typeof(T).GetProperties().Where(x => x.CanRead && x.CanWrite).OrderBy(x => x.DeclaringType != typeof(IxsarixDefinitionBase)).ToList();
            var lines = new List<string> { string.Join(Separator.ToString(), properties.Select(x => x.Name)) };
            // A null value becomes an empty cell through Convert.ToString.
            lines.AddRange(entries.Select(entry => string.Join(Separator.ToString(), properties.Select(x => Format(x.GetValue(entry, null))))));
            return string.Join("\n", lines) + "\n";
        }

        public static List<T> Read<T>(string text) where T : new()
        {
            // Blank lines are dropped, so "\r\n" and "\n" files read alike and an empty line
            // between rows never becomes an entry.
            var lines = text.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            var result = new List<T>();
            if (lines.Length == 0)
            {
                return result;
            }

            // Header names are trimmed and matched case-sensitively; an unknown name gives null,
            // and its column is skipped below.
            var columns = lines[0].Split(Separator).Select(x => typeof(T).GetProperty(x.Trim())).ToList();
            foreach (var line in lines.Skip(1))
            {
                var entry = new T();
                var values = line.Split(Separator);
                // A row shorter than the header leaves its remaining properties at their default,
                // and cells beyond the header are ignored.
                for (var i = 0; i < values.Length && i < columns.Count; i++)
                {
                    if (columns[i] == null || !columns[i].CanWrite)
                    {
                        continue;
                    }
                    // An empty cell gives "" for a string property but throws FormatException for
                    // an int or float one; bools read back the "True"/"False" that Write produces.
                    columns[i].SetValue(entry, Convert.ChangeType(values[i], columns[i].PropertyType, CultureInfo.InvariantCulture), null);
                }
                result.Add(entry);
            }
            return result;
        }

        private static string Format(object value)
        {
            if (value is float)
            {
                // The "R" round-trip format makes a float read back bit-identical, e.g. 0.1f is
                // written as "0.1" rather than a rounded or longer form.
                return ((float)value).ToString("R", CultureInfo.InvariantCulture);
            }
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
