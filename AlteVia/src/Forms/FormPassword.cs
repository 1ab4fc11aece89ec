using System.Drawing;
using System.Windows.Forms;

namespace AlteVia.Forms
{
    public class FormPassword : DialogForm
    {
        private readonly Label _description = new Label { AutoSize = true };
        private readonly TextBox _password = new TextBox { UseSystemPasswordChar = true, Width = 380 };
        private readonly Label _error = new Label { Text = "The password is incorrect.", ForeColor = Color.Red, AutoSize = true, Visible = false };

        public FormPassword(string header) : base(header)
        {
            Body.Controls.Add(_description);
            Body.Controls.Add(new Label { Text = "Password", AutoSize = true });
            Body.Controls.Add(_password);
            Body.Controls.Add(_error);
            ClientSize = new Size(420, 180);
        }

        public string Password => _password.Text;

        /// <summary>
        /// What the password opens, e.g. the token's name and serial number.
        /// </summary>
        public string Description { get => _description.Text; set => _description.Text = value; }

        /// <summary>
        /// Shows the hint that the last password was wrong.
        /// </summary>
        public bool IsPwdError { get => _error.Visible; set => _error.Visible = value; }
    }
}
