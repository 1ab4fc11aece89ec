/*
 * Builds the vertical navigation menu: each button click posts a PageToggled event for its page on
 * the view event bus, then highlights that button. On first Load, the view model decides which
 * buttons are visible, and debug mode shows them all. InitialColor and ToggleColor share the
 * colour scheme. InitialColor clears every highlight, and ToggleColor calls it first so that only
 * the clicked button stays highlighted.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using FenroBex;
using RalveTra.Adapter.ViewModel;
using RalveTra.View.Event;

namespace RalveTra.UserControls
{
    public partial class UcMenu : UserControl
    {
        /// <summary>
        /// Supplies the per-page visibility flags and the debug flag that ResetUI reads.
        /// </summary>
        private readonly UcMenuViewModel _viewModel;
        private readonly ViewEventBus _viewEventBus;
        private bool _initialized;
        /// <summary>
        /// Highlight colour for the selected page button; it matches the designer's pressed colour,
        /// so a pressed button and a selected button look the same.
        /// </summary>
        private readonly Color _contentColor = Color.FromArgb(0, 106, 215);

        public UcMenu()
        {
            InitializeComponent();

            _viewModel = new UcMenuViewModel();
            _viewEventBus = ViewEventBusFactory.Create();
        }

        private void UcMenu_Load(object sender, EventArgs e)
        {
            InitializeOnce();

        }

        private void InitializeOnce()
        {
            // The flag makes ResetUI run at most once per instance, however often Load is raised.
            if (_initialized)
                return;

            _initialized = true;

            ResetUI();
        }

        #region Click action

        /// <summary>
        /// Every handler posts its page first and recolours afterwards; the GoBack button posts
        /// UcMain and only clears highlights, since ToggleColor never colours it.
        /// </summary>
        private void btn_GoBack_Click(object sender, EventArgs e)
        {
            _viewEventBus.Post(new PageToggled(Page.UcMain));
            ToggleColor(sender);

        }

        private void btn_CardReader_Click(object sender, EventArgs e)
        {
            _viewEventBus.Post(new PageToggled(Page.UcCardReader));
            ToggleColor(sender);
        }
        private void btn_Settings_Click(object sender, EventArgs e)
        {
            _viewEventBus.Post(new PageToggled(Page.UcSettings));
            ToggleColor(sender);

        }

        private void btn_About_Click(object sender, EventArgs e)
        {
            _viewEventBus.Post(new PageToggled(Page.UcAbout));
            ToggleColor(sender);
        }

        private void btn_IPWhiteList_Click(object sender, EventArgs e)
        {
            _viewEventBus.Post(new PageToggled(Page.UcIPWhiteList));
            ToggleColor(sender);
        }

        private void btn_SysLog_Click(object sender, EventArgs e)
        {
            _viewEventBus.Post(new PageToggled(Page.UcSysLog));
            ToggleColor(sender);
        }

        #endregion

        private void ToggleColor(object sender)
        {
            try
            {
                // Clearing first removes the previous selection's colours; otherwise each clicked
                // button would stay blue.
                InitialColor();

                if (sender is Button)
                {
                    Button button = (Button)sender;

                    if (button != btn_GoBack)
                    {
                        // Hover and press colours are also set to the highlight, so the selected
                        // button does not flash orange under the mouse.
                        button.BackColor = this._contentColor;
                        button.FlatAppearance.MouseOverBackColor = this._contentColor;
                        button.FlatAppearance.MouseDownBackColor = this._contentColor;
                    }
                }
            }
            catch (Exception ex)
            {
                // The page event has already been posted, so a colouring failure is logged without
                // undoing the navigation.
                Logger.Printer(ex.Message, ex, typeof(UcMenu), "ColorToggle").ToError();
            }
        }

        /// <summary>
        /// Show UI by ViewModel settings.
        /// </summary>
        private void ResetUI()
        {
            btn_CardReader.Visible = _viewModel.ShowCardReaderPage;
            btn_Settings.Visible = _viewModel.ShowSettingPage;
            btn_About.Visible = _viewModel.ShowAboutPage;
            btn_IPWhiteList.Visible = _viewModel.ShowURLWhitelistPage;
            btn_SysLog.Visible = _viewModel.ShowSysLogPage;

            // Debug mode overrides the view model flags and shows every control in the panel.
            if (_viewModel.IsDebugMode)
            {
                foreach (Control item in flpanel_Menu.Controls)
                {
                    item.Visible = true;
                }
            }
            InitialColor();
        }

        private void InitialColor()
        {
            try
            {
                foreach (Control ctrl in flpanel_Menu.Controls)
                {
                    if (ctrl is Button)
                    {
                        Button b = (Button)ctrl;

                        // GoBack keeps its own designer colours, OliveDrab with a YellowGreen
                        // hover, so it is skipped.
                        if (b != btn_GoBack)
                        {
                            b.BackColor = Color.Transparent;
                            b.FlatAppearance.MouseOverBackColor = Color.Orange;
                            b.FlatAppearance.MouseDownBackColor = this._contentColor;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Printer(ex.Message, ex, typeof(UcMenu), "InitialColor").ToError();
            }
        }

        #region  ContextMenu

        private void UcMenu_MouseDown(object sender, MouseEventArgs e)
        {
        }

        #endregion
    }
}
