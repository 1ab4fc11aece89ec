// Stand-in for the CryptoAPI class of the maker's COM library JRSYSMSCRYPTOLib (see README,
// stubs/): signing, enveloping and the certificate store over Mono's CurrentUser store (UserStore.cs).
// Where the real library shows a certificate chooser, the first certificate with a key is taken.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Security;

namespace JRSYSMSCRYPTOLib
{
    public class jalterioMSCapiClass
    {
        private int _lastRV;
        private X509Certificate2 _signingCert;
        private X509Certificate2 _current;
        private string _openedStore = "My";

        public int GetLastRV() => _lastRV;

        public void SetLangID(int LangID) { }

        private string Run(Func<string> operation)
        {
            string result = "";
            _lastRV = CapiException.Run(() => result = operation());
            return result;
        }

        private static bool SerialIs(X509Certificate2 cert, string hexSerial) =>
            string.IsNullOrEmpty(hexSerial) || new Org.BouncyCastle.Math.BigInteger(hexSerial, 16).Equals(DotNetUtilities.FromX509Certificate(cert).SerialNumber);

        private static bool Matches(X509Certificate2 cert, string cn, string ou, string hexSerial, string issuerName)
        {
            var subject = DotNetUtilities.FromX509Certificate(cert).SubjectDN;
            return (string.IsNullOrEmpty(cn) || subject.GetValueList(X509Name.CN).Contains(cn))
                && (string.IsNullOrEmpty(ou) || subject.GetValueList(X509Name.OU).Contains(ou))
                && SerialIs(cert, hexSerial)
                && (string.IsNullOrEmpty(issuerName) || cert.Issuer.IndexOf(issuerName, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        private string Sign(Func<X509Certificate2, bool> match, int digestAlgId, string hexData, string hexDigest, bool detached, bool chain) => Run(() =>
        {
            var cert = UserStore.FindWithKey(match);
            var certs = new[] { cert };
            if (chain)
            {
                var builder = new X509Chain();
                builder.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                builder.Build(cert);
                certs = builder.ChainElements.Cast<X509ChainElement>().Select(e => e.Certificate).ToArray();
            }
            var signed = Crypto.Sign(DotNetUtilities.GetRsaKeyPair(UserStore.KeyOf(cert)).Private, DotNetUtilities.FromX509Certificate(cert),
                certs.Select(DotNetUtilities.FromX509Certificate), digestAlgId, hexData == null ? null : Crypto.FromHex(hexData),
                hexDigest == null ? null : Crypto.FromHex(hexDigest), detached);
            _signingCert = cert;
            return Crypto.ToHex(signed);
        });

        public string RSAP7SignExByCNHex(string CN, string HexSerialNum, string IssuerName, int DigestAlgId, string Data2BSignHex, bool IsContentDetached, int CertChosenPriorityCriteria) =>
            Sign(c => Matches(c, CN, null, HexSerialNum, IssuerName), DigestAlgId, Data2BSignHex, null, IsContentDetached, false);

        public string RSAP7SignExByCN2Hex(string CN, string OU, string HexSerialNum, string IssuerName, int DigestAlgId, string Data2BSignHex, bool IsContentDetached, int CertChosenPriorityCriteria) =>
            Sign(c => Matches(c, CN, OU, HexSerialNum, IssuerName), DigestAlgId, Data2BSignHex, null, IsContentDetached, false);

        public string RSAP7SignDigestExChooseKeyHex(int DigestAlgId, string Digest2BSignHex) => Sign(c => true, DigestAlgId, null, Digest2BSignHex, true, false);

        public string RSAP7SignDigestExChooseKeyHex2(string HexCertSN, int DigestAlgId, string Digest2BSignHex) =>
            Sign(c => SerialIs(c, HexCertSN), DigestAlgId, null, Digest2BSignHex, true, false);

        /// <summary>
        /// SHA-1, the library's first digest.
        /// </summary>
        public string RSAP7SignChooseKeyHex(string Data2BSignHex) => Sign(c => true, 0, Data2BSignHex, null, false, false);

        public string RSAP7SignChooseKeyHexWithCertChain(string Data2BSignHex, int IsCertChainNeeded) => Sign(c => true, 0, Data2BSignHex, null, false, IsCertChainNeeded != 0);

        /// <summary>
        /// AES-128, the callers' default cipher.
        /// </summary>
        public string RSAP7EncryptChooseKeyHex(string Data2BEncHex) =>
            Run(() => Crypto.ToHex(Crypto.Envelope(DotNetUtilities.FromX509Certificate(UserStore.FindWithKey(c => true)), 419, Crypto.FromHex(Data2BEncHex))));

        public string RSAP7DecryptHex(string P7EnvDataHex) => Run(() =>
        {
            var envelope = Crypto.FromHex(P7EnvDataHex);
            var cert = UserStore.FindWithKey(c => Crypto.Recipients(envelope).Any(r => DotNetUtilities.FromX509Certificate(c).SerialNumber.Equals(r.RecipientID.SerialNumber)));
            return Crypto.ToHex(Crypto.Decrypt(envelope, DotNetUtilities.FromX509Certificate(cert), DotNetUtilities.GetRsaKeyPair(UserStore.KeyOf(cert)).Private));
        });

        public string GetSigningCertHex() => Run(() => Crypto.ToHex((_signingCert ?? throw new CapiException(CapiException.CRYPT_E_NOT_FOUND)).RawData));

        /// <summary>
        /// The certificate last found, else the first with a key: 0 hex DER, any other Base64.
        /// </summary>
        public string CertValueExport(int EncodedFormat) => Run(() =>
        {
            var cert = _current ?? UserStore.FindWithKey(c => true);
            return EncodedFormat == 0 ? Crypto.ToHex(cert.RawData) : Convert.ToBase64String(cert.RawData);
        });

        public int StoreExportPFX(string HexSerialNum, string SubjectCN, string PfxPassword, string ExportPfxFilePath, bool IsFileDialogShown) =>
            _lastRV = CapiException.Run(() =>
            {
                var cert = UserStore.FindWithKey(c => Matches(c, SubjectCN, null, HexSerialNum, null));
                // A folder gets the file named after the certificate's CN.
                var path = Directory.Exists(ExportPfxFilePath) ? Path.Combine(ExportPfxFilePath, cert.GetNameInfo(X509NameType.SimpleName, false) + ".pfx") : ExportPfxFilePath;
                var pfx = new Org.BouncyCastle.Pkcs.Pkcs12StoreBuilder().Build();
                pfx.SetKeyEntry("key", new Org.BouncyCastle.Pkcs.AsymmetricKeyEntry(DotNetUtilities.GetRsaKeyPair(UserStore.KeyOf(cert)).Private),
                    new[] { new Org.BouncyCastle.Pkcs.X509CertificateEntry(DotNetUtilities.FromX509Certificate(cert)) });
                using (var file = File.Create(path))
                    pfx.Save(file, (PfxPassword ?? "").ToCharArray(), new SecureRandom());
            });

        public int StoreImportPFX(string PfxFilePath, string PfxPassword, int Flag) =>
            _lastRV = CapiException.Run(() => UserStore.ImportPfx(File.ReadAllBytes(PfxFilePath), PfxPassword));

        public int StoreImportCert(string Base64Cert, bool ExistenceReplaced) =>
            _lastRV = CapiException.Run(() =>
            {
                var cert = new X509Certificate2(Convert.FromBase64String(Base64Cert));
                if (!ExistenceReplaced && UserStore.Certificates().Any(c => c.Thumbprint == cert.Thumbprint))
                    throw new CapiException(CapiException.CRYPT_E_EXISTS);
                UserStore.Add(cert, null);
            });

        public bool OpenStoreUser(string StoreName)
        {
            _lastRV = CapiException.Run(() => UserStore.Open(StoreName, OpenFlags.ReadOnly | OpenFlags.OpenExistingOnly).Close());
            _openedStore = StoreName;
            return _lastRV == 0;
        }

        public bool FindCtxByCertDERHex(string HexCertDER)
        {
            Run(() =>
            {
                var der = Crypto.FromHex(HexCertDER);
                _current = UserStore.Certificates(_openedStore).FirstOrDefault(c => c.RawData.SequenceEqual(der)) ?? throw new CapiException(CapiException.CRYPT_E_NOT_FOUND);
                return "";
            });
            return _lastRV == 0;
        }

        public int DelCert2(string HexIssuerDER, string HexCertSN) =>
            _lastRV = CapiException.Run(() => UserStore.Remove(
                UserStore.Certificates().FirstOrDefault(c => Crypto.ToHex(c.IssuerName.RawData).Equals(HexIssuerDER, StringComparison.OrdinalIgnoreCase) && SerialIs(c, HexCertSN))
                ?? throw new CapiException(CapiException.CRYPT_E_NOT_FOUND)));
    }
}
