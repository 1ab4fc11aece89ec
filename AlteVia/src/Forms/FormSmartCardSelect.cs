using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace AlteVia.Forms
{
    /// <summary>
    /// Chooses one token from the token information list (TokenName, SerialNumber, ...).
    /// </summary>
    public class FormSmartCardSelect : DialogForm
    {
        protected readonly ListView Choices = new ListView { View = View.Details, FullRowSelect = true, MultiSelect = false, Width = 400, Height = 150 };

        public FormSmartCardSelect(string header) : base(header)
        {
            Choices.Columns.Add("Token", 200);
            Choices.Columns.Add("Serial number", 190);
            Body.Controls.Add(Choices);
            // A double-click on a row closes the form with OK. A double-click with no row selected
            // does nothing.
            Choices.DoubleClick += (s, e) => { if (Choices.SelectedItems.Count > 0) { DialogResult = DialogResult.OK; } };
        }

        public List<Dictionary<string, string>> AllTokenInfoList
        {
            set
            {
                Choices.Items.Clear();
                foreach (var token in value)
                    Choices.Items.Add(new ListViewItem(new[] { token["TokenName"], token["SerialNumber"] }) { Tag = token["SerialNumber"] });
                // The first row is preselected, so pressing OK straight away returns the first
                // token.
                if (Choices.Items.Count > 0)
                    Choices.Items[0].Selected = true;
            }
        }

        protected ListViewItem Selected => Choices.SelectedItems.Cast<ListViewItem>().FirstOrDefault();

        /// <summary>
        /// Empty, not null, when no row is selected.
        /// </summary>
        public virtual string SmartCardSnSelected => Selected?.Tag as string ?? string.Empty;
    }
}
