/*
 * Starts and stops a server through UcMainViewModel and shows its state on this page. The
 * constructor wires the view model's PropertyChanged and three view-bus events to handlers;
 * InitializeOnce runs either from this control's Load or from MainFormLoaded, lays out the labels
 * and then starts or stops the server. Each server status change sets the switch button image and
 * tooltip, posts a ServerStatusChanged on the bus, and starts or stops the one-second uptime
 * counter. IsDataReceiving starts or stops a 300 ms timer that posts DataReceivingSignalToggled.
 * _seconds is shared by the uptime counter and the flash tick.
 */
#region using _________________________________________________________________
using RalveTra.Adapter.ViewModel;
using RalveTra.Properties;
using RalveTra.Utils;
using RalveTra.View.Event;
using System;
using System.Windows.Forms;
using I18nUtils = AlteVia.Common.Helper;
#endregion

namespace RalveTra.UserControls
{
    public partial class UcMain : UcBase
    {
        #region Fields
        private UcMainViewModel _viewModel;
        private ViewEventBus _viewEventBus;
        /// <summary>
        /// Guards InitializeOnce, which both UcMain_Load and the MainFormLoaded event call, so
        /// layout and the initial start or stop run a single time.
        /// </summary>
        private bool _initialized = false;
        /// <summary>
        /// Seconds since the last RestartTimer; advanced only by timer_Tick and also read by
        /// timer_FlashIcon_Tick.
        /// </summary>
        private int _seconds;
        /// <summary>
        /// Supplied by the owner; sets the tooltip text shown for a given control.
        /// </summary>
        private readonly Action<Control, string> _changeMagnifierMetroToolTip;
        #endregion 

        #region Constructors
        public UcMain(Action<Control, string> changeMagnifierMetroToolTip)
        {
            InitializeComponent();

            _changeMagnifierMetroToolTip = changeMagnifierMetroToolTip;

            _viewModel = new UcMainViewModel();
            // Subscribed before any StartServer or StopServer call, so the first status change is
            // already handled.
            _viewModel.PropertyChanged += _viewModel_PropertyChanged;

            _viewEventBus = ViewEventBusFactory.Create();

            // All three events share one handler.
            _viewEventBus.Subscribe<MainFormLoaded>(ViewEventHandler);
            _viewEventBus.Subscribe<LaunchStripMenuClicked>(ViewEventHandler);
            _viewEventBus.Subscribe<StopStripMenuClicked>(ViewEventHandler);
        }
        #endregion

        #region Private Method
        private void UcMain_Load(object sender, EventArgs e)
        {
            InitializeOnce();
        }
        private void InitializeOnce()
        {
            if (_initialized)
                return;

            // Set before the work so a second caller returns at once.
            _initialized = true;

            // Runs before InitStart because ResetUI hides lbl_ConnectionTime; if a status change
            // arrived synchronously during InitStart and showed the counter, running ResetUI
            // afterwards would hide it again.
            ResetUI();

            InitStart();
            
        }

        private void _viewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Status changes may be raised off the UI thread; the controls are changed on theirs.
            if (this.InvokeRequired)
            {
                // Invoke blocks the raising thread until the UI thread has run the handler, so
                // status handling keeps its order.
                this.Invoke(new MethodInvoker(() => { _viewModel_PropertyChanged(sender, e); }));
                return;
            }

            // The status branches are separate ifs, but serverStatus can match only one of them.
            if (e.PropertyName == "ServerStatusChanged")
            {
                var serverStatus = _viewModel.ServerStatusChanged.Value;
                
                if(serverStatus == ServerStatus.Expired)
                {
                    lbl_Expiration.Visible = true;
                    mstb_ExpirationDate.Visible = true;
                    // With no LimitDate the ?. gives null, so the box shows no date.
                    mstb_ExpirationDate.Text = _viewModel.LimitDate?.ToString("yyyy/MM/dd");

                    // The same message is both posted on the bus and used as the button tooltip.
                    var message = I18nUtils.GetLocalMsg("INFO_ServerStart_isOverLimitDate");

                    ViewEventBus.Post(new ServerStatusChanged(ServerStatus.Expired, message));

                    _changeMagnifierMetroToolTip(btn_ServerSwitch, message);
                    btn_ServerSwitch.BackgroundImage = Resources.pic_serverSwitch;

                    StopTimer();
                }

                if (serverStatus == ServerStatus.Online)
                {
                    // Example: BridgeSlave gives " ( HTTP For Bridge Client)" whatever the
                    // connection mode; WSS alone gives " ( HTTPS )".
                    var desc = string.Empty;
                    // BridgeSlave takes precedence over ConnectionMode. Any mode other than WS
                    // or WSS is reported as both protocols.
                    if(_viewModel.ServerMode == ServerModeType.BridgeSlave)
                    {
                        desc = " ( HTTP For Bridge Client)";
                    }
                    else
                    {

                        if (_viewModel.ConnectionMode == ConnectionModeType.WS)
                        {
                            desc = " ( HTTP )";
                        }
                        else if (_viewModel.ConnectionMode == ConnectionModeType.WSS)
                        {
                            desc = " ( HTTPS )";
                        }
                        else
                        {
                            desc = " ( HTTP | HTTPS )";
                        }
                    }
                    

                    // The bus gets the INFO_HideForm_ServerStart text while the tooltip gets
                    // INFO_ServerStart; both carry the same protocol suffix.
                    ViewEventBus.Post(new ServerStatusChanged(serverStatus, I18nUtils.GetLocalMsg("INFO_HideForm_ServerStart") + desc));

                    _changeMagnifierMetroToolTip(btn_ServerSwitch, I18nUtils.GetLocalMsg("INFO_ServerStart") + desc);
                    btn_ServerSwitch.BackgroundImage = Resources.pic_serverSwitch2;

                    // Resets _seconds to 0, so uptime counts from this Online change.
                    RestartTimer();
                }

                if (serverStatus == ServerStatus.Offline)
                {
                    ViewEventBus.Post(new ServerStatusChanged(serverStatus, I18nUtils.GetLocalMsg("INFO_HideForm_ServerStop")));

                    _changeMagnifierMetroToolTip(btn_ServerSwitch, I18nUtils.GetLocalMsg("INFO_ServerStop"));
                    btn_ServerSwitch.BackgroundImage = Resources.pic_serverSwitch;

                    StopTimer();
                }

                if (serverStatus == ServerStatus.Error)
                {
                    ViewEventBus.Post(new ServerStatusChanged(serverStatus, I18nUtils.GetLocalMsg("ERROR_ServerStart")));

                    _changeMagnifierMetroToolTip(btn_ServerSwitch, I18nUtils.GetLocalMsg("INFO_ServerStop"));
                    btn_ServerSwitch.BackgroundImage = Resources.pic_serverSwitch;

                    StopTimer();
                }

                if (serverStatus == ServerStatus.CertError)
                {
                    // MessageBox.Show blocks until dismissed, so the bus post, tooltip and timer
                    // below only follow once the user closes it.
                    MessageBox.Show(I18nUtils.GetLocalMsg("WARNING_SecurityCertificate_Failed"),
                        _viewModel.ProductTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning,
                        MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);

                    ViewEventBus.Post(new ServerStatusChanged(serverStatus, 
                        I18nUtils.GetLocalMsg("ERROR_ServerStart") + I18nUtils.GetLocalMsg("WARNING_ChangeService")));

                    _changeMagnifierMetroToolTip(btn_ServerSwitch, I18nUtils.GetLocalMsg("INFO_ServerStart"));
                    // CertError is shown as running: the on image, the start tooltip and the
                    // uptime counter restarted.
                    btn_ServerSwitch.BackgroundImage = Resources.pic_serverSwitch2;

                    RestartTimer();
                }
            }

            if (e.PropertyName == "IsDataReceiving")
            {
                if (_viewModel.IsDataReceiving)
                    RestartFlashIconTimer();
                else
                {
                    StopFlashIconTimer();

                    // Posting false on stop leaves listeners in the off state rather than on
                    // whatever value the last flash tick sent.
                    _viewEventBus.Post(new DataReceivingSignalToggled(false));
                }
            }

        }

        private void ViewEventHandler(ViewEvent e)
        {
            // The window hides itself while it loads, so the page's own Load comes only when it
            // is first shown; the main form's load starts it.
            if (e is MainFormLoaded)
            {
                InitializeOnce();
            }

            if(e is LaunchStripMenuClicked)
            {
                _viewModel.StartServer();
            }

            if (e is StopStripMenuClicked)
            {
                _viewModel.StopServer();
            }
        }

        protected override void ResetUI()
        {
            // Centers horizontally in dbpanel_Base and keeps Y; e.g. panel width 400 and label
            // width 120 give X = 140 + 1 = 141.
            lbl_ConnectionTime.Location = new System.Drawing.Point(){X = (dbpanel_Base.Size.Width - lbl_ConnectionTime.Size.Width)/2 + 1,Y = lbl_ConnectionTime.Location.Y};
            lbl_ConnectionTime.Visible = false;

            lbl_Welcome.Location = new System.Drawing.Point(){ X = (dbpanel_Base.Size.Width - lbl_Welcome.Size.Width) / 2 + 1, Y = lbl_Welcome.Location.Y };

            // Inserts a space after every character, e.g. "ABC" becomes "A B C " with a trailing
            // space, before the label is centered.
            var companyName = _viewModel.ProductCompanyName.ToCharArray();

            var characterSpacingName = string.Empty;
            foreach(var character in companyName)
            {
                characterSpacingName += character.ToString() + " ";
            }

            lbl_company.Text = characterSpacingName;
            lbl_company.Location = new System.Drawing.Point() { X = (dbpanel_Base.Size.Width - lbl_company.Size.Width) / 2 + 1, Y = lbl_company.Location.Y };

            lbl_desc.Location = new System.Drawing.Point(){ X = (dbpanel_Base.Size.Width - lbl_desc.Size.Width) / 2 + 1, Y = lbl_desc.Location.Y };


            this.Invalidate();
        }
        
        private void InitStart()
        {
            if(_viewModel.AutoStartService)
            {
                _viewModel.StartServer();
            }
            else
            {
                _viewModel.StopServer();
            }
           
        }

        private void btn_ServerSwitch_Click(object sender, EventArgs e)
        {
            // Every status other than Online, CertError and Expired included, makes a click start
            // the server.
            if (_viewModel.ServerStatus == ServerStatus.Online)
                _viewModel.StopServer();
            else
                _viewModel.StartServer();
        }

        private void btn_ServerSwitch_MouseEnter(object sender, EventArgs e)
        {
            // Hover swaps the image only while the server is not Online, so the on image set by a
            // status change is not overwritten on mouse leave; CertError shows the on image too.
            if(_viewModel.ServerStatus != ServerStatus.Online)
            {
                btn_ServerSwitch.BackgroundImage = Resources.pic_serverSwitch2;
            }
        }

        private void btn_ServerSwitch_MouseLeave(object sender, EventArgs e)
        {
            // Online and CertError both keep the on image after the pointer leaves; other states
            // return to the off image.
            if (_viewModel.ServerStatus != ServerStatus.Online && _viewModel.ServerStatus != ServerStatus.CertError)
            {
                btn_ServerSwitch.BackgroundImage = Resources.pic_serverSwitch;
            }
        }

        private void RestartTimer()
        {
            // The timer helpers marshal to the UI thread themselves, so they can be called from
            // any thread.
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(() => { RestartTimer(); }));
                return;
            }

            _seconds = 0;
            // lbl_ConnectionTime is shown only while the counter runs; it keeps the text left by
            // StopTimer until the first tick.
            timer.Enabled = true;
            lbl_ConnectionTime.Visible = true;
        }

        private void StopTimer()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(() => { StopTimer(); }));
                return;
            }

            timer.Enabled = false;
            lbl_ConnectionTime.Visible = false;
            // Same layout as timer_Tick produces for zero seconds.
            lbl_ConnectionTime.Text = "0  d a y s  0 0  h  0 0  m  0 0  s";
        }

        private void RestartFlashIconTimer()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(() => { RestartFlashIconTimer(); }));
                return;
            }
            
            timer_FlashIcon.Enabled = true;
        }

        private void StopFlashIconTimer()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(() => { StopFlashIconTimer(); }));
                return;
            }

            timer_FlashIcon.Enabled = false;
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            // Uses the count after incrementing, so the first tick shows 1 second.
            _seconds++;

            // Example: _seconds 90061 gives 1 day, 1 h, 1 m, 1 s; the "0 0" format pads to two
            // digits with a literal space ("0 1"), while days are not padded.
            var seconds= _seconds % 60;
            var minutes = (_seconds / 60) % 60;
            var hours = ((_seconds / 60) / 60) % 24;
            var days = ((_seconds / 60) / 60) / 24;

            lbl_ConnectionTime.Text = days.ToString() + "  d a y s  " 
                + hours.ToString("0 0") + "  h  " 
                + minutes.ToString("0 0") + "  m  " 
                + seconds.ToString("0 0") + "  s";
        }

        private void timer_FlashIcon_Tick(object sender, EventArgs e)
        {
            // Posts true when _seconds is even and false when odd, e.g. 4 posts true and 5 posts
            // false; _seconds changes only in timer_Tick.
            _viewEventBus.Post(new DataReceivingSignalToggled(_seconds % 2 == 0));
        }
        #endregion
    }
}
