using System.Windows.Forms;
using RalveTra.Adapter.ViewModel;

namespace RalveTra.UserControls
{
    /// <summary>
    /// The origins that may use the service without being asked, and the filter's switch.
    /// </summary>
    public class UcIPWhiteList : UcBase
    {
        private readonly UcIPWhiteListViewModel _viewModel = new UcIPWhiteListViewModel();
        private readonly ListBox _list = new ListBox { Width = 540, Height = 220 };
        private readonly CheckBox _filter = new CheckBox { Text = "Filter by the white list", AutoSize = true };

        public UcIPWhiteList()
        {
            Name = Page.UcIPWhiteList.ToString();
            var column = PageLayout.Column(dbpanel_Base, "White list");
            // Click rather than CheckedChanged: Show() sets Checked on every refresh, and
            // CheckedChanged would then call SetFilter back with the stored value. Click comes
            // only from the user, after the box has already toggled.
            _filter.Click += (sender, e) => _viewModel.SetFilter(_filter.Checked);
            column.Controls.Add(_filter);
            var url = new TextBox { Width = 330 };
            var add = new Button { Text = "Add", AutoSize = true };
            add.Click += (sender, e) =>
            {
                // The trimmed text goes to the view model. On refusal the box keeps the text so it
                // can be corrected.
                if (_viewModel.Add(url.Text.Trim()))
                    url.Clear();
                else
                    MessageBox.Show(url.Text + " is not a URL.", SettingsManager.Resolve().Product.Title, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            };
            var remove = new Button { Text = "Remove", AutoSize = true };
            remove.Click += (sender, e) =>
            {
                // With nothing selected, Remove does nothing.
                if (_list.SelectedItem != null)
                    _viewModel.Remove((string)_list.SelectedItem);
            };
            PageLayout.Row(column, url, add, remove);
            column.Controls.Add(_list);
            _viewModel.PropertyChanged += (sender, e) => Show();
            // This fires on hiding as well as showing, so the list reloads both times.
            VisibleChanged += (sender, e) => _viewModel.Reload();
            Show();
        }

        /// <summary>
        /// This hides Control.Show. Calls inside this class reach it, but a call through a Control
        /// reference still gets Control.Show.
        /// </summary>
        private new void Show()
        {
            _filter.Checked = _viewModel.URLFilterEnabled;
            // Clearing first keeps the list a copy of the view model, with no entry shown twice.
            _list.Items.Clear();
            _list.Items.AddRange(_viewModel.URLWhitelist.ToArray());
        }
    }
}
