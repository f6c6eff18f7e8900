using System;
using System.IO;
using Microsoft.Data.Sqlite;

namespace DevExpress.XtraViewer.Cipher
{
    public static class SqlCipherDatabaseInitializer
    {
        /// <summary>
        /// Leaves an already encrypted file untouched, encrypts a plain file in place, and throws
        /// when neither state applies.
        /// </summary>
        public static void EnsureEncrypted(string dbPath, string password)
        {
            if (string.IsNullOrWhiteSpace(dbPath))
                throw new ArgumentException("Đường dẫn database không hợp lệ.", nameof(dbPath));

            if (!File.Exists(dbPath))
                throw new FileNotFoundException("Không tìm thấy database.", dbPath);

            var state = SqlCipherChecker.CheckState(dbPath, password);

            if (state == SqlCipherDbState.EncryptedWithPassword)
                return;

            if (state == SqlCipherDbState.PlainDatabase)
            {
                EncryptPlainDatabase(dbPath, password);

                // The state is checked again after rekeying, so a rekey that silently did nothing
                // is reported as an error.
                var newState = SqlCipherChecker.CheckState(dbPath, password);
                if (newState != SqlCipherDbState.EncryptedWithPassword)
                    throw new Exception("Mã hóa database không thành công.");

                return;
            }

            throw new Exception("Không mở được database. Có thể sai mật khẩu hoặc file không đúng chuẩn SQLCipher.");
        }

        private static void EncryptPlainDatabase(string dbPath, string password)
        {
            using (var conn = new SqliteConnection($"Data Source={dbPath}"))
            {
                conn.Open();

                using (var cmd = conn.CreateCommand())
                {
                    // The rekey runs on a plain connection that was opened without a key. Doubling
                    // the single quotes keeps the password inside the SQL string literal.
                    cmd.CommandText = $"PRAGMA rekey = '{EscapeSql(password)}';";
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Doubles single quotes so the value stays inside a single-quoted SQL literal. For
        /// example, it's becomes it''s. A null value becomes an empty literal.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return (value ?? string.Empty).Replace("'", "''");
        }
    }
}
