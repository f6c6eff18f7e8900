/*
 * An uninstantiable sealed type that SqlResourceAssembly references through typeof to identify its
 * assembly.
 */
namespace DevExpress.Data.SqlResources
{
    public sealed class SqlResourceMarker { private SqlResourceMarker() { } }
}
