/*
 * Wraps one Microsoft.Data.Sqlite connection to a SQLCipher database and runs SQL on it through
 * Dapper. The static constructor loads the native cipher library before any connection exists.
 * Open keys the connection and proves the key with a test read before wrapping it. Names spliced
 * into SQL are checked against an identifier pattern, and paths and passwords go into quoted
 * literals with doubled quotes. After Dispose, every public instance member but CanRead and
 * Dispose throws ObjectDisposedException.
 */
using Dapper;
using Microsoft.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace DevExpress.XtraViewer.Cipher
{
    public sealed class SqlCipherDb : IDisposable
    {
        /// <summary>
        /// Owned by this instance and closed by Dispose.
        /// </summary>
        private readonly SqliteConnection _connection;
        /// <summary>
        /// Set once by Dispose and read by EnsureNotDisposed.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Runs once, before first use of the type; if loading or initialising fails, the exception
        /// surfaces as TypeInitializationException and the type cannot be used for the rest of the
        /// process.
        /// </summary>
        static SqlCipherDb()
        {
            SqlCipherNativeLoader.Load();
            SQLitePCL.Batteries_V2.Init();
        }

        private SqlCipherDb(SqliteConnection connection)
        {
            _connection = connection;
        }

        public SqliteConnection Connection
        {
            get
            {
                EnsureNotDisposed();
                return _connection;
            }
        }

        /// <summary>
        /// Returns an open, keyed connection whose key has been proven by a read; foreign key
        /// enforcement is a per-connection setting, so it is turned on here for each new connection
        /// when foreignKeys is true.
        /// </summary>
        public static SqlCipherDb Open(string dbPath, string password, bool foreignKeys = true)
        {
            if (string.IsNullOrWhiteSpace(dbPath))
                throw new ArgumentException("Đường dẫn database không hợp lệ.", nameof(dbPath));

            var conn = new SqliteConnection($"Data Source={dbPath}");

            try
            {
                conn.Open();

                // The key is set before any statement reads the file, as SQLCipher needs.
                ExecuteRaw(conn, $"PRAGMA key = '{EscapeSql(password)}';");

                if (foreignKeys)
                    ExecuteRaw(conn, "PRAGMA foreign_keys = ON;");

                using (var test = conn.CreateCommand())
                {
                    test.CommandText = "SELECT count(*) FROM sqlite_master;";
                    test.ExecuteScalar();
                }
            }
            catch
            {
                // The connection is disposed on any failure, since the caller never receives it.
                conn.Dispose();
                throw;
            }

            return new SqlCipherDb(conn);
        }

        /// <summary>
        /// Only missing directories are created here; a missing file is then created by the open
        /// itself and keyed with password.
        /// </summary>
        public static SqlCipherDb CreateOrOpen(string dbPath, string password, bool foreignKeys = true)
        {
            var directory = Path.GetDirectoryName(dbPath);
            if (!string.IsNullOrWhiteSpace(directory) && !Directory.Exists(directory))
                Directory.CreateDirectory(directory);

            return Open(dbPath, password, foreignKeys);
        }

        public void Attach(string dbPath, string alias, string password = null)
        {
            EnsureNotDisposed();
            CheckIdentifier(alias, nameof(alias));

            if (string.IsNullOrWhiteSpace(dbPath))
                throw new ArgumentException("Đường dẫn database attach không hợp lệ.", nameof(dbPath));

            string sql;

            // Without a password the ATTACH statement has no KEY clause.
            if (string.IsNullOrEmpty(password))
                sql = $"ATTACH DATABASE '{EscapeSql(dbPath)}' AS {alias};";
            else
                sql = $"ATTACH DATABASE '{EscapeSql(dbPath)}' AS {alias} KEY '{EscapeSql(password)}';";

            ExecuteRaw(_connection, sql);
        }

        public void Detach(string alias)
        {
            EnsureNotDisposed();
            CheckIdentifier(alias, nameof(alias));
            ExecuteRaw(_connection, $"DETACH DATABASE {alias};");
        }

        public int Execute(string sql, object param = null, IDbTransaction transaction = null)
        {
            EnsureNotDisposed();
            return _connection.Execute(sql, param, transaction);
        }

        public List<T> Query<T>(string sql, object param = null, IDbTransaction transaction = null)
        {
            EnsureNotDisposed();
            return _connection.Query<T>(sql, param, transaction, true).ToList();
        }

        public T QueryFirstOrDefault<T>(string sql, object param = null, IDbTransaction transaction = null)
        {
            EnsureNotDisposed();
            return _connection.QueryFirstOrDefault<T>(sql, param, transaction);
        }

        public T QuerySingleOrDefault<T>(string sql, object param = null, IDbTransaction transaction = null)
        {
            EnsureNotDisposed();
            // Dapper throws when the query yields more than one row.
            return _connection.QuerySingleOrDefault<T>(sql, param, transaction);
        }

        public T ExecuteScalar<T>(string sql, object param = null, IDbTransaction transaction = null)
        {
            EnsureNotDisposed();
            return _connection.ExecuteScalar<T>(sql, param, transaction);
        }

        public IDbTransaction BeginTransaction()
        {
            EnsureNotDisposed();
            // The caller owns the transaction and must pass it to later calls that should join it.
            return _connection.BeginTransaction();
        }

        public List<SqliteColumnInfo> GetTableInfo(string tableName, string schema = null)
        {
            EnsureNotDisposed();

            CheckIdentifier(tableName, nameof(tableName));

            if (!string.IsNullOrWhiteSpace(schema))
                CheckIdentifier(schema, nameof(schema));

            var sql = string.IsNullOrWhiteSpace(schema)
                ? $"PRAGMA table_info({tableName});"
                : $"PRAGMA {schema}.table_info({tableName});";

            return Query<SqliteColumnInfo>(sql);
        }

        public bool ColumnExists(string tableName, string columnName, string schema = null)
        {
            CheckIdentifier(columnName, nameof(columnName));

            var columns = GetTableInfo(tableName, schema);

            return columns.Any(x =>
                string.Equals(x.name, columnName, StringComparison.OrdinalIgnoreCase));
        }

        public void AddColumnIfMissing(
            string tableName,
            string columnName,
            string columnDefinition,
            string schema = null,
            IDbTransaction transaction = null)
        {
            EnsureNotDisposed();

            CheckIdentifier(tableName, nameof(tableName));
            CheckIdentifier(columnName, nameof(columnName));

            if (!string.IsNullOrWhiteSpace(schema))
                CheckIdentifier(schema, nameof(schema));

            if (string.IsNullOrWhiteSpace(columnDefinition))
                throw new ArgumentException("Định nghĩa cột không hợp lệ.", nameof(columnDefinition));

            // An existing column makes the call a no-op, so it can be repeated.
            if (ColumnExists(tableName, columnName, schema))
                return;

            var schemaPrefix = string.IsNullOrWhiteSpace(schema) ? "" : $"{schema}.";

            // columnDefinition goes in as given and is only checked for blank; schema aux, table
            // Items, column Note and definition TEXT DEFAULT '' give ALTER TABLE aux.Items ADD
            // COLUMN Note TEXT DEFAULT ''.
            var sql = $"ALTER TABLE {schemaPrefix}{tableName} ADD COLUMN {columnName} {columnDefinition};";

            Execute(sql, null, transaction);
        }

        public bool TableExists(string tableName, string schema = null)
        {
            EnsureNotDisposed();

            CheckIdentifier(tableName, nameof(tableName));

            var schemaPrefix = string.IsNullOrWhiteSpace(schema) ? "" : $"{schema}.";

            if (!string.IsNullOrWhiteSpace(schema))
                CheckIdentifier(schema, nameof(schema));

            var sql = $@"
SELECT COUNT(1)
FROM {schemaPrefix}sqlite_master
WHERE type = 'table'
  AND name = @Name;";

            // The name is bound as a parameter and compared with =, which in SQLite is
            // case-sensitive by default, unlike ColumnExists; only type table counts, so a view of
            // that name gives false.
            return ExecuteScalar<int>(sql, new { Name = tableName }) > 0;
        }

        public List<string> GetTableNames(string schema = null)
        {
            EnsureNotDisposed();

            if (!string.IsNullOrWhiteSpace(schema))
                CheckIdentifier(schema, nameof(schema));

            var schemaPrefix = string.IsNullOrWhiteSpace(schema) ? "" : $"{schema}.";

            var sql = $@"
SELECT name
FROM {schemaPrefix}sqlite_master
WHERE type = 'table'
ORDER BY name;";

            // Internal tables such as sqlite_sequence are included when present.
            return Query<string>(sql);
        }

        public void ChangePassword(string newPassword)
        {
            EnsureNotDisposed();
            // Re-encrypts the open database under newPassword; this connection stays usable, and
            // later opens need the new password.
            ExecuteRaw(_connection, $"PRAGMA rekey = '{EscapeSql(newPassword)}';");
        }

        public bool CanRead()
        {
            // Any exception, ObjectDisposedException after Dispose included, gives false.
            try
            {
                ExecuteScalar<int>("SELECT count(*) FROM sqlite_master;");
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Skips the disposal check, so Open can use it before an instance exists.
        /// </summary>
        private static void ExecuteRaw(SqliteConnection conn, string sql)
        {
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = sql;
                cmd.ExecuteNonQuery();
            }
        }

        private static string EscapeSql(string value)
        {
            // Doubles single quotes so the value fits a quoted literal: a'b becomes a''b, and null
            // becomes empty.
            return (value ?? string.Empty).Replace("'", "''");
        }

        private static void CheckIdentifier(string value, string paramName)
        {
            if (string.IsNullOrWhiteSpace(value))
                throw new ArgumentException("Tên không hợp lệ.", paramName);

            // Letters, digits and underscores, not starting with a digit: main and aux_1 pass,
            // while 1x and my-db throw.
            if (!Regex.IsMatch(value, "^[A-Za-z_][A-Za-z0-9_]*$"))
                throw new ArgumentException($"Tên không hợp lệ: {value}", paramName);
        }

        private void EnsureNotDisposed()
        {
            if (_disposed)
                throw new ObjectDisposedException(nameof(SqlCipherDb));
        }

        /// <summary>
        /// A second call returns at once; only the first disposes the connection.
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
                return;

            _connection.Dispose();
            _disposed = true;
        }
    }
}
