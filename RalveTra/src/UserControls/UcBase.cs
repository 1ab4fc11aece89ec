using System.Drawing;
using System.Windows.Forms;
using RalveTra.Component;
using RalveTra.View.Event;

namespace RalveTra.UserControls
{
    /// <summary>
    /// A page of the main window: its panel, with the window's narrow and close buttons at the
    /// top right, and dragging the panel moves the window.
    /// </summary>
    public class UcBase : UserControl
    {
        protected DoubleBufferedPanel dbpanel_Base;

        public UcBase()
        {
            Size = new Size(580, 400);
            Dock = DockStyle.Fill;
            dbpanel_Base = new DoubleBufferedPanel { Size = Size, Dock = DockStyle.Fill, BackColor = Color.FromArgb(0, 106, 215) };
            var close = HeaderButton("×", 0);
            close.Click += (sender, e) => ViewEventBus.Post(new CloseClicked());
            var narrow = HeaderButton("_", 1);
            narrow.Click += (sender, e) => ViewEventBus.Post(new NarrowClicked());
            dbpanel_Base.MouseDown += (sender, e) =>
            {
                if (e.Button == MouseButtons.Left)
                    ViewEventBus.Post(new MouseLeftClickedOnPanel());
            };
            Controls.Add(dbpanel_Base);
        }

        private Button HeaderButton(string text, int index)
        {
            var button = new Button
            {
                Text = text,
                Size = new Size(30, 26),
                FlatStyle = FlatStyle.Flat,
                ForeColor = Color.White,
                Anchor = AnchorStyles.Top | AnchorStyles.Right,
                Location = new Point(Width - 34 * (index + 1), 4)
            };
            button.FlatAppearance.BorderSize = 0;
            dbpanel_Base.Controls.Add(button);
            return button;
        }

        protected ViewEventBus ViewEventBus { get; } = ViewEventBusFactory.Create();

        /// <summary>
        /// Lays the page out again for its data.
        /// </summary>
        protected virtual void ResetUI()
        {
        }
    }
}
