/*
 * Keeps one keyed SqlCipherDb open for a unit of work and lets the caller attach further databases
 * to it. It runs delegates inside a transaction that commits on return and rolls back and rethrows
 * on any exception. The session owns the connection: Dispose closes it, and every other member
 * then throws ObjectDisposedException.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace DevExpress.XtraViewer.Cipher
{
    public sealed class SqlCipherWorkSession : IDisposable
    {
        private readonly SqlCipherDb _db;
        private bool _disposed;

        public SqlCipherDb Db
        {
            get
            {
                EnsureNotDisposed();
                return _db;
            }
        }

        /// <summary>
        /// If Open throws, no session exists and nothing needs disposing.
        /// </summary>
        public SqlCipherWorkSession(string mainDbPath, string mainPassword, bool foreignKeys = true)
        {
            _db = SqlCipherDb.Open(mainDbPath, mainPassword, foreignKeys);
        }

        public static SqlCipherWorkSession Open(string mainDbPath, string mainPassword, bool foreignKeys = true)
        {
            return new SqlCipherWorkSession(mainDbPath, mainPassword, foreignKeys);
        }

        public void Attach(string dbPath, string alias, string password = null)
        {
            EnsureNotDisposed();

            _db.Attach(dbPath, alias, password);
        }

        /// <summary>
        /// A null list does nothing and null items are skipped; attaches run in order, and one that
        /// throws leaves the earlier ones attached.
        /// </summary>
        public void AttachMany(IEnumerable<SqlCipherAttachInfo> attaches)
        {
            EnsureNotDisposed();

            if (attaches == null)
                return;

            foreach (var item in attaches)
            {
                if (item == null)
                    continue;

                _db.Attach(item.DbPath, item.Alias, item.Password);
            }
        }

        /// <summary>
        /// action runs its commands through the given SqlCipherDb, passing tx to each so they join
        /// the transaction.
        /// </summary>
        public void ExecuteInTransaction(Action<SqlCipherDb, IDbTransaction> action)
        {
            EnsureNotDisposed();

            if (action == null)
                throw new ArgumentNullException(nameof(action));

            using (var tx = _db.BeginTransaction())
            {
                try
                {
                    action(_db, tx);
                    tx.Commit();
                }
                catch
                {
                    tx.Rollback();
                    throw;
                }
            }
        }

        public T ExecuteInTransaction<T>(Func<SqlCipherDb, IDbTransaction, T> func)
        {
            EnsureNotDisposed();

            if (func == null)
                throw new ArgumentNullException(nameof(func));

            using (var tx = _db.BeginTransaction())
            {
                try
                {
                    var result = func(_db, tx);
                    // Commit runs before the result is returned; if Commit itself throws, the
                    // rollback below runs and no result is returned.
                    tx.Commit();
                    return result;
                }
                catch
                {
                    tx.Rollback();
                    throw;
                }
            }
        }

        public int Execute(string sql, object param = null)
        {
            EnsureNotDisposed();
            // No transaction argument is given, so these calls do not join one opened by
            // ExecuteInTransaction.
            return _db.Execute(sql, param);
        }

        public List<T> Query<T>(string sql, object param = null)
        {
            EnsureNotDisposed();
            return _db.Query<T>(sql, param);
        }

        public T QueryFirstOrDefault<T>(string sql, object param = null)
        {
            EnsureNotDisposed();
            return _db.QueryFirstOrDefault<T>(sql, param);
        }

        public T QuerySingleOrDefault<T>(string sql, object param = null)
        {
            EnsureNotDisposed();
            return _db.QuerySingleOrDefault<T>(sql, param);
        }

        public T ExecuteScalar<T>(string sql, object param = null)
        {
            EnsureNotDisposed();
            return _db.ExecuteScalar<T>(sql, param);
        }

        public void Dispose()
        {
            if (_disposed)
                return;

            // Disposing the connection also drops every database attached to it.
            _db.Dispose();
            _disposed = true;
        }

        private void EnsureNotDisposed()
        {
            if (_disposed)
                throw new ObjectDisposedException(nameof(SqlCipherWorkSession));
        }
    }

    /// <summary>
    /// One database for AttachMany; a null or empty Password attaches it with no KEY clause, and
    /// Alias must pass SqlCipherDb's identifier check.
    /// </summary>
    public class SqlCipherAttachInfo
    {
        public string DbPath { get; set; }
        public string Alias { get; set; }
        public string Password { get; set; }
    }
}
