using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;

namespace AlteVia.Forms
{
    /// <summary>
    /// Chooses one certificate from the certificates of each token, by token serial number.
    /// </summary>
    public class FormP11CertChoose : FormSmartCardSelect
    {
        public FormP11CertChoose(string header) : base(header)
        {
            Choices.Columns[0].Text = "Certificate";
            Choices.Columns[1].Text = "Token serial number";
        }

        public Dictionary<string, List<X509Certificate2>> AllTokenCertDic
        {
            set
            {
                Choices.Items.Clear();
                foreach (var token in value)
                    foreach (var cert in token.Value)
                        Choices.Items.Add(new ListViewItem(new[] { cert.GetNameInfo(X509NameType.SimpleName, false), token.Key }) { Tag = token.Key, ToolTipText = cert.Subject }).Name = cert.SerialNumber;
                if (Choices.Items.Count > 0)
                    Choices.Items[0].Selected = true;
                // Stored only after the list is filled. CertSelected looks up this dictionary by
                // token key.
                _certs = value;
            }
        }

        private Dictionary<string, List<X509Certificate2>> _certs = new Dictionary<string, List<X509Certificate2>>();

        /// <summary>
        /// Null when no row is selected. With two certificates of the same serial number on one
        /// token, the first is returned.
        /// </summary>
        public X509Certificate2 CertSelected => Selected == null ? null : _certs[(string)Selected.Tag].Find(c => c.SerialNumber == Selected.Name);
    }
}
