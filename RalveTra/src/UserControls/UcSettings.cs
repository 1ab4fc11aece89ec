using System;
using System.Linq;
using System.Windows.Forms;
using RalveTra.Adapter.ViewModel;

namespace RalveTra.UserControls
{
    /// <summary>
    /// The stored settings, in the tabs the licence shows: general (language, start, tray) and
    /// service (connection, server mode, update check).
    /// </summary>
    public class UcSettings : UcBase
    {
        private readonly UcSettingsViewModel _viewModel = new UcSettingsViewModel();

        public UcSettings()
        {
            Name = Page.UcSettings.ToString();
            var column = PageLayout.Column(dbpanel_Base, _viewModel.ProductTitle);
            var tabs = new TabControl { Width = 540, Height = 260, ForeColor = System.Drawing.Color.Black };
            column.Controls.Add(tabs);

            // A hidden tab is still built and never added. Save still writes its controls, which
            // keep the values they were loaded with.
            var general = Tab(tabs, "General", _viewModel.ShowSetting1TabInSettingPage);
            // Languages the view model hides are left out. If the stored language is one of them,
            // Choice falls back to the first one listed.
            var languages = Enum.GetValues(typeof(LanguageType)).Cast<LanguageType>()
                .Where(l => !(l == LanguageType.EN_US && _viewModel.HideLangEN || l == LanguageType.ZH_TW && _viewModel.HideLangTW || l == LanguageType.ZH_CN && _viewModel.HideLangCN)).Cast<object>().ToArray();
            var language = Choice(languages, _viewModel.Language);
            var isDefaultLanguage = Check("System language", _viewModel.IsDefaultLanguage);
            PageLayout.Row(general, PageLayout.Text("Language"), language, isDefaultLanguage);
            var autoStartService = Check("Start the service", _viewModel.AutoStartService);
            // Only Always shows as checked. Any other stored state is written back as Never on
            // Save.
            var autoStart = Check("Start with the system", _viewModel.AutoStart == AutoStartState.Always);
            var inSystemTray = Check("Hide the tray icon when closed", _viewModel.InSystemTrayWhenClosed);
            PageLayout.Row(general, autoStartService, autoStart);
            PageLayout.Row(general, inSystemTray);

            var service = Tab(tabs, "Service", _viewModel.ShowSetting2TabInSettingPage);
            var connectionMode = Choice(Enum.GetValues(typeof(ConnectionModeType)).Cast<object>().ToArray(), _viewModel.ConnectionMode);
            var serverMode = Choice(Enum.GetValues(typeof(ServerModeType)).Cast<object>().ToArray(), _viewModel.ServerMode);
            PageLayout.Row(service, PageLayout.Text("Connection"), connectionMode, PageLayout.Text("Server"), serverMode);
            var autoUpdate = Choice(Enum.GetValues(typeof(AutoUpdateState)).Cast<object>().ToArray(), _viewModel.AutoUpdate);
            // Number clamps into 0..maximum, so a stored hour of 30 shows and saves as 23. The
            // interval may be 0.
            var hour = Number(23, _viewModel.AutoUpdateDailyHour);
            var minute = Number(59, _viewModel.AutoUpdateDailyMinute);
            var everyHour = Number(24, _viewModel.AutoUpdateEveryHour);
            PageLayout.Row(service, PageLayout.Text("Update check"), autoUpdate, PageLayout.Text("at"), hour, PageLayout.Text(":"), minute, PageLayout.Text("every (hours)"), everyHour);
            var toolXmlUrl = new TextBox { Text = _viewModel.ToolXmlUrl, Width = 400 };
            PageLayout.Row(service, PageLayout.Text("Update description"), toolXmlUrl);

            var save = new Button { Text = "Save", AutoSize = true };
            save.Click += (sender, e) =>
            {
                // The casts rely on Choice having left every box with a selection.
                _viewModel.Language = (LanguageType)language.SelectedItem;
                _viewModel.IsDefaultLanguage = isDefaultLanguage.Checked;
                _viewModel.AutoStartService = autoStartService.Checked;
                _viewModel.AutoStart = autoStart.Checked ? AutoStartState.Always : AutoStartState.Never;
                _viewModel.InSystemTrayWhenClosed = inSystemTray.Checked;
                _viewModel.ConnectionMode = (ConnectionModeType)connectionMode.SelectedItem;
                _viewModel.ServerMode = (ServerModeType)serverMode.SelectedItem;
                _viewModel.AutoUpdate = (AutoUpdateState)autoUpdate.SelectedItem;
                _viewModel.AutoUpdateDailyHour = (int)hour.Value;
                _viewModel.AutoUpdateDailyMinute = (int)minute.Value;
                _viewModel.AutoUpdateEveryHour = (int)everyHour.Value;
                _viewModel.ToolXmlUrl = toolXmlUrl.Text;
                // Save runs only after every property has been copied from its control.
                _viewModel.Save();
            };
            column.Controls.Add(save);
        }

        private static FlowLayoutPanel Tab(TabControl tabs, string title, bool shown)
        {
            var column = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false };
            var page = new TabPage(title);
            page.Controls.Add(column);
            if (shown)
                tabs.TabPages.Add(page);
            return column;
        }

        /// <summary>
        /// DropDownList allows only the listed items. If selected is not among them, the first item
        /// is taken. An empty list leaves no selection.
        /// </summary>
        private static ComboBox Choice(object[] items, object selected)
        {
            var box = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 110 };
            box.Items.AddRange(items);
            // Items are boxed enum values, and a boxed value of the same type and value matches by
            // Equals. Otherwise SelectedIndex stays -1.
            box.SelectedItem = selected;
            if (box.SelectedIndex < 0 && items.Length > 0)
                box.SelectedIndex = 0;
            return box;
        }

        private static CheckBox Check(string text, bool value) => new CheckBox { Text = text, Checked = value, AutoSize = true };

        /// <summary>
        /// NumericUpDown throws on a Value outside Minimum..Maximum. So Maximum is assigned first
        /// in the initializer, and the value is clamped before it is assigned.
        /// </summary>
        private static NumericUpDown Number(int maximum, int value) => new NumericUpDown { Maximum = maximum, Value = Math.Min(maximum, Math.Max(0, value)), Width = 50 };
    }
}
