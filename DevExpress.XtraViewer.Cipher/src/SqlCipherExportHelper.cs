/*
 * Copies a database between encrypted and plain forms with SQLCipher's sqlcipher_export function.
 * Each method opens a connection on the source file, attaches the target file under a fixed alias,
 * exports the main database into it and detaches. Exceptions are not caught; the using blocks
 * still close the connection.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using Microsoft.Data.Sqlite;

namespace DevExpress.XtraViewer.Cipher
{
    public static class SqlCipherExportHelper
    {
        /// <summary>
        /// These methods open their own connections, so SqlCipherDb's static constructor must
        /// load the cipher library before the first of them.
        /// </summary>
        static SqlCipherExportHelper()
        {
            RuntimeHelpers.RunClassConstructor(typeof(SqlCipherDb).TypeHandle);
        }

        public static void ExportToPlainDatabase(
            string sourceCipherDb,
            string password,
            string targetPlainDb,
            bool overwriteTarget = true)
        {
            // Blank paths, not only null ones, throw ArgumentNullException here.
            if (string.IsNullOrWhiteSpace(sourceCipherDb))
                throw new ArgumentNullException(nameof(sourceCipherDb));

            if (!File.Exists(sourceCipherDb))
                throw new FileNotFoundException(sourceCipherDb);

            if (string.IsNullOrWhiteSpace(targetPlainDb))
                throw new ArgumentNullException(nameof(targetPlainDb));

            // With overwriteTarget false, an existing target is left in place and attached as it
            // is.
            if (overwriteTarget && File.Exists(targetPlainDb))
                File.Delete(targetPlainDb);

            using (var conn = new SqliteConnection($"Data Source={sourceCipherDb}"))
            {
                conn.Open();

                using (var cmd = conn.CreateCommand())
                {
                    // The source must be keyed before any statement reads it.
                    cmd.CommandText = $"PRAGMA key = '{EscapeSql(password)}';";
                    cmd.ExecuteNonQuery();

                    // Attach plaintext db
                    cmd.CommandText =
                        $"ATTACH DATABASE '{EscapeSql(targetPlainDb)}' AS plaintext KEY '';";
                    cmd.ExecuteNonQuery();

                    // Export
                    cmd.CommandText = "SELECT sqlcipher_export('plaintext');";
                    // Copies the schema and all rows from the keyed main database into the
                    // attached one.
                    cmd.ExecuteNonQuery();

                    cmd.CommandText = "DETACH DATABASE plaintext;";
                    cmd.ExecuteNonQuery();
                }
            }
        }
        /// <summary>
        /// Same quoting as SqlCipherDb uses: single quotes are doubled and null becomes empty.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return (value ?? string.Empty).Replace("'", "''");
        }

        /// <summary>
        /// Writes an encrypted copy of a plain database to cipherDbPath under cipherPassword; the
        /// plain file is not changed.
        /// </summary>
        public static void CreateCipherDbFromPlainDb(
            string plainDbPath,
            string cipherDbPath,
            string cipherPassword,
            bool overwriteCipherDb = true)
        {
            if (string.IsNullOrWhiteSpace(plainDbPath))
                throw new ArgumentException("DB runtime/plain không hợp lệ.", nameof(plainDbPath));

            if (string.IsNullOrWhiteSpace(cipherDbPath))
                throw new ArgumentException("DB cipher không hợp lệ.", nameof(cipherDbPath));

            // No existence check is made on plainDbPath; opening a missing path creates an empty
            // file, whose export gives an empty encrypted database.
            var plainDir = Path.GetDirectoryName(plainDbPath);
            if (!string.IsNullOrWhiteSpace(plainDir) && !Directory.Exists(plainDir))
                Directory.CreateDirectory(plainDir);

            var cipherDir = Path.GetDirectoryName(cipherDbPath);
            if (!string.IsNullOrWhiteSpace(cipherDir) && !Directory.Exists(cipherDir))
                Directory.CreateDirectory(cipherDir);

            // Deleting first makes the export start from an empty file; with overwriteCipherDb
            // false, an existing file is attached as it is.
            if (overwriteCipherDb && File.Exists(cipherDbPath))
                File.Delete(cipherDbPath);

            using (var conn = new SqliteConnection($"Data Source={plainDbPath}"))
            {
                conn.Open();

                using (var cmd = conn.CreateCommand())
                {
                    // Attaching with KEY creates the target file if needed and encrypts it under
                    // cipherPassword.
                    cmd.CommandText =
                        $"ATTACH DATABASE '{EscapeSql(cipherDbPath)}' AS encrypted KEY '{EscapeSql(cipherPassword)}';";
                    cmd.ExecuteNonQuery();

                    cmd.CommandText = "SELECT sqlcipher_export('encrypted');";
                    cmd.ExecuteNonQuery();

                    cmd.CommandText = "DETACH DATABASE encrypted;";
                    cmd.ExecuteNonQuery();
                }
            }
        }
    }
}
