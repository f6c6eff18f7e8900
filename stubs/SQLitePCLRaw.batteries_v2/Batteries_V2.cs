// Stand-in for SQLitePCLRaw.bundle_e_sqlcipher, which is not served: hands SQLitePCLRaw's
// "sqlite3" provider the SQLCipher library that SqlCipherNativeLoader loads from
// runtimes/win-x64/native/e_sqlcipher.dll (here a copy of Debian's libsqlcipher.so.0).
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace SQLitePCL
{
    public static class Batteries_V2
    {
        private static readonly object Gate = new object();
        private static bool _done;

        /// <summary>
        /// Called by SqlCipherDb and by Microsoft.Data.Sqlite; only the first call does the work.
        /// </summary>
        public static void Init()
        {
            lock (Gate)
            {
                if (_done)
                    return;

                var path = Path.Combine(AppContext.BaseDirectory, "runtimes",
                    Environment.Is64BitProcess ? "win-x64" : "win-x86", "native", "e_sqlcipher.dll");
                NativeLibrary.SetDllImportResolver(typeof(SQLite3Provider_sqlite3).Assembly,
                    (name, assembly, searchPath) => name == "sqlite3" ? NativeLibrary.Load(path) : IntPtr.Zero);
                raw.SetProvider(new SQLite3Provider_sqlite3());
                _done = true;
            }
        }
    }
}
