using System.Drawing;
using System.Windows.Forms;

namespace AlteVia.Forms
{
    /// <summary>
    /// Asks whether a page whose origin is not on the white list may use the service.
    /// </summary>
    public class FormWhiteList : DialogForm
    {
        public FormWhiteList(string header, string origin) : base(header)
        {
            Title = "White list";
            Body.Controls.Add(new Label { Text = origin + " asks to use the service.", AutoSize = true, MaximumSize = new Size(390, 0) });
            OkButton.Text = "Always allow";
            OkButton.AutoSize = true;
            // Yes marks "Allow once", so Choice can tell it apart from OK.
            var once = new Button { Text = "Allow once", AutoSize = true, DialogResult = DialogResult.Yes };
            OkButton.Parent.Controls.Add(once);
            // Controls[0] is the Cancel button that DialogForm adds first. Making it CancelButton
            // also maps Escape to Deny.
            CancelButton = (Button)OkButton.Parent.Controls[0];
            CancelButton.DialogResult = DialogResult.Cancel;
            ((Button)CancelButton).Text = "Deny";
            ClientSize = new Size(420, 150);
        }

        /// <summary>
        /// Any other result, closing the window included, counts as Deny.
        /// </summary>
        public WhiteListChoice Choice =>
            DialogResult == DialogResult.OK ? WhiteListChoice.AlwaysAllowed : DialogResult == DialogResult.Yes ? WhiteListChoice.AllowedOnce : WhiteListChoice.Deny;
    }
}
