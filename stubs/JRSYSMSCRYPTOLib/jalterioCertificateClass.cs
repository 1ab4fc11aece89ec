// Stand-in for the certificate decoding class of the maker's COM library JRSYSMSCRYPTOLib (see
// README, stubs/). The Taiwan government CA fields (ID number, card holder rank, uniform
// organisation id) live in extensions the stand-in does not read: it answers "" for them.
using System;
using System.Linq;
using System.Text;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.X509;

namespace JRSYSMSCRYPTOLib
{
    public class jalterioCertificateClass
    {
        private static readonly string[] KeyUsageNames =
            { "digitalSignature", "nonRepudiation", "keyEncipherment", "dataEncipherment", "keyAgreement", "keyCertSign", "cRLSign", "encipherOnly", "decipherOnly" };

        private X509Certificate _cert;

        public int Init(string HexDerCertValue)
        {
            try
            {
                _cert = new X509CertificateParser().ReadCertificate(Crypto.FromHex(HexDerCertValue));
                return _cert == null ? 1024 : 0;
            }
            catch (Exception)
            {
                _cert = null;
                return 1026;
            }
        }

        public void Finalize() => _cert = null;

        private string Read(Func<X509Certificate, string> field) => _cert == null ? "" : field(_cert);

        public int GetCertVersion() => _cert?.Version ?? 0;

        private static int TimeT(DateTime time) => (int)(time - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;

        public string GetCertValidTime_NotBefore_Display() => Read(c => c.NotBefore.ToString("yyyy/MM/dd HH:mm:ss"));

        public int GetCertValidTime_NotBefore_Timet() => _cert == null ? 0 : TimeT(_cert.NotBefore);

        public string GetCertValidTime_NotAfter_Display() => Read(c => c.NotAfter.ToString("yyyy/MM/dd HH:mm:ss"));

        public int GetCertValidTime_NotAfter_Timet() => _cert == null ? 0 : TimeT(_cert.NotAfter);

        public string GetCertSerialNumberHex() => Read(c => Crypto.ToHex(c.SerialNumber.ToByteArrayUnsigned()));

        public string GetCertSubjectUTF8StringHex() => Read(c => Crypto.ToHex(Encoding.UTF8.GetBytes(c.SubjectDN.ToString())));

        public string GetCertIssuerNameUTF8StringHex() => Read(c => Crypto.ToHex(Encoding.UTF8.GetBytes(c.IssuerDN.ToString())));

        /// <summary>
        /// The URLs ("URL:") and e-mail addresses ("EMAIL:") of the Subject Alternative Name, by commas.
        /// </summary>
        public string GetCertSubjectAlternativeName() => Read(c => string.Join(",", (c.GetSubjectAlternativeNames() ?? new System.Collections.ArrayList())
            .Cast<System.Collections.IList>()
            .Where(n => (int)n[0] == GeneralName.UniformResourceIdentifier || (int)n[0] == GeneralName.Rfc822Name)
            .Select(n => ((int)n[0] == GeneralName.Rfc822Name ? "EMAIL:" : "URL:") + n[1])));

        public string GetCertIdentityNoL4() => "";

        public string GetCertUniqueIdHex() => Read(c => c.CertificateStructure.TbsCertificate.SubjectUniqueID == null ? "" : Crypto.ToHex(c.CertificateStructure.TbsCertificate.SubjectUniqueID.GetBytes()));

        public string GetCertCardHolderRankString() => "";

        public string GetCertUnifromOrganizationIDString() => "";

        public string GetCertKeyUsage() => Read(c => c.GetKeyUsage() == null ? "" : string.Join(", ", KeyUsageNames.Where((name, bit) => c.GetKeyUsage()[bit])));
    }
}
