/*
 * Drives the in-app update download and install. A VersionUpdateTriggered event from the view
 * event bus hands its MetaInfo to the view model. A change to the view model's "Version" property
 * then asks the user whether to update. If they agree, a WebClient downloads DownloadUrls[0] to
 * FilePath, and on failure the form drops that URL and tries the next. A finished download is
 * checked by comparing its SHA-256 hex with CheckSum, and on a match and a second Yes the file is
 * started and the process exits.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Net;
using System.IO;
using System.Security.Cryptography;

using MetroFramework.Forms;

using FenroBex;
using RalveTra.Utils;
using I18nUtils = AlteVia.Common.Helper;
using RalveTra.Adapter.ViewModel;
using RalveTra.View.Event;

namespace RalveTra
{
    public partial class FormAutoUpdater : MetroForm
    {
        /// <summary>
        /// Its PropertyChanged events ("Version", "ErrorMessage") are what move this form through
        /// the update steps; the bus only feeds it.
        /// </summary>
        private FormAutoUpdaterViewModel _viewModel;
        private ViewEventBus _viewEventBus;

        /// <summary>
        /// Stays null until the user accepts an update, which is why the cancel button checks it
        /// before calling CancelAsync.
        /// </summary>
        private WebClient _wc;

        public FormAutoUpdater()
        {
            InitializeComponent();

            // PropertyChanged is hooked before subscribing to the bus, so any event the bus
            // delivers already reaches _viewModel_PropertyChanged.
            _viewModel = new FormAutoUpdaterViewModel();
            _viewModel.PropertyChanged += _viewModel_PropertyChanged;
            _viewEventBus = ViewEventBusFactory.Create();
            _viewEventBus.Subscribe<VersionUpdateTriggered>(ViewEventHandler);
        }
        
        /// <summary>
        /// FormMain makes this window once, so closing it hides it for the next update check.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            // Other close reasons, such as application shutdown, are let through and really close
            // the form.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
            }
        }

        private void FormAutoUpdater_Load(object sender, EventArgs e)
        {
        }

        private void FormAutoUpdater_Shown(object sender, EventArgs e)
        {
            // Only when ToolUtils.UnixOrWindows is 1 are the native calls made that reposition the
            // window and bring it to the foreground.
            if (ToolUtils.UnixOrWindows == 1)
            {
                NativeMethods.SetWindowPos(this.Handle, new IntPtr(-1), 0, 0, 0, 0, 19u);
                NativeMethods.SetForegroundWindow(this.Handle);
            }
        }

        private void _viewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Version")
            {
                // DefaultDesktopOnly lets the question appear even though this form may still be
                // hidden at this point.
                if (MessageBox.Show(string.Format(I18nUtils.GetLocalMsg("QUESTION_CheckNewVersion"), _viewModel.Version), _viewModel.ProductTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly) == DialogResult.Yes)
                {
                    // A new client is made for each accepted update, and its handlers are attached
                    // before any download starts so no progress or completion event is missed.
                    _wc = new WebClient();
                    _wc.DownloadFileCompleted += wc_DownloadFileCompleted;
                    _wc.DownloadProgressChanged += wc_DownloadProgressChanged;

                    // This sets the allowed protocols for the whole process, not just this client,
                    // and must happen before the first request.
                    System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;

                    // Progress bar를 활성화 한 후 다운로드 시작
                    this.Show();
                    // Pumps pending messages so the newly shown form paints before the download
                    // call.
                    Application.DoEvents();

                    // 첫 요청 Download URL에 다운로드 요청
                    DownloadFileAsync(false);
                }
            }
            // The IsNullOrEmpty check keeps the reset below from showing a blank box if clearing
            // the message raises another change.
            if (e.PropertyName == "ErrorMessage" && !string.IsNullOrEmpty(_viewModel.ErrorMessage))
            {
                MessageBox.Show(_viewModel.ErrorMessage, _viewModel.ProductTitle, MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                _viewModel.ErrorMessage = string.Empty;
            }
        }

        private void ViewEventHandler(ViewEvent e)
        {
            // Only this event type is acted on; its MetaInfo is what later sets Version,
            // DownloadUrls, FilePath and CheckSum.
            if (e is VersionUpdateTriggered)
            {
                _viewModel.VersionUpdate(((VersionUpdateTriggered)e).MetaInfo);
            }
        }

        /// <summary>
        /// DownloadUrls[0] is always the URL being tried; failures remove it, so [A, B, C] tries A,
        /// then B, then C. isTimeout only picks the label text.
        /// </summary>
        private void DownloadFileAsync(bool isTimeout)
        {
            // 해당 경로에 이전에 다운로드 받았던 파일이 존재하면 삭제
            if (File.Exists(_viewModel.FilePath))
                File.Delete(_viewModel.FilePath);

            try
            {
                metroProgressBar.Value = 0;
                if (isTimeout)
                    mlabel_url.Text = I18nUtils.GetLocalMsg("INFO_DownloadFileAsync_TIMEOUT") + " " + _viewModel.DownloadUrls[0];
                else
                    mlabel_url.Text = I18nUtils.GetLocalMsg("INFO_DownloadFileAsync_CONNECT") + " " + _viewModel.DownloadUrls[0];
                // The download runs in the background, so network failures arrive in
                // wc_DownloadFileCompleted; only errors thrown while starting, such as a malformed
                // URL or an empty list, land in the catches below.
                _wc.DownloadFileAsync(new System.Uri(_viewModel.DownloadUrls[0]), _viewModel.FilePath);
            }
            catch (WebException ex)
            {
                // A timeout falls back to the next URL if one remains; any other WebException is
                // logged and reported without retrying.
                if (ex.Status == WebExceptionStatus.Timeout)
                {
                    if (_viewModel.DownloadUrls.Count > 1)
                    {
                        // DownloadUrls의 첫 자료는 현재 시도 중인 사이트이므로 제거하고 다시 DownloadFileAsync
                        // DownloadUrls의 마지막 자료까지 시도할 경우 오류 MessageBox를 띄움
                        _viewModel.DownloadUrls.RemoveAt(0);
                        DownloadFileAsync(true);
                    }
                    else
                    {
                        MessageBox.Show(I18nUtils.GetLocalMsg("WARNING_DownloadFileAsync_FAILCONNECT"), _viewModel.ProductTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                    }
                }
                else
                {
                    Logger.Printer(I18nUtils.GetLocalMsg("WARNING_DownloadFileAsync_FAILDOWNLOAD"), ex, typeof(FormAutoUpdater), "DownloadFileAsync").ToError();
                    MessageBox.Show(I18nUtils.GetLocalMsg("WARNING_DownloadFileAsync_FAILDOWNLOAD"), _viewModel.ProductTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                }
            }
            catch (Exception ex)
            {
                Logger.Printer(I18nUtils.GetLocalMsg("WARNING_DownloadFileAsync_FAILDOWNLOAD"), ex, typeof(FormAutoUpdater), "DownloadFileAsync").ToError();
                MessageBox.Show(I18nUtils.GetLocalMsg("WARNING_DownloadFileAsync_FAILDOWNLOAD"), _viewModel.ProductTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
            }
        }

        // 다운로드 완료후
        private void wc_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            try
            {
                // Set when btn_Cancel_Click called CancelAsync.
                if (e.Cancelled)
                {
                    this.DialogResult = DialogResult.Cancel;
                    this.Close();
                }
                else if (e.Error != null)
                {
                    // With [A, B] and A failing, A is removed and B is tried; if B then fails,
                    // only B is left, so the warning is shown and the form closes.
                    if (_viewModel.DownloadUrls.Count > 1)
                    {
                        // DownloadUrls의 첫 자료는 현재 시도 중인 사이트이므로 제거하고 다시 DownloadFileAsync
                        // DownloadUrls의 마지막 자료까지 시도할 경우 오류 MessageBox를 띄움
                        _viewModel.DownloadUrls.RemoveAt(0);
                        DownloadFileAsync(true);
                    }
                    else
                    {
                        MessageBox.Show(I18nUtils.GetLocalMsg("WARNING_DownloadFileAsync_FAILCONNECT"), _viewModel.ProductTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                        this.DialogResult = DialogResult.Cancel;
                        this.Close();
                    }
                }
                else
                {
                    // Reached only when the file downloaded without error or cancel.
                    StartUpdate();
                }
            }
            catch (Exception ex)
            {
                Logger.Printer(I18nUtils.GetLocalMsg("WARNING_DownloadFileAsync_FAILDOWNLOAD"), ex, typeof(FormAutoUpdater), "wc_DownloadFileCompleted").ToError();
                MessageBox.Show(I18nUtils.GetLocalMsg("WARNING_DownloadFileAsync_FAILDOWNLOAD"), _viewModel.ProductTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
            }
        }

        private void wc_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            try
            {
                // ProgressPercentage runs 0–100; any error while updating the controls is ignored
                // so progress events never break the download.
                metroProgressBar.Value = e.ProgressPercentage;
                label_desc.Text = string.Format("{0}%", metroProgressBar.Value.ToString());
            }
            catch { }
        }

        private void btn_Cancel_Click(object sender, EventArgs e)
        {
            if (_wc != null)
                _wc.CancelAsync();
            // If a download was running, its completion handler still fires with Cancelled set and
            // closes the form again.
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        /// <summary>
        /// The form closes after either outcome; Install, when chosen, exits the process first.
        /// </summary>
        private void StartUpdate()
        {
            if (ValidateCheckSum())
            {
                if (MessageBox.Show(I18nUtils.GetLocalMsg("INFO_StartUpdate_UPDATE"), _viewModel.ProductTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly) == DialogResult.Yes)
                    Install();
            }
            else
            {
                MessageBox.Show(I18nUtils.GetLocalMsg("WARNING_StartUpdate_INVALIDCHECKSUM"), _viewModel.ProductTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
            }
            this.Close();
        }

        private void Install()
        {
            System.Diagnostics.Process p = new System.Diagnostics.Process();
            p.StartInfo.FileName = _viewModel.FilePath;
            p.Start();
            // Ends the whole process right after starting the downloaded file, keeping the current
            // exit code.
            Environment.Exit(Environment.ExitCode);
        }

        private bool ValidateCheckSum()
        {
            // The comparison is ordinal and case-sensitive, so CheckSum must be the 64-character
            // uppercase hex that GetCheckSum produces.
            return _viewModel.CheckSum == GetCheckSum(_viewModel.FilePath);
        }

        private string GetCheckSum(string filePath)
        {
            try
            {
                using (SHA256Managed sha256 = new SHA256Managed())
                {
                    byte[] buffer = File.ReadAllBytes(filePath);
                    // BitConverter gives uppercase pairs joined by dashes, e.g. bytes 0x0A, 0xFF
                    // become "0A-FF", then "0AFF"; a SHA-256 hash yields 64 characters.
                    return BitConverter.ToString(sha256.ComputeHash(buffer)).Replace("-", string.Empty);
                }
            }
            catch(Exception ex)
            {
                Logger.Printer(ex.Message, ex, typeof(ToolUtils), "GetCheckSum").ToError();
            }
            // A read or hash failure is logged and yields an empty string.
            return string.Empty;
        }
    }
}
