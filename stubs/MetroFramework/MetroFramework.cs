// Stand-in for MetroFramework (a WinForms "Metro" UI library that is not served): the form,
// tool tip, progress bar and label types RalveTra's designers use, as plain WinForms controls
// with the style properties kept, and MoveAnimation, which really moves a control.
using System.Drawing;
using System.Windows.Forms;

namespace MetroFramework
{
    public enum MetroColorStyle { Blue, Orange }

    public enum MetroThemeStyle { Light }

    public enum MetroLabelSize { Medium, Tall }
}

namespace MetroFramework.Forms
{
    public enum MetroFormShadowType { SystemShadow }

    public class MetroForm : Form
    {
        /// <summary>
        /// Off the taskbar until shown: Mono's X11 layer recreates a window whose taskbar entry
        /// changes, and waits forever when that happens while it is being hidden.
        /// </summary>
        public MetroForm()
        {
            ShowInTaskbar = false;
        }

        public MetroFormShadowType ShadowType { get; set; }

        public MetroColorStyle Style { get; set; }

        /// <summary>
        /// Whether the user may resize the window.
        /// </summary>
        public bool Resizable
        {
            get => FormBorderStyle == FormBorderStyle.Sizable;
            set => FormBorderStyle = value ? FormBorderStyle.Sizable : FormBorderStyle.FixedSingle;
        }

        private bool _shown, _showing, _hiddenWhileShowing;

        /// <summary>
        /// A form that hides itself while it is first shown (in Load) stays hidden: Mono maps it
        /// once Load returns whatever Load did, so it is hidden again when the window has settled.
        /// </summary>
        protected override void SetVisibleCore(bool value)
        {
            if (_showing && !value)
                _hiddenWhileShowing = true;
            var firstShow = value && !_shown;
            _shown |= value;
            _showing |= firstShow;
            base.SetVisibleCore(value);
            if (firstShow)
            {
                _showing = false;
                if (_hiddenWhileShowing)
                    BeginInvoke((MethodInvoker)Hide);
                _hiddenWhileShowing = false;
            }
        }
    }
}

namespace MetroFramework.Components
{
    public class MetroStyleManager
    {
    }

    public class MetroToolTip : ToolTip
    {
        public MetroColorStyle Style { get; set; }

        public MetroThemeStyle Theme { get; set; }

        public MetroStyleManager StyleManager { get; set; }
    }
}

namespace MetroFramework.Controls
{
    public class MetroProgressBar : ProgressBar
    {
    }

    public class MetroLabel : Label
    {
        private MetroLabelSize _fontSize = MetroLabelSize.Medium;

        public MetroLabelSize FontSize
        {
            get => _fontSize;
            set
            {
                _fontSize = value;
                Font = new Font(Font.FontFamily, value == MetroLabelSize.Medium ? 11f : 14f);
            }
        }
    }
}

namespace MetroFramework.Animation
{
    public enum TransitionType { Linear }

    public class MoveAnimation
    {
        /// <summary>
        /// Moves the control to the target in that many steps, one per timer tick.
        /// </summary>
        public void Start(Control control, Point target, TransitionType transition, int steps)
        {
            var start = control.Location;
            var step = 0;
            var timer = new Timer { Interval = 15 };
            timer.Tick += (sender, e) =>
            {
                step++;
                control.Location = new Point(start.X + (target.X - start.X) * step / steps, start.Y + (target.Y - start.Y) * step / steps);
                if (step >= steps)
                {
                    timer.Stop();
                    timer.Dispose();
                }
            };
            timer.Start();
        }
    }
}
