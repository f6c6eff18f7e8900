using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace DevExpress.XtraViewer.Cipher
{
    public static class SqlResourceReader
    {
        /// <summary>
        /// Returns the text of the embedded script whose manifest name is resourceName or ends with
        /// "." + resourceName, so "FCodeMapping.FCodeMapping_GetOne.sql" and
        /// "Migrate_GetUserTables.sql" both resolve under the assembly's root namespace.
        /// </summary>
        public static string Read(Assembly assembly, string resourceName)
        {
            var name = assembly.GetManifestResourceNames()
                .FirstOrDefault(x => x == resourceName || x.EndsWith("." + resourceName, StringComparison.Ordinal));

            if (name == null)
                throw new InvalidOperationException($"Không tìm thấy SQL resource '{resourceName}' trong {assembly.GetName().Name}.");

            using (var stream = assembly.GetManifestResourceStream(name))
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
