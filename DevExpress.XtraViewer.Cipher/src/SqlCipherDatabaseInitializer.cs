using System;
using System.IO;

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

                // The state is checked again after encrypting, so an export that silently did
                // nothing is reported as an error.
                var newState = SqlCipherChecker.CheckState(dbPath, password);
                if (newState != SqlCipherDbState.EncryptedWithPassword)
                    throw new Exception("Mã hóa database không thành công.");

                return;
            }

            throw new Exception("Không mở được database. Có thể sai mật khẩu hoặc file không đúng chuẩn SQLCipher.");
        }

        private static void EncryptPlainDatabase(string dbPath, string password)
        {
            // SQLCipher's rekey does nothing on a database that was never keyed, so the plain file
            // is exported into an encrypted copy that then replaces the original.
            var encryptedPath = dbPath + ".encrypting";
            SqlCipherExportHelper.CreateCipherDbFromPlainDb(dbPath, encryptedPath, password);
            File.Move(encryptedPath, dbPath, true);
        }
    }
}
