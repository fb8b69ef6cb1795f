// Stand-in for SQL Server, which cannot run here: System.Data.SqlClient.SqlConnection is a SQLite
// connection (Microsoft.Data.Sqlite) whose "Data Source" is the database file; the other keys of the
// connection string are ignored. Its commands turn the few T-SQL forms that the library and
// src/schema.sql use into SQLite's (outside string literals; NVARCHAR columns compare without regard
// to case, as under SQL Server's default collation), and keep CREATE PROCEDURE bodies so that a command of
// CommandType.StoredProcedure runs the body with the call's parameters.
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlClient
{
    public class SqlConnection : SqliteConnection
    {
        public SqlConnection(string connectionString)
            : base(ToSqlite(connectionString))
        {
        }

        private static string ToSqlite(string connectionString)
        {
            var keys = new DbConnectionStringBuilder { ConnectionString = connectionString };
            return new SqliteConnectionStringBuilder { DataSource = keys.TryGetValue("Data Source", out object file) ? file.ToString() : "" }.ToString();
        }

        public override SqliteCommand CreateCommand()
        {
            return new SqlCommand { Connection = this, CommandTimeout = DefaultTimeout, Transaction = Transaction };
        }
    }

    public class SqlCommand : SqliteCommand
    {
        private const string Procedures = "CREATE TABLE IF NOT EXISTS __procedures (name TEXT PRIMARY KEY, body TEXT NOT NULL)";
        private static readonly Regex CreateProcedure = new Regex(@"^\s*CREATE\s+PROC(?:EDURE)?\s+\[?(\w+)\]?(.*?)\bAS\b(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private CommandType _commandType = CommandType.Text;
        private bool _resolved;

        public override CommandType CommandType
        {
            get { return _commandType; }
            set { _commandType = value; }
        }

        public override string CommandText
        {
            get { return base.CommandText; }
            set { base.CommandText = ToSqlite(value); }
        }

        /// <summary>Rewrites the T-SQL outside string literals; the literals' values stay as they are.</summary>
        public static string ToSqlite(string sql)
        {
            if (sql == null)
                return sql;
            return Regex.Replace(sql, @"'(?:[^']|'')*'|[^']+", part => part.Value[0] == '\'' ? part.Value : Rewrite(part.Value));
        }

        private static string Rewrite(string sql)
        {
            sql = Regex.Replace(sql, @"\[dbo\]\.|\bdbo\.", "", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\bNVARCHAR\s*\(\s*\w+\s*\)", "TEXT COLLATE NOCASE", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"SCOPE_IDENTITY\(\)", "last_insert_rowid()", RegexOptions.IgnoreCase);
            return Regex.Replace(sql, @"\bINT\s+IDENTITY\s*\(\s*1\s*,\s*1\s*\)", "INTEGER", RegexOptions.IgnoreCase);
        }

        public override int ExecuteNonQuery()
        {
            Match procedure = CreateProcedure.Match(CommandText);
            if (_commandType == CommandType.Text && procedure.Success)
            {
                using (var store = new SqliteCommand(Procedures + ";INSERT OR REPLACE INTO __procedures (name, body) VALUES (@name, @body)", Connection))
                {
                    store.Parameters.AddWithValue("@name", procedure.Groups[1].Value);
                    store.Parameters.AddWithValue("@body", procedure.Groups[3].Value.Trim());
                    return store.ExecuteNonQuery();
                }
            }
            return Run(() => base.ExecuteNonQuery());
        }

        public override object ExecuteScalar()
        {
            return Run(() => base.ExecuteScalar());
        }

        public override SqliteDataReader ExecuteReader(CommandBehavior behavior)
        {
            return Run(() => base.ExecuteReader(behavior));
        }

        /// <summary>A stored procedure's name is replaced by its body before the first run.</summary>
        private T Run<T>(Func<T> execute)
        {
            if (_commandType == CommandType.StoredProcedure && !_resolved)
            {
                using (var find = new SqliteCommand(Procedures + ";SELECT body FROM __procedures WHERE name = @name", Connection))
                {
                    find.Parameters.AddWithValue("@name", CommandText.Trim('[', ']', ' '));
                    base.CommandText = (find.ExecuteScalar() as string) ?? throw new InvalidOperationException("Could not find stored procedure '" + CommandText + "'.");
                }
                _resolved = true;
            }
            return execute();
        }
    }
}
