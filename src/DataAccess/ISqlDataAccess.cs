/*
 * Async contract for running SQL text or stored procedures with typed parameters and mapped
 * results.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Library.DataAccess
{
    public interface ISqlDataAccess
    {
        Task<IEnumerable<T>> ExecuteQuery<T, U>(string sql, U parameters);

        Task<IEnumerable<T>> ExecuteStoreProcedure<T, U>(string sp, U parameters);

        Task ExecuteNonQuery<T>(string sql, T parameters);
    }
}
