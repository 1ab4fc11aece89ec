// Stand-in for the PKCS#11 token class of the maker's COM library JRSYSMSCRYPTOLib (see README,
// stubs/). The driver is not loaded: the one slot holds the software token of SoftToken.cs.
// Return values are PKCS#11 CKR codes.
using System;
using System.IO;
using System.Linq;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.X509;
using BcCertificate = Org.BouncyCastle.X509.X509Certificate;

namespace JRSYSMSCRYPTOLib
{
    public class jrsysPKCS11Class : SoftTokenDevice
    {
        private BcCertificate _lastCertificate;

        public void SetLangID(int LangID) { }

        /// <summary>
        /// P11DriverName is ignored and 0 is always returned here, so the 605 and 602 codes that
        /// the wrapper's Initialize documents for a missing or wrong driver file never come from
        /// this stub.
        /// </summary>
        public int Init2(string P11DriverName) => SetRV(0);

        public int GetPresentSlots() => SetRV(Token == null ? CKR_TOKEN_NOT_PRESENT : 0);

        public int GetPresentSlotCount() => Token == null ? 0 : 1;

        public int SetPresentSlot(int SlotID) => SetRV(Token == null ? CKR_TOKEN_NOT_PRESENT : SlotID == 0 ? 0 : CKR_SLOT_ID_INVALID);

        public string GetTokenSN() => Run(() => Token.SerialNumber, false);

        public int OpenSession() => SetRV(Token == null ? CKR_TOKEN_NOT_PRESENT : 0);

        public int CloseSession()
        {
            LoggedIn = false;
            return SetRV(0);
        }

        public void Finalize() => LoggedIn = false;

        /// <summary>
        /// Fields by ';': label, manufacturer, model, serial, flags, max and open sessions, max and
        /// open r/w sessions, max and min PIN length, free and total memory, free and total private
        /// memory, hardware major and minor, firmware major and minor.
        /// </summary>
        public string GetTokenInfo() => Run(() =>
        {
            var size = Token.Certificates.Sum(c => c.Value.GetEncoded().Length);
            var issuer = Token.Certificate?.IssuerDN.GetValueList(X509Name.O).Cast<string>().FirstOrDefault() ?? "";
            return string.Join(";", Token.Label, issuer, "Software token", Token.SerialNumber, 0x40D, 1, 1, 1, 1, 64, 4, 65536 - size, 65536, 65536 - size, 65536, 1, 0, 1, 0);
        }, false);

        public int GetCerts()
        {
            Run(() => "", false);
            return Token == null ? 0 : Token.Certificates.Count;
        }

        public string GetCertByIndex(int index) => Run(() => Crypto.ToHex(Token.Certificates[index].Value.GetEncoded()), false);

        public int GetSlotIndexByCertIndex(int index)
        {
            Run(() => Token.Certificates[index].Value.ToString(), false);
            return 0;
        }

        private string Sign(string hexSerial, int digestAlg, string hexData, string hexDigest, bool chain)
        {
            try
            {
                _lastCertificate = LoggedIn && Token != null ? SignerBySerial(hexSerial) : null;
            }
            catch (ArgumentException)
            {
                SetRV(CKR_OBJECT_HANDLE_INVALID);
                return "";
            }
            return SignHex(_lastCertificate, digestAlg, hexData, hexDigest, chain);
        }

        public string EncodeP7SignedDataByTokenHex(int IsSilent, int DigestAlg, string Data2BSigned) => Sign(null, DigestAlg, Data2BSigned, null, false);

        public string EncodeP7SignedDataByTokenHexWithCertChain(int IsSilent, int DigestAlg, string Data2BSigned, int IsCertChainNeeded) =>
            Sign(null, DigestAlg, Data2BSigned, null, IsCertChainNeeded != 0);

        public string EncodeP7SignedDataByTokenCertSN(string CertHexSN, int DigestAlg, string Data2BSigned) => Sign(CertHexSN, DigestAlg, Data2BSigned, null, false);

        public string EncodeP7SignedDigestByTokenHex(int IsSilent, int DigestAlg, string Digest2BSigned) => Sign(null, DigestAlg, null, Digest2BSigned, false);

        public string EncodeP7SignedDigestByTokenCertSN(string HexSN, int DigestAlg, string Digest2BSigned) => Sign(HexSN, DigestAlg, null, Digest2BSigned, false);

        public string EncodeP7EnvelopedDataByTokenHex(int IsSilent, int SKeyAlg, string HexData) =>
            Run(() => Crypto.ToHex(Crypto.Envelope(Token.Certificate, Crypto.P11CipherOid(SKeyAlg), Crypto.FromHex(HexData))), false);

        public string DecodeP7EnvelopedDataByTokenHex(int IsSilent, string HexP7EnvelopedData) => DecryptHex(HexP7EnvelopedData);

        public int EncodeP7EnvelopedDataByToken_FileToFile(int IsSilent, int SKeyAlg, string SourceDataFilePath, string P7EnvelopedDataFilePath) =>
            Run(() => File.WriteAllBytes(P7EnvelopedDataFilePath, Crypto.Envelope(Token.Certificate, Crypto.P11CipherOid(SKeyAlg), File.ReadAllBytes(SourceDataFilePath))), false);

        public int DecodeP7EnvelopedDataByToken_FileToFile(int IsSilent, string P7EnvelopedDataFilePath, string DecryptedDataFilePath) =>
            Run(() => File.WriteAllBytes(DecryptedDataFilePath, Decrypt(File.ReadAllBytes(P7EnvelopedDataFilePath))));

        /// <summary>
        /// The certificate of the last signature.
        /// </summary>
        public string GetCorrespondingCertValueHex() => Run(() => Crypto.ToHex(_lastCertificate.GetEncoded()), false);

        private string CertificateHex(int usage) =>
            Run(() => Crypto.ToHex(Token.Certificates.Select(c => c.Value).First(c => Token.KeyOf(c) != null && (c.GetKeyUsage() == null || c.GetKeyUsage().Where((set, bit) => set && (usage & (0x80 >> bit)) != 0).Any())).GetEncoded()), false);

        public string GetSignCertHex(int IsSilent) => CertificateHex(KeyUsage.DigitalSignature);

        public string GetEncCertHex(int IsSilent) => CertificateHex(KeyUsage.KeyEncipherment | KeyUsage.DataEncipherment);

        public int ImportKeyPairAndCertFromPFX(string CertLabel, string KeyLabel, string HexPfx, string PfxPassword) =>
            Run(() => Token.ImportPfx(Crypto.FromHex(HexPfx), PfxPassword, CertLabel, KeyLabel));

        public int DeleteKeyAndCert(string HexSN)
        {
            var cert = Token == null || !LoggedIn ? null : Token.CertificateBySerial(HexSN);
            if (Token != null && LoggedIn && cert == null)
                return SetRV(CKR_OBJECT_HANDLE_INVALID);
            return Run(() =>
            {
                Token.Keys.RemoveAll(k => k.Value.Public.Equals(cert.GetPublicKey()));
                Token.Certificates.RemoveAll(c => c.Value.Equals(cert));
            });
        }

        public string GenKeyAndCsr(int KeyLenInBits, int KeyUsage, int DigestAlgId, string KeyLabel, string ContainerName, string SubjectDN, string SubjectAltName) =>
            Run(() => Crypto.Csr(Token.GenerateKey(KeyLabel, KeyLenInBits), DigestAlgId, SubjectDN, SubjectAltName));

        public string GenCsrByPublicKeyLabel(string KeyLabel, int DigestAlgId, string SubjectDN, string SubjectAltName) =>
            Run(() => Crypto.Csr(Token.Keys.First(k => k.Key == KeyLabel).Value, DigestAlgId, SubjectDN, SubjectAltName));

        public int ImportCertificate(string CertLabel, string ContainerName, string HexCert) => ImportCertificate2(CertLabel, HexCert);

        public int ImportCertificate2(string CertLabel, string HexCert) =>
            Run(() => Token.AddCertificate(CertLabel, new X509CertificateParser().ReadCertificate(Crypto.FromHex(HexCert))));

        /// <summary>
        /// Session key storage is not among the software token's objects.
        /// </summary>
        public int ImportSKS(string CertLabel, string KeyLabel, string SessionLabel, string HexEncPfx, string PfxPassword) => SetRV(CKR_FUNCTION_NOT_SUPPORTED);

        public string GetSInfo(string SessionLabel)
        {
            SetRV(CKR_FUNCTION_NOT_SUPPORTED);
            return "";
        }

        public int FindRSAPublicKey()
        {
            Run(() => "", false);
            return Token == null ? 0 : Token.Keys.Count;
        }

        private static string PublicKeyHex(Org.BouncyCastle.Crypto.AsymmetricCipherKeyPair pair) =>
            Crypto.ToHex(SubjectPublicKeyInfoFactory.CreateSubjectPublicKeyInfo(pair.Public).GetDerEncoded());

        public string GetRSAPublicKeyHexByIndex(int index) => Run(() => PublicKeyHex(Token.Keys[index].Value), false);

        public string GetRSAPublicKeyHexByLabel(string KeyLabel) => Run(() => PublicKeyHex(Token.Keys.First(k => k.Key == KeyLabel).Value), false);
    }
}
