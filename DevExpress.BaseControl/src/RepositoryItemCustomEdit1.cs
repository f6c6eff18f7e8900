/*
 * Holds the settings for CustomCheckEdit and adds that editor to the DevExpress editor registry
 * under the name CustomCheckEdit. The registry entry pairs it with this settings class, the popup
 * container view info and a button-edit painter. The UserRepositoryItem attribute names the
 * registration method, and the static constructor also calls it.
 */
using System.Drawing;
using System.Windows.Forms;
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
    public class RepositoryItemCustomEdit1 : RepositoryItemCheckedComboBoxEdit
    {
        static RepositoryItemCustomEdit1() { RegisterCustomDataEdit(); }

        public RepositoryItemCustomEdit1() : base() { }

        public const string CustomEditName = "CustomCheckEdit";

        public override string EditorTypeName { get { return CustomEditName; } }

        public static void RegisterCustomDataEdit()
        {
            Image img = null;
            // The null image leaves the entry without an icon, and the registered name is the same
            // constant that EditorTypeName returns on both the item and the control.
            EditorRegistrationInfo.Default.Editors.Add(new EditorClassInfo(CustomEditName, typeof(CustomCheckEdit), typeof(RepositoryItemCustomEdit1),
                typeof(PopupContainerEditViewInfo), new ButtonEditPainter(), true, img)); 
        }

        public override void Assign(RepositoryItem item)
        {
            // BeginUpdate and EndUpdate bracket the copy so the settings from Assign are applied
            // together, and EndUpdate still runs if Assign throws.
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
    }
}
