/*
 * Extends the checked combo box so its popup shows a search box above the check list. The static
 * constructor registers the matching repository item, and the popup factory connects the search
 * box to the list it filters.
 */
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace DevExpress.BaseControl
{
    [ToolboxItem(true)]
    public class CustomCheckEdit : CheckedComboBoxEdit
    {
        private SearchControl searchControl;
        static CustomCheckEdit()
        {
            // Runs once before the first instance is created, so the editor name and its types are
            // already registered.
            RepositoryItemCustomEdit1.RegisterCustomDataEdit();
        }

        public CustomCheckEdit()
            : base()
        {
        }
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public new RepositoryItemCustomEdit1 Properties
        {
            get { return base.Properties as RepositoryItemCustomEdit1; }
        }
        public override string EditorTypeName { get { return RepositoryItemCustomEdit1.CustomEditName; } }
        protected override PopupContainerControl CreatePopupCheckListControl()
        {
            var result = base.CreatePopupCheckListControl();
            // First throws if the base popup holds no CheckedListBoxControl, so the popup must
            // contain one.
            var checkList = result.Controls.OfType<CheckedListBoxControl>().First();
            searchControl = new CustomSearchDataEdit();
            // Setting Client makes this search box filter the popup's check list.
            searchControl.Client = checkList;
            searchControl.Dock = DockStyle.Top;
            // Searching starts 100 milliseconds after typing stops, not on every keystroke.
            searchControl.Properties.FindDelay = 100;
            result.Controls.Add(searchControl);
            return result;
        }
    }
}
