/*
 * Classifies a database file as plain SQLite, SQLCipher-encrypted under a given password, or
 * unreadable, by trying to read its schema table. Each probe opens and closes its own connection
 * and turns any exception into false.
 */
using Microsoft.Data.Sqlite;
using System.Runtime.CompilerServices;

namespace DevExpress.XtraViewer.Cipher
{
    public static class SqlCipherChecker
    {
        /// <summary>
        /// These methods open their own connections, so SqlCipherDb's static constructor must
        /// load the cipher library before the first of them.
        /// </summary>
        static SqlCipherChecker()
        {
            RuntimeHelpers.RunClassConstructor(typeof(SqlCipherDb).TypeHandle);
        }

        public static SqlCipherDbState CheckState(string dbPath, string password)
        {
            // The keyless probe runs first, so a file that reads without a key is reported as
            // plain whatever password is passed.
            if (CanReadWithoutPassword(dbPath))
                return SqlCipherDbState.PlainDatabase;

            if (CanReadWithPassword(dbPath, password))
                return SqlCipherDbState.EncryptedWithPassword;

            return SqlCipherDbState.CannotOpen;
        }

        public static bool CanReadWithoutPassword(string dbPath)
        {
            try
            {
                using (var conn = new SqliteConnection($"Data Source={dbPath}"))
                {
                    conn.Open();

                    using (var cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = "SELECT count(*) FROM sqlite_master;";
                        // Opening does not read the file; this query is what fails on an encrypted
                        // or non-SQLite file.
                        cmd.ExecuteScalar();
                    }
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        public static bool CanReadWithPassword(string dbPath, string password)
        {
            try
            {
                // Open already runs the same test read, so a wrong password throws there and is
                // caught as false.
                using (var db = SqlCipherDb.Open(dbPath, password))
                {
                    return db.CanRead();
                }
            }
            catch
            {
                return false;
            }
        }
    }
}
