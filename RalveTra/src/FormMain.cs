using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using RalveTra.Adapter.ViewModel;
using RalveTra.Component;
using RalveTra.Properties;
using RalveTra.UserControls;
using RalveTra.View.Event;
using MetroFramework.Animation;
using MetroFramework.Forms;

namespace RalveTra
{
    public partial class FormMain : MetroForm
    {
        private FormMainViewModel _viewModel;

        private ViewEventBus _viewEventBus;

        private UcMain _ucMain;

        private UcSysLog _ucSysLog;
        
        private UcCardReader _ucCardReader;
        
        private UcSettings _ucSetting;
        
        private UcAbout _ucAbout;

        private UcIPWhiteList _ucIPWhiteList;
        
        private FormAutoUpdater _formAutoUpdater;

        public FormMain()
        {
            //Auto Start
            new CyviTro.CyviTro();

            new DorriTo.DorriTo();

            InitializeComponent();

            this._viewModel = new FormMainViewModel();

            this._viewModel.PropertyChanged += ViewModel_PropertyChanged;

            this._viewEventBus = ViewEventBusFactory.Create();

            this._viewEventBus.Subscribe<PageToggled>(ViewEventHandler);

            this._viewEventBus.Subscribe<NarrowClicked>(ViewEventHandler);

            this._viewEventBus.Subscribe<CloseClicked>(ViewEventHandler);

            this._viewEventBus.Subscribe<ServerStatusChanged>(ViewEventHandler);

            this._viewEventBus.Subscribe<MouseLeftClickedOnPanel>(ViewEventHandler);

            this._viewEventBus.Subscribe<DataReceivingSignalToggled>(ViewEventHandler);
            this._formAutoUpdater = new FormAutoUpdater();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            ResetHotKey();
        }

        private void FormSecurityTool_Load(object sender, EventArgs e)
        {
            InitDisplay();

            InitContextMenu();
            
            InitControlPages();

            this._viewEventBus.Post(new MainFormLoaded());
        }

        private void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Tray icon visibility is the inverse of InSystemTrayWhenClosed, so toggling the
                // setting at runtime shows or hides the icon at once.
                case "InSystemTrayWhenClosed":
                    this.notifyIcon_Main.Visible = !this._viewModel.InSystemTrayWhenClosed;
                    break;
            }
        }

        /// <summary>
        /// Sets titles and the startup balloon, then always hides the form through the finally
        /// block, even when the icon is hidden and the method returns early.
        /// </summary>
        private void InitDisplay()
        {
            try
            {
                this.Text = _viewModel.ProductTitle;

                this.notifyIcon_Main.Text = _viewModel.ProductTitle;

                this.notifyIcon_Main.BalloonTipTitle = _viewModel.ProductTitle;

                this.notifyIcon_Main.Visible = !this._viewModel.InSystemTrayWhenClosed;

                // With no visible tray icon a balloon cannot show, so the language lookup and
                // message are skipped.
                if (!notifyIcon_Main.Visible)
                {
                    return;
                }

                var language = _viewModel.Language;

                // When no language has been chosen, the OS install culture picks the balloon text;
                // any culture other than zh-TW or zh-CN falls back to English.
                if (_viewModel.IsDefaultLanguage)
                {
                    if (CultureInfo.InstalledUICulture.Name == "zh-TW") { language = LanguageType.ZH_TW; }
                    else if (CultureInfo.InstalledUICulture.Name == "zh-CN") { language = LanguageType.ZH_CN; }
                    else { language = LanguageType.EN_US; }
                }

                var message = string.Empty;

                if (language == LanguageType.ZH_TW) message = "程式正在啟動中請稍後....";
                else if (language == LanguageType.ZH_CN) message = "程式正在启动中请稍后....";
                else message = "Launching program, please wait....";

                // The timeout of 5 is in milliseconds; Windows clamps balloon timeouts to its own
                // minimum, so the tip stays up longer than this.
                notifyIcon_Main.ShowBalloonTip(5, message, ">>>>>>>>", ToolTipIcon.Warning);
            }
            finally
            {
                // Runs after the early return too, so the window starts hidden whether or not the
                // tray balloon was shown.
                CloseForm();
            }
        }

        private void InitControlPages()
        {
            ////main
            this._ucMain = new UcMain(ChangeMagnifierMetroToolTip);

            //SysLog page
            this._ucSysLog = new UcSysLog();

            ////cardReader
            this._ucCardReader = new UcCardReader();

            this._ucSetting = new UcSettings();

            this._ucAbout = new UcAbout();

            this._ucIPWhiteList = new UcIPWhiteList();

            this.dbpanel_Main.Controls.Add(this._ucSysLog);

            this.dbpanel_Main.Controls.Add(this._ucCardReader);

            this.dbpanel_Main.Controls.Add(this._ucAbout);

            this.dbpanel_Main.Controls.Add(this._ucIPWhiteList);

            this.dbpanel_Main.Controls.Add(this._ucSetting);

            this.dbpanel_Main.Controls.Add(this._ucMain);

            // Pages are found by control name, so each page control's Name must match its Page
            // enum value for this lookup and for TogglePage.
            this.dbpanel_Main.Controls["UcMain"].BringToFront();
        }

        private void InitContextMenu()
        {
            // The indexer returns null when no item has this name, so renaming the menu items in
            // the designer breaks this cast and lookup.
            var item = (ToolStripMenuItem)this.contextMenuStrip_Main.Items["SettingToolStripMenuItem"];

            item.DropDownItems["IPWhiteListToolStripMenuItem"].Visible = this._viewModel.ShowIPWhitelistPage;
        }

        private void notifyIcon_Main_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            TogglePage(Page.UcMain);

            OpenForm();
        }

        private void LaunchtoolStripMenuItem_Click(object sender, EventArgs e)
        {
            _viewEventBus.Post(new LaunchStripMenuClicked());
        }

        private void StoptoolStripMenuItem_Click(object sender, EventArgs e)
        {
            _viewEventBus.Post(new StopStripMenuClicked());
        }

        private void SysSettingToolStripMenuItem_Click(object sender, EventArgs e)
        {
            TogglePage(Page.UcSettings);

            OpenForm();
        }

        private void IPWhiteListToolStripMenuItem_Click(object sender, EventArgs e)
        {
            TogglePage(Page.UcIPWhiteList);

            OpenForm();
        }

        private void CloseToolStripMenuItem_Click(object sender, EventArgs e)
        {
            FinalizeForm();
        }

        private void FormSecurityTool_FormClosed(object sender, FormClosedEventArgs e)
        {
            FinalizeForm();
        }

        /// <summary>
        /// Hiding also removes the taskbar entry; only the tray icon or the hotkey can bring the
        /// window back.
        /// </summary>
        private void CloseForm()
        {
            if (this.InvokeRequired)
            {
                this.Invoke((MethodInvoker)(() =>
                {
                    CloseForm();
                }));

                return;
            }

            WindowState = FormWindowState.Minimized;

            if (ShowInTaskbar)
            {
                ShowInTaskbar = false;//隐藏任务栏中的窗体；
            }

            Hide();

            // The hotkey is registered again after Hide, which keeps Ctrl+Alt+J working while the
            // window is hidden.
            ResetHotKey();
        }

        private void NarrowForm()
        {
            if (this.InvokeRequired)
            {
                this.Invoke((MethodInvoker)(() =>
                {
                    NarrowForm();
                }));

                return;
            }

            WindowState = FormWindowState.Minimized;
        }

        private void OpenForm()
        {
            if (this.InvokeRequired)
            {
                this.Invoke((MethodInvoker)(() =>
                {
                    OpenForm();
                }));

                return;
            }

            // ShowInTaskbar is restored before Show so the taskbar entry appears with the window.
            if (!ShowInTaskbar)
            {
                ShowInTaskbar = true;//显示任务栏中的窗体；
            }

            Show();

            // WindowState is set after Show, undoing the minimize done by CloseForm and
            // NarrowForm.
            WindowState = FormWindowState.Normal;
        }

        private void TogglePage(Page page)
        {
            if (this.InvokeRequired)
            {
                this.Invoke((MethodInvoker)(() =>
                {
                    TogglePage(page);
                }));

                return;
            }

            try
            {
                // A Page with no control of the same name gives null here; the resulting exception
                // is caught and logged, and no page change happens.
                this.dbpanel_Main.Controls[page.ToString()].BringToFront();

                // The panel is moved back to x=11 and slid to x=51 over 10 steps, so each page
                // switch replays the same slide-in.
                this.dbpanel_Main.Location = new Point(11, 0);

                new MoveAnimation().Start(this.dbpanel_Main, new Point(51, 0), TransitionType.Linear, 10);
            }
            catch (Exception exception)
            {
                FenroBex.Logger.Printer("Failed to bring page to front.", exception, typeof(FormMain), "ShowForm").ToError();
            }
        }

        /// <summary>
        /// Shared by the tray Close item and FormClosed; Environment.Exit ends the process, so code
        /// after this call never runs.
        /// </summary>
        private void FinalizeForm()
        {
            if (this.notifyIcon_Main != null)
            {
                this.notifyIcon_Main.Dispose();
            }

            // The hotkey is system-wide, so it is released before exit.
            NativeMethods.UnregisterHotKey(this);

            Dispose(true);

            GC.SuppressFinalize(this);

            Environment.Exit(Environment.ExitCode);
        }

        // Event handler for view.
        private void ViewEventHandler(ViewEvent e)
        {
            // Each check is a separate if rather than else-if, so an event matching several types
            // runs each matching branch.
            if (e is PageToggled)
            {
                this.TogglePage(((PageToggled)e).Page);
            }

            if (e is NarrowClicked)
            {
                this.NarrowForm();
            }

            if (e is CloseClicked)
            {
                this.CloseForm();

                // The balloon shows whatever text and icon were last set by a server status
                // change.
                this.ShowBalloonTip();
            }
            if (e is ServerStatusChanged)
            {
                var serverStatusChanged = (ServerStatusChanged)e;

                var status = serverStatusChanged.ServerStatus;

                var message = serverStatusChanged.Message;

                // Any status other than Online is shown as a warning with the disconnected icon.
                var toolTipIcon = status == ServerStatus.Online ? ToolTipIcon.Info : ToolTipIcon.Warning;

                var notifyIcon = status == ServerStatus.Online ?
                                 Resources.icon_connect :
                                 Resources.icon_disconnect;

                this.ChangeNotifyIcon(notifyIcon);

                this.ChangeNotifyBalloonTip(toolTipIcon, message);

                this.ShowBalloonTip();

                // Launch and Stop are kept mutually exclusive: only one is enabled for a given
                // status.
                this.LaunchtoolStripMenuItem.Enabled = status != ServerStatus.Online;

                this.StoptoolStripMenuItem.Enabled = status == ServerStatus.Online;
            }

            if (e is MouseLeftClickedOnPanel)
            {
                this.MoveWindows();
            }

            // Blinking swaps between the received icon and the connected icon, so the tray icon
            // returns to connected even after an earlier disconnect.
            if (e is DataReceivingSignalToggled)
            {
                var icon = ((DataReceivingSignalToggled)e).IsBlink ?
                           Resources.icon_received :
                           Resources.icon_connect;

                this.ChangeNotifyIcon(icon);
            }
        }


        /// <summary>
        /// These helpers marshal to the UI thread, because bus events such as status changes may be
        /// posted from other threads.
        /// </summary>
        private void ShowBalloonTip()
        {
            if (this.InvokeRequired)
            {
                this.Invoke((MethodInvoker)(() =>
                {
                    ShowBalloonTip();
                }));

                return;
            }

            this.notifyIcon_Main.ShowBalloonTip(5);

        }

        private void ChangeNotifyBalloonTip(ToolTipIcon toolTipIcon, string message)
        {
            if (this.InvokeRequired)
            {
                this.Invoke((MethodInvoker)(() =>
                {
                    ChangeNotifyBalloonTip(toolTipIcon, message);
                }));

                return;
            }

            this.notifyIcon_Main.BalloonTipIcon = toolTipIcon;

            this.notifyIcon_Main.BalloonTipText = message;
        }

        private void ChangeNotifyIcon(Icon icon)
        {
            if (this.InvokeRequired)
            {
                this.Invoke((MethodInvoker)(() =>
                {
                    ChangeNotifyIcon(icon);
                }));

                return;
            }

            this.notifyIcon_Main.Icon = icon;
        }

        private void ChangeMagnifierMetroToolTip(Control c, string message)
        {
            if (InvokeRequired)
            {
                this.Invoke((MethodInvoker)(() =>
                {
                    ChangeMagnifierMetroToolTip(c, message);
                }));
                return;
            }

            metroToolTip_ServerStatus.SetToolTip(c, message);
        }

        /// <summary>
        /// Unregister comes first so calling this again, from OnLoad and from CloseForm, does not
        /// try to register the same combination twice.
        /// </summary>
        private void ResetHotKey()
        {
            NativeMethods.UnregisterHotKey(this);

            var hotKey = Keys.Control | Keys.Alt | Keys.J;

            NativeMethods.RegisterHotKey(this, hotKey);
        }

        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);

            // base.WndProc runs first; a global hotkey or the WM_FIRSTINSTANCE message both bring
            // the main page to the front and restore the window.
            if (m.Msg == NativeMethods.WM_HOTKEY || m.Msg == NativeMethods.WM_FIRSTINSTANCE)
            {
                TogglePage(Page.UcMain);

                OpenForm();
            }
        }

        public DoubleBufferedPanel GetMainContainer()
        {
            return this.dbpanel_Main;
        }

        public void SetMainContainer(DoubleBufferedPanel value)
        {
            this.dbpanel_Main = value;
        }

        /// <summary>
        /// Releasing mouse capture and sending 0xA1 with 0x2 is the Win32 WM_NCLBUTTONDOWN on
        /// HTCAPTION pattern, letting the borderless form be dragged like a title bar.
        /// </summary>
        private void MoveWindows()
        {
            NativeMethods.ReleaseCapture();

            NativeMethods.SendMessage(this.Handle, 0xA1, new IntPtr(0x2), IntPtr.Zero);
        }

        private void FormSecurityTool_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left) { MoveWindows(); }
        }
    }
}
