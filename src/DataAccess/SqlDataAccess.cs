using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Threading.Tasks;

namespace Library.DataAccess
{
    public class SqlDataAccess : ISqlDataAccess
    {
        private readonly string _constring;

        public SqlDataAccess(string constring)
        {
            _constring = constring;
        }

        /// <summary>
        /// A new connection is built from the stored string on each call. Awaiting inside the using
        /// keeps it open until the query completes, then disposes it.
        /// </summary>
        public async Task<IEnumerable<T>> ExecuteStoreProcedure<T, U>(string sp, U parameters)
        {
            using (IDbConnection db = new SqlConnection(_constring))
            {
                // sp is the procedure name, and parameters supplies its arguments.
                return await SQLHelper.SqlMapper.QueryAsync<T>(db, sp, parameters, null, null, CommandType.StoredProcedure);
            }
        }

        public async Task<IEnumerable<T>> ExecuteQuery<T, U>(string sql, U parameters)
        {
            using (IDbConnection db = new SqlConnection(_constring))
            {
                // Rows are mapped to T, and parameters of type U are bound to the SQL text.
                return await SQLHelper.SqlMapper.QueryAsync<T>(db, sql, parameters, null, null, CommandType.Text);
            }
        }

        public async Task ExecuteNonQuery<T>(string sql, T parameters)
        {
            using (IDbConnection db = new SqlConnection(_constring))
            {
                // Runs the command without returning rows; any result from ExecuteAsync is
                // discarded.
                await SQLHelper.SqlMapper.ExecuteAsync(db, sql, parameters, null, null, CommandType.Text);
            }
        }
    }
}
