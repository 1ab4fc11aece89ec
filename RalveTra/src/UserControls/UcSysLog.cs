using System.Windows.Forms;
using RalveTra.Adapter.ViewModel;
using RalveTra.Config;

namespace RalveTra.UserControls
{
    /// <summary>
    /// The server's log lines while printing is on (SysSettings.IsPrintDebugLog).
    /// </summary>
    public class UcSysLog : UcBase
    {
        private readonly UcSysLogViewModel _viewModel = new UcSysLogViewModel();
        private readonly ListBox _logs = new ListBox { Width = 540, Height = 260, HorizontalScrollbar = true };

        public UcSysLog()
        {
            Name = Page.UcSysLog.ToString();
            var column = PageLayout.Column(dbpanel_Base, "System log");
            var print = new CheckBox { Text = "Print", Checked = SysSettings.Default.IsPrintDebugLog, AutoSize = true };
            // This is set before the handler is attached, so starting up does not save the
            // settings again.
            _viewModel.IsPrintDebugLog = print.Checked;
            print.CheckedChanged += (sender, e) =>
            {
                _viewModel.IsPrintDebugLog = print.Checked;
                SysSettings.Default.IsPrintDebugLog = print.Checked;
                SysSettings.Default.Save();
            };
            var clear = new Button { Text = "Clear", AutoSize = true };
            clear.Click += (sender, e) => _viewModel.ClearLogs();
            PageLayout.Row(column, print, clear);
            column.Controls.Add(_logs);
            // This refreshes on showing (and hiding), which picks up changes that came while the
            // handle did not exist.
            VisibleChanged += (sender, e) => ShowLogs();
            _viewModel.PropertyChanged += (sender, e) =>
            {
                // Logs can change on another thread, and BeginInvoke moves the redraw onto the UI
                // thread. BeginInvoke throws without a window handle, hence the check.
                if (e.PropertyName == nameof(UcSysLogViewModel.Logs) && IsHandleCreated)
                    BeginInvoke((MethodInvoker)ShowLogs);
            };
        }

        private void ShowLogs()
        {
            _logs.Items.Clear();
            _logs.Items.AddRange(_viewModel.Logs.ToArray());
        }
    }
}
