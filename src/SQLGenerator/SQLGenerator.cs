/*
 * Builds SQL statement text and returns it as strings, without touching a database. SELECT and
 * DELETE text is put together here. Insert, upsert and update convert the value dictionary to
 * strings and hand the work to DBTable. Upsert and update first collect the key column values from
 * the caller's original dictionary. The shorter overloads forward to the fullest form, filling in
 * null for the parts they omit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Library.Models;
using Library.SQLGenerator;

namespace Library.SQLGenerator
{
    public static class SQLGenerator
    {

        /// <summary>
        /// Forwards with neither a filter nor an ordering.
        /// </summary>
        public static string GenerateSelect(string table, List<string> fields)
        {
            return GenerateSelect(table, fields, null, null);
        }

        /// <summary>
        /// Forwards with no filter, keeping only the ordering.
        /// </summary>
        public static string GenerateSelect(string table, List<string> fields, List<string> OrderBy)
        {
            return GenerateSelect(table, fields, null, OrderBy);
        }

        /// <summary>
        /// Fields and order columns are joined with a bare comma, and the table is inserted as
        /// given. With table "T", fields [a,b] and order [a], the result is "SELECT a,b FROM T
        /// ORDER BY a". Filter text from DBTable.GenerateFilter sits between the FROM part and the
        /// ORDER BY part.
        /// </summary>
        public static string GenerateSelect(string table, List<string> fields, Dictionary<string, string> filter, List<string> OrderBy)
        {
            string sql = "";
            sql = string.Format("SELECT {0} FROM {1} ", string.Join(",", fields), table);
            if (filter != null)
                sql += DBTable.GenerateFilter(filter);
            if (OrderBy != null)
            {
                sql += " ORDER BY ";
                sql += string.Join(",", OrderBy);
            }

            return sql;
        }

        public static string GetDelete(string table, params object[] filters)
        {
            // The params array is turned into a key/value dictionary by the ToDictionary extension
            // before the same build as the dictionary overload.
            return GetDelete(table, filters.ToDictionary());
        }

        public static string GetDelete(string table, Dictionary<string, string> filters)
        {
            string sql = string.Format("DELETE FROM " + table + " WHERE ");
            List<string> keys = filters.Keys.ToList();
            foreach (string key in keys)
            {
                // Every key after the first is preceded by AND. For {id:"1", name:"O'Brien"} the
                // result is "DELETE FROM T WHERE  id = '1'  AND  name = 'O''Brien' ". An empty
                // dictionary yields "DELETE FROM T WHERE " with no condition.
                if (keys.IndexOf(key) > 0)
                    sql += " AND ";
                // Each value is quoted, with single quotes doubled, while keys are inserted as
                // given. A null value throws on Replace.
                sql += string.Format(" {0} = '{1}' ", key, filters[key].Replace("'", "''"));
            }
            return sql;
        }

        public static string GetInsert(string table, Dictionary<string, object> insert_list)
        {
            string sql = "";
            Dictionary<string, string> fields = insert_list.ConvertToStringValues();
            // DBTable gets an empty key list here, because a plain insert needs no key columns.
            DBTable dbTable = new DBTable(table, fields, new List<string> { });
            sql = dbTable.GenerateInsert(fields, null, true);
            // Appends a semicolon and line break, so the output of several calls can be
            // concatenated as separate statements.
            return sql + ";\r\n";
        }

        /// <summary>Get update or insert</summary>
        /// <param name="table">Table name</param>
        /// <param name="insert_list">field names and values</param>
        /// <param name="parameters">Table keys</param>
        public static string GetUpsert(string table, Dictionary<string, object> insert_list, params string[] parameters)
        {
            // The params keys become a list, and the defaults apply: keys excluded from the
            // update, empty strings allowed.
            return GetUpsert(table, insert_list, parameters.ToList());
        }

        /// <summary>Get update or insert</summary>
        /// <param name="table">Table name</param>
        /// <param name="insert_list">field names and values</param>
        /// <param name="primary_keys">Table keys</param>
        /// <param name="isIncludePrimary">bool  - Include the primary keys in update</param>
        /// <param name="AllowedEmptyString">bool  - Set if empty values are allowed</param>
        public static string GetUpsert(string table, Dictionary<string, object> insert_list, List<string> primary_keys, bool isIncludePrimary = false, bool AllowedEmptyString = true)
        {
            // Forwards with no compare column or compare value.
            return GetUpsert(table, insert_list, primary_keys, null, null, isIncludePrimary, AllowedEmptyString);
        }

        /// <summary>Get update or insert</summary>
        /// <param name="table">Table name</param>
        /// <param name="insert_list">field names and values</param>
        /// <param name="primary_keys">Table keys</param>
        /// <param name="compare_field">Column name for additional filtering</param>
        /// <param name="compare_value">Value for forced update</param>
        /// <param name="isIncludePrimary">bool  - Include the primary keys in update</param>
        /// <param name="AllowedEmptyString">bool  - Set if empty values are allowed</param>
        public static string GetUpsert(string table, Dictionary<string, object> insert_list, List<string> primary_keys, string compare_field, string compare_value, bool isIncludePrimary = false, bool AllowedEmptyString = true)
        {
            string sql = "";
            Dictionary<string, string> fields = insert_list.ConvertToStringValues();
            DBTable dbTable = new DBTable(table, fields, primary_keys);
            Dictionary<string, string> primaries = new Dictionary<string, string>();
            // Each listed key must be present in insert_list, or the lookup throws. A null value
            // throws on ToString, and a repeated key name throws on Add.
            foreach (string primary in primary_keys)
            {
                primaries.Add(primary, insert_list[primary].ToString());
            }
            // The DBTable result is returned unchanged, with no terminator appended, unlike
            // GetInsert.
            sql += dbTable.GenerateCreateUpdate(fields, primaries, compare_field, compare_value, isIncludePrimary, AllowedEmptyString);
            return sql;
        }

        public static string GetUpdate(string table, Dictionary<string, object> insert_list, List<string> primary_keys)
        {
            return GetUpdate(table, insert_list, primary_keys, null, null);
        }

        public static string GetUpdate(string table, Dictionary<string, object> insert_list, List<string> primary_keys, string compare_field, string compare_value)
        {
            string sql = "";
            Dictionary<string, string> fields = insert_list.ConvertToStringValues();
            DBTable dbTable = new DBTable(table, fields, primary_keys);
            // Key values are collected exactly as in GetUpsert, from the original objects rather
            // than the converted strings.
            Dictionary<string, string> primaries = new Dictionary<string, string>();
            foreach (string primary in primary_keys)
            {
                primaries.Add(primary, insert_list[primary].ToString());
            }
            sql = dbTable.GenerateUpdate(fields, primaries, compare_field, compare_value, false);
            return sql;
        }

        public static string GetWhereClause(IDictionary<string, string> filters)
        {
            // Returns the same filter text that GenerateSelect appends when a filter is given.
            return DBTable.GenerateFilter(filters);
        }
    }
}
