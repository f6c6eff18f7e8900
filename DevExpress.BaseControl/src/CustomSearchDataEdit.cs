/*
 * Wraps the search control under its own editor name with typed Properties. The static constructor
 * registers the RepositoryItemCustomSearchEdit pair, so this control uses the search-text
 * rewriting defined there.
 */
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using System.ComponentModel;
using System.Windows.Forms;

namespace DevExpress.BaseControl
{
    [ToolboxItem(true)]
    public class CustomSearchDataEdit : SearchControl
    {
        static CustomSearchDataEdit()
        {
            RepositoryItemCustomSearchEdit.RegisterCustomDataEdit();
        }

        public CustomSearchDataEdit()
            : base()
        {
        }
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public new RepositoryItemCustomSearchEdit Properties
        {
            // Returns null if the base settings object is not a RepositoryItemCustomSearchEdit.
            get { return base.Properties as RepositoryItemCustomSearchEdit; }
        }

        public override string EditorTypeName { get { return RepositoryItemCustomSearchEdit.CustomEditName; } }
    }
}
