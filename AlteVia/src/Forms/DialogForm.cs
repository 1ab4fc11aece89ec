using System.Drawing;
using System.Windows.Forms;

namespace AlteVia.Forms
{
    /// <summary>
    /// What the API's dialogs share: a header in the theme colour, OK and Cancel, top-most on demand.
    /// </summary>
    public class DialogForm : Form
    {
        private readonly Label _header = new Label { Dock = DockStyle.Top, Height = 36, Font = new Font(SystemFonts.DefaultFont.FontFamily, 11), TextAlign = ContentAlignment.MiddleLeft };
        protected readonly FlowLayoutPanel Body = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, Padding = new Padding(8) };
        protected readonly Button OkButton = new Button { Text = "OK", DialogResult = DialogResult.OK };

        public DialogForm(string header)
        {
            _header.Text = header;
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
            // In a right-to-left flow, Cancel goes in first so it sits at the right edge with OK
            // to its left. FormWhiteList relies on Cancel being Controls[0].
            buttons.Controls.Add(new Button { Text = "Cancel", DialogResult = DialogResult.Cancel });
            buttons.Controls.Add(OkButton);
            // Body is added first so that WinForms docks it last, and it fills only the room that
            // the header and the button row leave.
            Controls.Add(Body);
            Controls.Add(buttons);
            Controls.Add(_header);
            AcceptButton = OkButton;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = MinimizeBox = false;
            ClientSize = new Size(420, 260);
        }

        public string Title { get => Text; set => Text = value; }

        public bool DialogTopMost { get => TopMost; set => TopMost = value; }

        public Color ThemeColor
        {
            get => _header.BackColor;
            set
            {
                // An empty colour falls back to the system highlight colour. The text stays white
                // either way.
                _header.BackColor = value.IsEmpty ? SystemColors.Highlight : value;
                _header.ForeColor = Color.White;
            }
        }
    }
}
