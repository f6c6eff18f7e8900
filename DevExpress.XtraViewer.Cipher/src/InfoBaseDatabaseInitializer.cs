/*
 * Makes sure an encrypted configuration database holds its tables, and opens one for reading.
 * EnsureCreated opens or creates the file through SqlCipherDb.CreateOrOpen, checks three tables,
 * and creates only the missing ones from embedded SQL scripts inside one transaction. OpenRead
 * instead requires the file to exist and checks two of those tables. It then switches the
 * connection to read-only queries before handing it to the caller, who owns and disposes it.
 */
using DevExpress.Data.SqlResources;
using System;
using System.IO;

namespace DevExpress.XtraViewer.Cipher
{
    public static class InfoBaseDatabaseInitializer
    {
        public static bool EnsureCreated(string dbPath, string password)
        {
            if (string.IsNullOrWhiteSpace(dbPath))
                throw new ArgumentException("Đường dẫn database không hợp lệ.", nameof(dbPath));

            if (string.IsNullOrWhiteSpace(password))
                throw new ArgumentException("Mật khẩu database không hợp lệ.", nameof(password));

            var directory = Path.GetDirectoryName(dbPath);
            if (!string.IsNullOrWhiteSpace(directory) && !Directory.Exists(directory))
                Directory.CreateDirectory(directory);

            using (var db = SqlCipherDb.CreateOrOpen(dbPath, password))
            {
                var hasCategory = db.TableExists("FCategoryReadExcel");
                var hasInfo = db.TableExists("FInfoReadExcel");
                var hasCodeMapping = db.TableExists("FCodeMapping");

                // Returns false when all three tables exist, so true means at least one table was
                // created in this call; a file holding only FInfoReadExcel gets the other two.
                if (hasCategory && hasInfo && hasCodeMapping) return false;

                // One transaction covers every create, so a failing script leaves none of this
                // call's tables behind.
                using (var tx = db.BeginTransaction())
                {
                    try
                    {
                        var assembly = SqlResourceAssembly.Current;

                        if (!hasCategory)
                            db.ExecuteSqlResource(assembly, SqlScripts.FCategoryReadExcel.CreateTable, null, tx);

                        if (!hasInfo)
                            db.ExecuteSqlResource(assembly, SqlScripts.FInfoReadExcel.CreateTable, null, tx);

                        if (!hasCodeMapping)
                            db.ExecuteSqlResource(assembly, SqlScripts.FCodeMapping.CreateTable, null, tx);

                        tx.Commit();
                        return true;
                    }
                    catch
                    {
                        tx.Rollback();
                        throw;
                    }
                }
            }
        }

        public static SqlCipherDb OpenRead(string dbPath, string password)
        {
            if (string.IsNullOrWhiteSpace(dbPath))
                throw new ArgumentException("Đường dẫn database không hợp lệ.", nameof(dbPath));

            if (string.IsNullOrWhiteSpace(password))
                throw new ArgumentException("Mật khẩu database không hợp lệ.", nameof(password));

            // Checked here because opening a missing path would create an empty file instead of
            // failing.
            if (!File.Exists(dbPath))
                throw new FileNotFoundException("Không tìm thấy database cấu hình.", dbPath);

            var db = SqlCipherDb.Open(dbPath, password);

            try
            {
                if (!db.TableExists("FCategoryReadExcel"))
                    throw new Exception("Database thiếu bảng FCategoryReadExcel.");

                if (!db.TableExists("FInfoReadExcel"))
                    throw new Exception("Database thiếu bảng FInfoReadExcel.");

                // From here on the connection rejects writes; FCodeMapping is not required for
                // reading.
                db.Execute("PRAGMA query_only = ON;");
            }
            catch
            {
                // Any failure after Open, a missing table included, disposes the connection,
                // because the caller never receives the instance.
                db.Dispose();
                throw;
            }

            return db;
        }
    }
}
