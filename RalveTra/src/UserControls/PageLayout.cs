using System.Drawing;
using System.Windows.Forms;

namespace RalveTra.UserControls
{
    /// <summary>
    /// The plain layout of the pages below UcMain: a title and a column of rows.
    /// </summary>
    internal static class PageLayout
    {
        public static FlowLayoutPanel Column(Control parent, string title)
        {
            parent.Controls.Add(new Label { Text = title, ForeColor = Color.White, Font = new Font(SystemFonts.DefaultFont.FontFamily, 14), Location = new Point(16, 10), AutoSize = true });
            // The size is taken from the parent when this is called. A parent 600 by 400 gives 568
            // by 340 at (16, 48), leaving 16 pixels at each side and 12 at the bottom. The anchors
            // then follow later resizes.
            var column = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true, Location = new Point(16, 48), Size = new Size(parent.Width - 32, parent.Height - 60), Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right, ForeColor = Color.White };
            parent.Controls.Add(column);
            return column;
        }

        public static FlowLayoutPanel Row(Control column, params Control[] controls)
        {
            // The row grows to fit its controls and keeps them on one line.
            var row = new FlowLayoutPanel { AutoSize = true, WrapContents = false };
            row.Controls.AddRange(controls);
            column.Controls.Add(row);
            return row;
        }

        /// <summary>
        /// The 6-pixel top padding moves the text down beside taller controls in the same row.
        /// </summary>
        public static Label Text(string text) => new Label { Text = text, AutoSize = true, Padding = new Padding(0, 6, 0, 0) };
    }
}
