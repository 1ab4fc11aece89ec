// Stand-in for the secure microSD class of the maker's COM library JRSYSMSCRYPTOLib (see README,
// stubs/): the card is the software token of SoftToken.cs.
using System;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Encodings;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.X509;

namespace JRSYSMSCRYPTOLib
{
    public class jalterioSecureMicroSDClass : SoftTokenDevice
    {
        private AsymmetricCipherKeyPair _generatedKey;

        public bool Init() => SetRV(Token == null ? CKR_TOKEN_NOT_PRESENT : 0) == 0;

        public bool IsjrsysMicroSDPresent() => Init();

        /// <summary>
        /// The card's own PIN prompt.
        /// </summary>
        public int Login2() => LoginEx("", "");

        public void Finalize() => LoggedIn = false;

        public string EncodeP7SignedDataByTokenHex(string HexData, int EncAlgId) => SignHex(Token?.Certificate, EncAlgId, HexData, null, false);

        public bool DecodeP7SignedDataAndVerify(string HexP7SignedData) => Run(() => Crypto.Verify(Crypto.FromHex(HexP7SignedData)) ? "1" : "", false) == "1";

        public string EncodeP7EnvelopedDataByTokenHex(string HexData, int EncAlgId) => EnvelopeHex(EncAlgId, HexData);

        public string DecodeP7EnvelopedDataByTokenHex(string HexEnvData) => DecryptHex(HexEnvData);

        /// <summary>
        /// RSA with PKCS#1 v1.5 padding; the card has no other.
        /// </summary>
        private string Rsa(bool encrypt, string hex) => Run(() =>
        {
            var rsa = new Pkcs1Encoding(new RsaEngine());
            rsa.Init(encrypt, encrypt ? Token.Certificate.GetPublicKey() : Token.KeyOf(Token.Certificate));
            var data = Crypto.FromHex(hex);
            return Crypto.ToHex(rsa.ProcessBlock(data, 0, data.Length));
        }, !encrypt);

        public string EncryptByPublicKey(string HexData, int EncAlgId) => Rsa(true, HexData);

        public string DecryptByPrivateKey(string HexEncryptedData, int EncAlgId) => Rsa(false, HexEncryptedData);

        public string ExportCertificateHex() => CertificateHex();

        public bool ChangePIN(string OldPIN, string NewPIN)
        {
            if (CheckPin(OldPIN, true) != 0)
                return false;
            Token.UserPin = NewPIN;
            return true;
        }

        public string GenKeyAndCsr(int KeySize, int DigestAlgId, string SubjectDN, string SubjectAltName) =>
            Run(() => Crypto.Csr(_generatedKey = Token.GenerateKey("", KeySize), DigestAlgId, SubjectDN, SubjectAltName));

        /// <summary>
        /// Takes the certificate issued for the key GenKeyAndCsr made.
        /// </summary>
        public int ImportCert(string CertHex) => Run(() =>
        {
            var cert = new X509CertificateParser().ReadCertificate(Crypto.FromHex(CertHex));
            if (_generatedKey == null || !_generatedKey.Public.Equals(cert.GetPublicKey()))
                throw new ArgumentException("The certificate is not for the card's new key.");
            Token.Certificates.Insert(0, new System.Collections.Generic.KeyValuePair<string, X509Certificate>("", cert));
        });
    }
}
