// Stand-in for the DevExpress check list and its items (see DevExpress.csproj).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors.Controls
{
    public class CheckedListBoxItem
    {
        private bool _checked;

        public CheckedListBoxItem(object value, bool isChecked = false)
        {
            Value = value;
            _checked = isChecked;
        }

        public object Value { get; }

        public bool Checked
        {
            get => _checked;
            set
            {
                if (_checked == value)
                    return;
                _checked = value;
                Collection?.Owner.OnPropertiesChanged();
            }
        }

        internal CheckedListBoxItemCollection Collection { get; set; }

        public override string ToString() => Convert.ToString(Value);
    }

    /// <summary>
    /// The entries of a check list; any change is a change of the repository item that owns them.
    /// </summary>
    public class CheckedListBoxItemCollection : Collection<CheckedListBoxItem>
    {
        internal CheckedListBoxItemCollection(RepositoryItem owner)
        {
            Owner = owner;
        }

        internal RepositoryItem Owner { get; }

        protected override void InsertItem(int index, CheckedListBoxItem item)
        {
            item.Collection = this;
            base.InsertItem(index, item);
            Owner.OnPropertiesChanged();
        }

        protected override void SetItem(int index, CheckedListBoxItem item)
        {
            item.Collection = this;
            base.SetItem(index, item);
            Owner.OnPropertiesChanged();
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            Owner.OnPropertiesChanged();
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            Owner.OnPropertiesChanged();
        }
    }
}

namespace DevExpress.XtraEditors
{
    /// <summary>
    /// Shows the entries that match the search text; checking one on screen checks the entry.
    /// </summary>
    public class CheckedListBoxControl : CheckedListBox, ISearchControlClient
    {
        private readonly IList<CheckedListBoxItem> _entries;
        private string[] _words = new string[0];
        private bool _filling;

        public CheckedListBoxControl(IList<CheckedListBoxItem> entries)
        {
            _entries = entries;
            CheckOnClick = true;
            Fill();
        }

        protected virtual IEnumerable<CheckedListBoxItem> Entries => _entries;

        /// <summary>
        /// Words are split by spaces and a quoted phrase counts as one; an entry stays when its
        /// text contains any of them, case aside. An empty text shows every entry.
        /// </summary>
        public void ApplyFindFilter(string searchText)
        {
            _words = Regex.Matches(searchText ?? "", "\"([^\"]*)\"|(\\S+)")
                .Cast<Match>()
                .Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value)
                .Where(w => w.Length > 0)
                .ToArray();
            Fill();
        }

        private void Fill()
        {
            _filling = true;
            BeginUpdate();
            Items.Clear();
            foreach (var entry in Entries.Where(Matches))
                Items.Add(entry, entry.Checked);
            EndUpdate();
            _filling = false;
        }

        private bool Matches(CheckedListBoxItem entry)
        {
            return _words.Length == 0
                || _words.Any(w => entry.ToString().IndexOf(w, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        protected override void OnItemCheck(ItemCheckEventArgs ice)
        {
            if (!_filling)
                ((CheckedListBoxItem)Items[ice.Index]).Checked = ice.NewValue == CheckState.Checked;
            base.OnItemCheck(ice);
        }
    }

    public class PopupContainerControl : Panel
    {
    }
}

namespace DevExpress.XtraEditors.Popup
{
    /// <summary>
    /// The check list of a CheckedComboBoxEdit's popup: "(Select All)" first, which checks or
    /// clears every entry shown.
    /// </summary>
    public class PopupCheckedListBoxControl : CheckedListBoxControl
    {
        private CheckedListBoxItem _selectAll;

        public PopupCheckedListBoxControl(IList<CheckedListBoxItem> entries)
            : base(entries)
        {
        }

        protected override IEnumerable<CheckedListBoxItem> Entries
        {
            get
            {
                var entries = base.Entries.ToList();
                _selectAll = new CheckedListBoxItem("(Select All)", entries.Count > 0 && entries.All(x => x.Checked));
                return new[] { _selectAll }.Concat(entries);
            }
        }

        protected override void OnItemCheck(ItemCheckEventArgs ice)
        {
            base.OnItemCheck(ice);
            if (Items[ice.Index] == _selectAll)
                for (var i = 0; i < Items.Count; i++)
                    if (i != ice.Index)
                        SetItemChecked(i, ice.NewValue == CheckState.Checked);
        }
    }
}
