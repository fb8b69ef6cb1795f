using System.Collections.Generic;
using System.Linq;

namespace Library.SQLGenerator
{
    /// <summary>
    /// Writes the SQL text of one table; values are written as quoted literals, a quote doubled.
    /// </summary>
    public class DBTable
    {
        private readonly string _table;
        private readonly Dictionary<string, string> _fields;
        private readonly List<string> _primaryKeys;

        public DBTable(string table, Dictionary<string, string> fields, List<string> primaryKeys)
        {
            _table = table;
            _fields = fields;
            _primaryKeys = primaryKeys ?? new List<string>();
        }

        private static string Quote(string value)
        {
            return value == null ? "NULL" : "'" + value.Replace("'", "''") + "'";
        }

        private static string Conditions(IDictionary<string, string> filter)
        {
            return string.Join(" AND ", filter.Select(f => f.Value == null ? f.Key + " IS NULL" : f.Key + " = " + Quote(f.Value)));
        }

        /// <summary>" WHERE a = 'x' AND b = 'y'", or "" when there is no filter.</summary>
        public static string GenerateFilter(IDictionary<string, string> filter)
        {
            return filter == null || filter.Count == 0 ? string.Empty : " WHERE " + Conditions(filter);
        }

        private Dictionary<string, string> Columns(Dictionary<string, string> fields, List<string> excludedColumns, bool AllowedEmptyString)
        {
            return (fields ?? _fields)
                .Where(f => excludedColumns == null || !excludedColumns.Contains(f.Key, System.StringComparer.OrdinalIgnoreCase))
                .Where(f => AllowedEmptyString || !string.IsNullOrEmpty(f.Value))
                .ToDictionary(f => f.Key, f => f.Value);
        }

        public string GenerateInsert(Dictionary<string, string> fields, List<string> excludedColumns, bool AllowedEmptyString)
        {
            var columns = Columns(fields, excludedColumns, AllowedEmptyString);
            return "INSERT INTO " + _table + " (" + string.Join(", ", columns.Keys) + ") VALUES (" + string.Join(", ", columns.Values.Select(Quote)) + ")";
        }

        /// <summary>
        /// UPDATE of the row the primaries name; compare_field, when given, must also equal
        /// compare_value.
        /// </summary>
        public string GenerateUpdate(Dictionary<string, string> fields, Dictionary<string, string> primaries, string compare_field, string compare_value, bool isIncludePrimary, bool AllowedEmptyString = true)
        {
            var columns = Columns(fields, isIncludePrimary ? null : primaries.Keys.Concat(_primaryKeys).ToList(), AllowedEmptyString);
            var filter = new Dictionary<string, string>(primaries);
            if (!string.IsNullOrEmpty(compare_field))
                filter[compare_field] = compare_value;
            return "UPDATE " + _table + " SET " + string.Join(", ", columns.Select(c => c.Key + " = " + Quote(c.Value))) + GenerateFilter(filter);
        }

        /// <summary>
        /// The update, then an insert of the row when no row holds the primaries.
        /// </summary>
        public string GenerateCreateUpdate(Dictionary<string, string> fields, Dictionary<string, string> primaries, string compare_field, string compare_value, bool isIncludePrimary, bool AllowedEmptyString)
        {
            var columns = Columns(fields, null, AllowedEmptyString);
            return GenerateUpdate(fields, primaries, compare_field, compare_value, isIncludePrimary, AllowedEmptyString) + ";\r\n"
                + "INSERT INTO " + _table + " (" + string.Join(", ", columns.Keys) + ") SELECT " + string.Join(", ", columns.Values.Select(Quote))
                + " WHERE NOT EXISTS (SELECT 1 FROM " + _table + GenerateFilter(primaries) + ");\r\n";
        }
    }
}
