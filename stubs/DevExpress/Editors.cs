// Stand-in for the DevExpress editors that DevExpress.BaseControl derives from (see DevExpress.csproj).
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors.Popup;
using DevExpress.XtraEditors.Registrator;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors
{
    /// <summary>
    /// A read-only text of the checked entries, and a drop-down button that opens the check list
    /// under the editor.
    /// </summary>
    public class CheckedComboBoxEdit : Control
    {
        private readonly TextBox _text = new TextBox { ReadOnly = true, Dock = DockStyle.Fill };
        private RepositoryItemCheckedComboBoxEdit _properties;
        private Form _popup;

        /// <summary>
        /// Builds the editor from a read-only TextBox and a Button, while in DevExpress this editor
        /// is a PopupContainerEdit that paints its own drop-down button.
        /// </summary>
        public CheckedComboBoxEdit()
        {
            var button = new Button { Text = "▼", Dock = DockStyle.Right, Width = 22 };
            button.Click += (s, e) =>
            {
                if (_popup == null)
                    ShowPopup();
                else
                    ClosePopup();
            };
            Controls.Add(_text);
            Controls.Add(button);
            Size = new Size(200, 22);
        }

        public virtual string EditorTypeName => "CheckedComboBoxEdit";

        public RepositoryItemCheckedComboBoxEdit Properties
        {
            get
            {
                if (_properties == null)
                {
                    _properties = EditorRegistrationInfo.Default.CreateProperties<RepositoryItemCheckedComboBoxEdit>(EditorTypeName, this);
                    _properties.PropertiesChanged += (s, e) => Text = string.Join(", ", _properties.Items.Where(x => x.Checked));
                }
                return _properties;
            }
        }

        public void ShowPopup()
        {
            ClosePopup();
            var content = CreatePopupCheckListControl();
            content.Dock = DockStyle.Fill;
            // The popup is a plain borderless form that stays open until the button, ShowPopup,
            // ClosePopup or Dispose closes it, while DevExpress popups also close when focus
            // leaves them.
            _popup = new Form
            {
                FormBorderStyle = FormBorderStyle.None,
                ShowInTaskbar = false,
                StartPosition = FormStartPosition.Manual,
                Location = PointToScreen(new Point(0, Height)),
                Size = new Size(Width, 200),
                Owner = FindForm()
            };
            _popup.Controls.Add(content);
            _popup.Show();
        }

        public void ClosePopup()
        {
            _popup?.Dispose();
            _popup = null;
        }

        protected virtual PopupContainerControl CreatePopupCheckListControl()
        {
            var popup = new PopupContainerControl();
            popup.Controls.Add(new PopupCheckedListBoxControl(Properties.Items) { Dock = DockStyle.Fill });
            return popup;
        }

        protected override void OnTextChanged(EventArgs e)
        {
            _text.Text = Text;
            base.OnTextChanged(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                ClosePopup();
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// What a SearchControl filters.
    /// </summary>
    public interface ISearchControlClient
    {
        void ApplyFindFilter(string searchText);
    }

    public class SearchControlQueryParamsEventArgs : EventArgs
    {
        public string SearchText { get; set; }
    }

    /// <summary>
    /// A text box that, once typing pauses for Properties.FindDelay ms, hands the search text of
    /// Properties' query parameters to its Client.
    /// </summary>
    public class SearchControl : TextBox
    {
        private readonly Timer _timer = new Timer();
        private RepositoryItemSearchControl _properties;

        /// <summary>
        /// This stub is a plain TextBox without the search and clear buttons that the DevExpress
        /// SearchControl shows.
        /// </summary>
        public SearchControl()
        {
            _timer.Tick += (s, e) =>
            {
                _timer.Stop();
                Client?.ApplyFindFilter(Properties.QueryCriteriaParams().SearchText);
            };
        }

        public virtual string EditorTypeName => "SearchControl";

        public RepositoryItemSearchControl Properties =>
            _properties ?? (_properties = EditorRegistrationInfo.Default.CreateProperties<RepositoryItemSearchControl>(EditorTypeName, this));

        public ISearchControlClient Client
        {
            get => Properties.Client;
            set => Properties.Client = value;
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            _timer.Stop();
            _timer.Interval = Math.Max(1, Properties.FindDelay);
            _timer.Start();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _timer.Dispose();
            base.Dispose(disposing);
        }
    }
}
