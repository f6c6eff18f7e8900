// Stand-in for the DevExpress repository items, the settings of an editor (see DevExpress.csproj).
using System;
using System.Windows.Forms;
using DevExpress.XtraEditors.Controls;

namespace DevExpress.XtraEditors.Repository
{
    public class RepositoryItem
    {
        private int _updateCount;
        private bool _changed;

        /// <summary>
        /// Raised once a change, or once for all the changes between BeginUpdate and EndUpdate.
        /// </summary>
        public event EventHandler PropertiesChanged;

        public virtual string EditorTypeName => "";

        /// <summary>
        /// The editor these settings belong to, if any.
        /// </summary>
        public Control OwnerEdit { get; internal set; }

        public void BeginUpdate() => _updateCount++;

        public void EndUpdate()
        {
            if (--_updateCount == 0 && _changed)
                OnPropertiesChanged();
        }

        public virtual void Assign(RepositoryItem item)
        {
        }

        protected internal void OnPropertiesChanged()
        {
            _changed = _updateCount > 0;
            if (!_changed)
                PropertiesChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public class RepositoryItemCheckedComboBoxEdit : RepositoryItem
    {
        public RepositoryItemCheckedComboBoxEdit()
        {
            Items = new CheckedListBoxItemCollection(this);
        }

        public override string EditorTypeName => "CheckedComboBoxEdit";

        public CheckedListBoxItemCollection Items { get; }

        public override void Assign(RepositoryItem item)
        {
            base.Assign(item);
            if (item is RepositoryItemCheckedComboBoxEdit source)
            {
                Items.Clear();
                foreach (var entry in source.Items)
                    Items.Add(new CheckedListBoxItem(entry.Value, entry.Checked));
            }
        }
    }

    public class RepositoryItemSearchControl : RepositoryItem
    {
        private int _findDelay = 1000;

        public override string EditorTypeName => "SearchControl";

        /// <summary>
        /// How long, in ms, typing must pause before the client is filtered.
        /// </summary>
        public int FindDelay
        {
            get => _findDelay;
            set
            {
                _findDelay = value;
                OnPropertiesChanged();
            }
        }

        /// <summary>
        /// The control that the search text filters; the editor's Client.
        /// </summary>
        public ISearchControlClient Client { get; set; }

        public override void Assign(RepositoryItem item)
        {
            base.Assign(item);
            if (item is RepositoryItemSearchControl source)
                FindDelay = source.FindDelay;
        }

        protected virtual SearchControlQueryParamsEventArgs OnQueryCriteriaParams()
        {
            return new SearchControlQueryParamsEventArgs { SearchText = OwnerEdit?.Text };
        }

        internal SearchControlQueryParamsEventArgs QueryCriteriaParams() => OnQueryCriteriaParams();
    }
}
