/*
 * Holds the settings for CustomSearchDataEdit and registers it under its own editor name, the same
 * way as RepositoryItemCustomEdit1 but with SearchControlViewInfo. It also rewrites the search
 * text when the search box drives a checked-list popup. The criteria override lets the base build
 * the query arguments first and then changes only their SearchText.
 */
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.Utils.Serializing;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.DXErrorProvider;
using DevExpress.XtraEditors.Drawing;
using DevExpress.XtraEditors.Popup;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraEditors.ViewInfo;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Registrator;

namespace DevExpress.BaseControl
{
    [UserRepositoryItem(nameof(RegisterCustomDataEdit))]
    public class RepositoryItemCustomSearchEdit : RepositoryItemSearchControl
    {
        static RepositoryItemCustomSearchEdit() { RegisterCustomDataEdit(); }

        public RepositoryItemCustomSearchEdit() : base() { }

        public const string CustomEditName = "CustomSearchDataEdit";

        public override string EditorTypeName { get { return CustomEditName; } }

        public static void RegisterCustomDataEdit()
        {
            Image img = null;
            EditorRegistrationInfo.Default.Editors.Add(new EditorClassInfo(CustomEditName, typeof(CustomSearchDataEdit), typeof(RepositoryItemCustomSearchEdit),
                typeof(SearchControlViewInfo), new ButtonEditPainter(), true, img));
        }

        public override void Assign(RepositoryItem item)
        {
            // Groups the copied settings into one update, and the finally block keeps EndUpdate
            // paired with BeginUpdate if base.Assign throws.
            BeginUpdate();
            try
            {
                base.Assign(item);

            }
            finally
            {
                EndUpdate();

            }

        }
        protected override SearchControlQueryParamsEventArgs OnQueryCriteriaParams()
        {
            var args = base.OnQueryCriteriaParams();
            // Matches the client by its type name, so any other client or an empty search leaves
            // the arguments unchanged. Typing abc in the check-list popup becomes abc "(select
            // all)", which keeps that quoted phrase in every search.
            if (Client.GetType().Name == "PopupCheckedListBoxControl" && !string.IsNullOrEmpty(args.SearchText))
            {
                args.SearchText = $"{args.SearchText} \"(select all)\"";
            }

            return args;
        }
    }
}
