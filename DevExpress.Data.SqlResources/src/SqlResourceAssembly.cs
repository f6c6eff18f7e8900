/*
 * Exposes the assembly that defines SqlResourceMarker, found through typeof.
 */
using System.Reflection;
namespace DevExpress.Data.SqlResources
{
    public static class SqlResourceAssembly
    {
        public static Assembly Current => typeof(SqlResourceMarker).Assembly;
    }
}
