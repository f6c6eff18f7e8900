// Stand-in for the DevExpress view infos and painters that DevExpress.BaseControl registers: they
// draw nothing, and for the namespaces that DevExpress.BaseControl names where no called type
// belongs (see DevExpress.csproj).
namespace DevExpress.XtraEditors.ViewInfo
{
    public class PopupContainerEditViewInfo
    {
    }

    public class SearchControlViewInfo
    {
    }
}

namespace DevExpress.XtraEditors.Drawing
{
    public class ButtonEditPainter
    {
    }
}

namespace DevExpress.Utils
{
    /// <summary>
    /// Only makes this namespace exist: DevExpress.BaseControl names it, but calls nothing in it.
    /// </summary>
    public static class NamespaceMarker
    {
    }
}

namespace DevExpress.Utils.Serializing
{
    /// <summary>
    /// Only makes this namespace exist: DevExpress.BaseControl names it, but calls nothing in it.
    /// </summary>
    public static class NamespaceMarker
    {
    }
}

namespace DevExpress.XtraEditors.DXErrorProvider
{
    /// <summary>
    /// Only makes this namespace exist: DevExpress.BaseControl names it, but calls nothing in it.
    /// </summary>
    public static class NamespaceMarker
    {
    }
}
