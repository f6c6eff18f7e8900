/*
 * Loads the SQLCipher native library on Windows from runtimes/win-x64/native or
 * runtimes/win-x86/native under the application base directory, chosen by process bitness, and
 * throws if the file is missing or LoadLibrary fails.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace DevExpress.XtraViewer.Cipher
{
    public static class SqlCipherNativeLoader
    {
        [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern IntPtr LoadLibrary(string lpFileName);

        public static void Load()
        {
            string baseDir = AppDomain.CurrentDomain.BaseDirectory;
            string arch = Environment.Is64BitProcess ? "win-x64" : "win-x86";

            string dllPath = Path.Combine(baseDir, "runtimes", arch, "native", "e_sqlcipher.dll");

            if (!File.Exists(dllPath))
                throw new FileNotFoundException("Không tìm thấy e_sqlcipher.dll", dllPath);

            IntPtr ptr = LoadLibrary(dllPath);
            if (ptr == IntPtr.Zero)
            {
                // SetLastError on the import makes this the error code that LoadLibrary left.
                int err = Marshal.GetLastWin32Error();
                throw new Exception("Không load được e_sqlcipher.dll. Win32Error=" + err);
            }
        }
    }
}
