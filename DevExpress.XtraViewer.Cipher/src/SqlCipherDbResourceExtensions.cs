/*
 * Runs SQL text kept as assembly resources. Each method reads the named resource with
 * SqlResourceReader.Read and hands the text, with param and transaction unchanged, to the matching
 * SqlCipherDb method, so disposal checks and Dapper behaviour are those of SqlCipherDb.
 */
using System.Collections.Generic;
using System.Data;
using System.Reflection;

namespace DevExpress.XtraViewer.Cipher
{
    public static class SqlCipherDbResourceExtensions
    {
        public static int ExecuteSqlResource(
            this SqlCipherDb db,
            Assembly assembly,
            string resourceName,
            object param = null,
            IDbTransaction transaction = null)
        {
            // The resource is read on every call; nothing is cached here.
            var sql = SqlResourceReader.Read(assembly, resourceName);
            // Returns the affected-row count that Dapper reports for the script.
            return db.Execute(sql, param, transaction);
        }

        public static List<T> QuerySqlResource<T>(
            this SqlCipherDb db,
            Assembly assembly,
            string resourceName,
            object param = null,
            IDbTransaction transaction = null)
        {
            var sql = SqlResourceReader.Read(assembly, resourceName);
            return db.Query<T>(sql, param, transaction);
        }

        public static T QueryFirstOrDefaultSqlResource<T>(
            this SqlCipherDb db,
            Assembly assembly,
            string resourceName,
            object param = null,
            IDbTransaction transaction = null)
        {
            var sql = SqlResourceReader.Read(assembly, resourceName);
            // Gives the default of T when the script returns no rows.
            return db.QueryFirstOrDefault<T>(sql, param, transaction);
        }

        public static T ExecuteScalarSqlResource<T>(
            this SqlCipherDb db,
            Assembly assembly,
            string resourceName,
            object param = null,
            IDbTransaction transaction = null)
        {
            var sql = SqlResourceReader.Read(assembly, resourceName);
            return db.ExecuteScalar<T>(sql, param, transaction);
        }
    }
}
