using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Windows.Forms;
using AlteVia.Api;
using AlteVia.Forms;
using AlteVia.JsonPara;
using AlteVia.Server;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Xunit;
using static Tests.Cms;

namespace Tests
{
    /// <summary>
    /// The API methods as the server calls them, over the stand-ins: the user store of this test
    /// run (XDG_CONFIG_HOME is a temporary folder) and the software token.
    /// </summary>
    public class ApiTests : IClassFixture<TokenFixture>, IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test starts with the token inserted,
        /// and Dispose deletes its certificate and removes the token afterwards.
        /// </summary>
        private readonly TokenFixture _token;

        public ApiTests(TokenFixture token)
        {
            _token = token;
            _token.Insert();
        }

        public void Dispose()
        {
            // Tests that already deleted the certificate make this call fail; its answer is never
            // checked, so that failure is ignored.
            ApiMS.DeleteKeyAndCertCAPI(Delete(_token.Certificate));
            TokenFixture.Remove();
        }

        /// <summary>
        /// The API methods write their results back into the para they are given, such as Message,
        /// SignerCert and CertVersion, so tests read the answer from the para.
        /// </summary>
        private static ApiPara Para() => new ApiPara { ServerStartInfo = new WsServerStartInfo() };

        private static void Ok(ApiPara answer)
        {
            // The call's Message becomes the assertion message, so a failing call shows its own
            // error text.
            Assert.False(answer.IsError, answer.Message);
            Assert.Equal(0, answer.RV);
        }

        private static CmsSignedData Verified(string hexCms, byte[] detachedContent = null) => Cms.Verified(Cms.Bytes(hexCms), detachedContent);

        /// <summary>
        /// Signed content is decoded with Encoding.Default here. The PFX signing test decodes with
        /// UTF-8 instead, because that call signs the UTF-8 bytes of its text.
        /// </summary>
        private static string Content(CmsSignedData signed) => Encoding.Default.GetString((byte[])signed.SignedContent.GetContent());

        private ApiPara ImportTokenPfx(string password)
        {
            var para = Para();
            para.ComMSCapiPara.HexPfx = Hex(File.ReadAllBytes(_token.Pfx));
            para.ComMSCapiPara.PfxPassword = password;
            return ApiMS.StoreImportPFX(para);
        }

        private static ApiPara Delete(X509Certificate2 cert)
        {
            var para = Para();
            // A certificate is identified by its issuer's DER name and its serial number.
            // X509Certificate2.SerialNumber is that number as big-endian hex.
            para.ComMSCapiPara.HexIssuerDER = Hex(cert.IssuerName.RawData);
            para.ComMSCapiPara.HexCertSN = cert.SerialNumber;
            return para;
        }

        [Fact]
        public void ConvertsAndDigests()
        {
            var para = Para();
            para.ComUtilsPara.HexString = "0102FF";
            // 0102FF is the bytes 01 02 FF, which is AQL/ in Base64.
            Assert.Equal("AQL/", ApiMS.HexToBase64(para).Message);
            para.ComUtilsPara.Base64String = "AQL/";
            Assert.Equal("0102FF", ApiMS.Base64ToHex(para).Message);
            para.ComUtilsPara.UnicodeString = "abc";
            // abc in the set code page is 61 62 63.
            Assert.Equal("616263", ApiMS.UnicodeToHex(para).Message);
            para.ComUtilsPara.HexString = "616263";
            Assert.Equal("abc", ApiMS.HexToUnicode(para).Message);
            para.ComCryptoPara.HexData = "616263";
            para.ComCryptoPara.DigestAlgId = 7;
            // The expected value is the SHA-256 digest of abc, so DigestAlgId 7 must select
            // SHA-256.
            Assert.Equal("BA7816BF8F01CFEA414140DE5DAE2223B00361A396177A9CB410FF61F20015AD", ApiMS.DigestData(para).Message);

            // An unknown digest gives no digest; the method reports no error of its own.
            para.ComCryptoPara.DigestAlgId = 99;
            Assert.Equal("", ApiMS.DigestData(para).Message);
        }

        [Fact]
        public void KeepsCertificatesInTheUserStore()
        {
            // A failed import with the wrong password must leave nothing behind that stops the
            // next import.
            Assert.Equal(86, ImportTokenPfx("wrong").RV);
            Ok(ImportTokenPfx(TokenFixture.Pin));
            var der = Hex(_token.Certificate.RawData);

            var find = Para();
            find.ComMSCapiPara.StoreName = "My";
            find.ComMSCapiPara.HexCertDER = der;
            Assert.Equal("True", ApiMS.FindCtxByCertDERHex(find).Message);
            Assert.Equal(der, ApiMS.ExportCertToHex(Para()).Message);

            var decode = Para();
            decode.ComCertificatePara.HexDerCertValue = der;
            Ok(ApiMS.DecodeCertificate(decode));
            Assert.Equal("3", decode.ComCertificatePara.CertVersion);
            Assert.Contains("CN=Token User", decode.ComCertificatePara.CertSubject);
            // The two serial strings may differ only in leading zeros. For example, a serial whose
            // high bit is set carries an extra 00.
            Assert.Equal(_token.Certificate.SerialNumber.TrimStart('0'), decode.ComCertificatePara.CertSerial.TrimStart('0'));

            // Importing a certificate that is already in the store fails unless ExistenceReplaced
            // is set.
            var import = Para();
            import.ComMSCapiPara.Base64Cert = Convert.ToBase64String(_token.Certificate.RawData);
            Assert.NotEqual(0, ApiMS.StoreImportCert(import).RV);
            import = Para();
            import.ComMSCapiPara.Base64Cert = Convert.ToBase64String(_token.Certificate.RawData);
            import.ComMSCapiPara.ExistenceReplaced = true;
            Ok(ApiMS.StoreImportCert(import));

            var value = Para();
            value.ComMSCapiPara.SubjectName = _token.Certificate.SubjectName.Name;
            value.ComMSCapiPara.KeyUsage = "0";
            value.ComMSCapiPara.ValueType = "1";
            Ok(ApiMS.FindCertValue(value));
            Assert.Contains(_token.Certificate.SerialNumber.TrimStart('0'), value.Message);
            // No filter at all finds every certificate.
            var any = Para();
            any.ComMSCapiPara.KeyUsage = "";
            any.ComMSCapiPara.ValueType = "1";
            Ok(ApiMS.FindCertValue(any));
            Assert.Contains(_token.Certificate.SerialNumber.TrimStart('0'), any.Message);

            Ok(ApiMS.DeleteKeyAndCertCAPI(Delete(_token.Certificate)));
            Assert.Equal("False", ApiMS.FindCtxByCertDERHex(find).Message);
            // Deleting twice is an error. This is why Dispose's own delete after this test fails.
            Assert.NotEqual(0, ApiMS.DeleteKeyAndCertCAPI(Delete(_token.Certificate)).RV);
        }

        [Fact]
        public void SignsAndEnvelopesWithTheStoresKey()
        {
            Ok(ImportTokenPfx(TokenFixture.Pin));

            var byCn = Para();
            byCn.ComMSCapiPara.CN = "Token User";
            byCn.ComMSCapiPara.DigestAlgId = 7;
            // 7369676E is the ASCII hex of sign, the content checked below.
            byCn.ComMSCapiPara.Data2BSignHex = "7369676E";
            Ok(ApiMS.RsaSignedDataUseCn(byCn));
            Assert.Equal("sign", Content(Verified(byCn.Message)));
            Assert.Equal(Hex(_token.Certificate.RawData), byCn.SignerCert);

            var bySn = Para();
            bySn.ComMSCapiPara.HexSerialNum = _token.Certificate.SerialNumber;
            bySn.ComMSCapiPara.Data2BSignHex = "7369676E";
            // Detached content is not inside the CMS, so verification is given the content
            // separately.
            bySn.ComMSCapiPara.IsContentDetached = true;
            Ok(ApiMS.RsaSignedDataUseSn(bySn));
            Verified(bySn.Message, Encoding.ASCII.GetBytes("sign"));

            // The CN matches the token certificate but the OU matches nothing, so both names must
            // match for a certificate to be chosen.
            var byOu = Para();
            byOu.ComMSCapiPara.CN = "Token User";
            byOu.ComMSCapiPara.OU = "No such unit";
            Assert.True(ApiMS.RsaSignedDataUseCnOu(byOu).IsError);

            var chosen = Para();
            // This value is not hex, yet the content read back is the text chosen. This call signs
            // the field as text.
            chosen.ComMSCapiPara.Data2BSignHex = "chosen";
            Ok(ApiMS.RsaSignedDataUserSelect(chosen));
            Assert.Equal("chosen", Content(Verified(chosen.Message)));

            var digest = Para();
            digest.ComMSCapiPara.DigestAlgId = 0;
            // With DigestAlgId 0 the given digest is SHA-1. The signature verifies against
            // content, so the digest is signed as given.
            digest.ComMSCapiPara.Digest2BSignHex = Hex(DigestUtilities.CalculateDigest("SHA-1", Encoding.ASCII.GetBytes("content")));
            Ok(ApiMS.RsaSignedDataWithContentDigest(digest));
            Verified(digest.Message, Encoding.ASCII.GetBytes("content"));

            var encrypt = Para();
            // As with the user-select signature, the text is enveloped as it stands and comes back
            // unchanged.
            encrypt.ComMSCapiPara.Data2BEncHex = "secret";
            Ok(ApiMS.RsaEncrypt(encrypt));
            var decrypt = Para();
            decrypt.ComMSCapiPara.P7EnvDataHex = encrypt.Message;
            Ok(ApiMS.RsaDecrypt(decrypt));
            Assert.Equal("secret", decrypt.Message);
        }

        [Fact]
        public void KeyContainersTakeTheirCertificate()
        {
            var csr = Para();
            // A fresh name per run keeps the CSR from landing in a container left behind by
            // another run.
            csr.ComMSCspPara.ContainerName = "container-" + Guid.NewGuid();
            csr.ComMSCspPara.ProviderType = 1;
            csr.ComMSCspPara.SubjectDN = "CN=Container User, C=TW";
            csr.ComMSCspPara.KeySize = 1024;
            csr.ComMSCspPara.KeySpec = 1;
            csr.ComMSCspPara.DigestAlgId = 7;
            Ok(ApiMS.ContainerGenCSR(csr));
            // The CSR arrives as Base64 DER. Verify checks it is signed by the key it carries.
            var request = new Pkcs10CertificationRequest(Convert.FromBase64String(csr.Message));
            Assert.True(request.Verify());

            // The token's key issues the certificate the request asks for.
            var issuerKey = _token.Key;
            var generator = new X509V3CertificateGenerator();
            // Ticks give each run its own serial, and deletion finds the certificate by issuer and
            // serial.
            generator.SetSerialNumber(Org.BouncyCastle.Math.BigInteger.ValueOf(DateTime.Now.Ticks));
            // The issuer name is the token certificate's subject, because the token's key signs
            // this certificate.
            generator.SetIssuerDN(new X509Name("CN=Token User"));
            generator.SetSubjectDN(request.GetCertificationRequestInfo().Subject);
            // The validity reaches a day either side of now, so a small clock offset cannot make
            // the certificate not yet valid.
            generator.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            generator.SetNotAfter(DateTime.UtcNow.AddDays(1));
            generator.SetPublicKey(request.GetPublicKey());
            var issued = generator.Generate(new Asn1SignatureFactory("SHA256WithRSA", issuerKey));

            var import = Para();
            import.ComMSCspPara.ContainerName = csr.ComMSCspPara.ContainerName;
            import.ComMSCspPara.ProviderType = 1;
            import.ComMSCspPara.KeySpec = 1;
            import.ComMSCspPara.CheckContainerExistence = true;
            import.ComMSCspPara.Base64Cert = Convert.ToBase64String(_token.Certificate.RawData);
            // The token certificate's public key is not the container's key, so importing it into
            // the container must fail.
            Assert.NotEqual(0, ApiMS.ContainerImportCert(import).RV);
            var importIssued = Para();
            // This shares import's parameter object rather than copying it, so the next line
            // changes import's Base64Cert too.
            importIssued.ComMSCspPara = import.ComMSCspPara;
            importIssued.ComMSCspPara.Base64Cert = Convert.ToBase64String(issued.GetEncoded());
            Ok(ApiMS.ContainerImportCert(importIssued));

            // Once the issued certificate sits in the container, signing by its CN finds the
            // container's key.
            var sign = Para();
            sign.ComMSCapiPara.CN = "Container User";
            sign.ComMSCapiPara.Data2BSignHex = "00";
            Ok(ApiMS.RsaSignedDataUseCn(sign));
            // Only the token certificate is deleted in Dispose, so the issued certificate is
            // removed here.
            Ok(ApiMS.DeleteKeyAndCertCAPI(Delete(new X509Certificate2(issued.GetEncoded()))));

            var pfx = Para();
            pfx.ComMSCspPara.HexPfx = Hex(File.ReadAllBytes(_token.Pfx));
            pfx.ComMSCspPara.PfxPassword = TokenFixture.Pin;
            Ok(ApiMS.ContainerImportKeyPairAndCertFromPFX(pfx));
        }

        [Fact]
        public void SignsWithAPfxFile()
        {
            // A PKCS#12 as Windows writes them: key and certificate under one alias.
            var cert = new X509CertificateParser().ReadCertificate(_token.Certificate.RawData);
            var key = _token.Key;
            var store = new Pkcs12StoreBuilder().Build();
            store.SetKeyEntry("user", new AsymmetricKeyEntry(key), new[] { new X509CertificateEntry(cert) });
            var path = Path.Combine(new ProgramRunner().Home, "user.pfx");
            using (var file = File.Create(path))
                store.Save(file, "pfx pw".ToCharArray(), new SecureRandom());

            var para = Para();
            para.BouncyCastlePara.PfxFilePath = path;
            para.BouncyCastlePara.PfxPassword = "pfx pw";
            para.BouncyCastlePara.DigestAlgId = 7;
            // The non-ASCII text shows the call signs the UTF-8 bytes, which the next assertion
            // decodes.
            para.BouncyCastlePara.Data2BSigned = "pfx data, Grüße, 你好";
            Ok(ApiBouncyCastle.RsaSignedDataFromPFX(para));
            Assert.Equal("pfx data, Grüße, 你好", Encoding.UTF8.GetString((byte[])Verified(para.Message).SignedContent.GetContent()));

            var digest = Para();
            digest.BouncyCastlePara.PfxFilePath = path;
            digest.BouncyCastlePara.PfxPassword = "pfx pw";
            digest.BouncyCastlePara.DigestAlgId = 0;
            digest.BouncyCastlePara.Digest2BSignHex = Hex(DigestUtilities.CalculateDigest("SHA-1", Encoding.ASCII.GetBytes("content")));
            Ok(ApiBouncyCastle.RsaSignedDataFromPFXWithContentDigest(digest));
            Verified(digest.Message, Encoding.ASCII.GetBytes("content"));

            // A wrong password brings the password dialog back with its error hint; cancelling it ends the call.
            var wrong = Para();
            wrong.BouncyCastlePara.PfxFilePath = path;
            wrong.BouncyCastlePara.PfxPassword = "wrong";
            var hinted = false;
            // The handler is set up before the call, which shows the password dialog while it
            // runs. Waiting on answer lets hinted be read only after the handler has run.
            var answer = Dialogs.Answer<FormPassword>(form => { hinted = form.IsPwdError; form.DialogResult = DialogResult.Cancel; });
            Assert.Equal(1223, ApiBouncyCastle.RsaSignedDataFromPFX(wrong).RV);
            answer.Wait();
            Assert.True(hinted);

            // A file another program has open for reading signs all the same, with no password prompt.
            var open = Para();
            open.BouncyCastlePara.PfxFilePath = path;
            open.BouncyCastlePara.PfxPassword = "pfx pw";
            open.BouncyCastlePara.DigestAlgId = 7;
            open.BouncyCastlePara.Data2BSigned = "pfx data";
            // Were the call to ask for a password, this handler would cancel the dialog and Ok
            // would fail.
            Dialogs.Answer<FormPassword>(form => form.DialogResult = DialogResult.Cancel);
            // OpenRead shares the file only for reading, so the call must open the PFX without
            // asking for write access.
            using (File.OpenRead(path))
                Ok(ApiBouncyCastle.RsaSignedDataFromPFX(open));
        }

        private ApiPara P11Para(string pin = TokenFixture.Pin)
        {
            var para = Para();
            para.ComPKCS11Para.P11DriverName = "token-" + Guid.NewGuid() + ".so";
            para.ComPKCS11Para.PIN = pin;
            para.ComPKCS11Para.DigestAlg = 7;
            return para;
        }

        [Fact]
        public void SignsEnvelopesAndReadsThroughThePkcs11Token()
        {
            var sign = P11Para();
            sign.ComPKCS11Para.Data2BSigned = "p11 data";
            Ok(ApiP11.RsaSignedDataP11(sign));
            Assert.Equal("p11 data", Content(Verified(sign.Message)));
            Assert.Equal(Hex(_token.Certificate.RawData), sign.SignerCert);

            var prompt = P11Para(null);
            prompt.ComPKCS11Para.Data2BSigned = "prompted";
            Ok(ApiP11.RsaSignedDataP11(prompt));

            var digest = P11Para();
            // The digest is SHA-256 to match DigestAlg 7 from P11Para. A digest of any other
            // algorithm would not verify against content.
            digest.ComPKCS11Para.Digest2BSignHex = Hex(DigestUtilities.CalculateDigest("SHA-256", Encoding.ASCII.GetBytes("content")));
            Ok(ApiP11.RsaSignedDataWithContentDigestP11(digest));
            Verified(digest.Message, Encoding.ASCII.GetBytes("content"));

            var encrypt = P11Para();
            encrypt.ComPKCS11Para.SKeyAlg = 5;
            encrypt.ComPKCS11Para.Data2BEncrypted = "p11 secret";
            Ok(ApiP11.RsaEncryptP11(encrypt));
            Assert.Equal(CmsEnvelopedGenerator.Aes128Cbc, new CmsEnvelopedData(Bytes(encrypt.Message)).EncryptionAlgOid);
            var decrypt = P11Para();
            decrypt.ComPKCS11Para.HexP7EnvelopedData = encrypt.Message;
            Ok(ApiP11.RsaDecryptP11(decrypt));
            Assert.Equal("p11 secret", decrypt.Message);

            // Leading zeros are trimmed because the token's serial may be written without them.
            var serial = _token.Certificate.SerialNumber.TrimStart('0');
            Assert.Equal(Hex(_token.Certificate.RawData), ApiP11.ExportCertToHexP11(P11Para()).Message);
            Assert.Contains(Hex(_token.Certificate.RawData), ApiP11.ExportAllCertToHexP11(P11Para()).Message);
            Assert.Contains(serial, ApiP11.GetTokenSnP11(P11Para()).Message);
            Assert.Contains("Token User", ApiP11.GetTokenInfoP11(P11Para()).Message);
            Assert.Contains(serial, ApiP11.GetAllTokenInfoP11(P11Para()).Message);
            Ok(ApiP11.SelectSmartCardP11(P11Para()));

            var wrongPin = P11Para("0000");
            wrongPin.ComPKCS11Para.Data2BSigned = "x";
            Assert.Equal(0xA0, ApiP11.RsaSignedDataP11(wrongPin).RV);

            // After the token is gone, the same call fails with 0xE0 instead of a PIN error.
            TokenFixture.Remove();
            Assert.Equal(0xE0, ApiP11.RsaSignedDataP11(P11Para()).RV);
        }

        private static ApiPara ChangeETokenPin(string pin, string newPin)
        {
            var para = Para();
            para.ComETokenPara.P11DriverName = "etoken.so";
            para.ComETokenPara.PIN = pin;
            para.ComETokenPara.NewPIN = newPin;
            return ApiSAC.EToken.ChangeUserPinET(para);
        }

        private static ApiPara ChangeMicroSDPin(string pin, string newPin)
        {
            var para = Para();
            para.ComMicroSDPara.PIN = pin;
            para.ComMicroSDPara.NewPIN = newPin;
            return ApiMicroSD.ChangeUserPinSD(para);
        }

        [Fact]
        public void TheETokenAndTheSecureMicroSDChangeTheirPinAndSign()
        {
            var version = Para();
            version.ComETokenPara.P11DriverName = "etoken.so";
            Ok(ApiSAC.EToken.GetComVersionET(version));

            Ok(ChangeETokenPin(TokenFixture.Pin, "5678"));
            // The old PIN is now refused, which shows the first change took effect. The next line
            // restores TokenFixture.Pin for later calls.
            Assert.Equal(0xA0, ChangeETokenPin(TokenFixture.Pin, "5678").RV);
            Ok(ChangeETokenPin("5678", TokenFixture.Pin));

            var sign = Para();
            sign.ComMicroSDPara.PIN = TokenFixture.Pin;
            sign.ComMicroSDPara.EncAlgId = 7;
            sign.ComMicroSDPara.Data2BSigned = "sd data";
            Ok(ApiMicroSD.RsaSignedDataSD(sign));
            Assert.Equal("sd data", Content(Verified(sign.Message)));

            var encrypt = Para();
            encrypt.ComMicroSDPara.EncAlgId = 3;
            encrypt.ComMicroSDPara.Data2BEncrypted = "sd secret";
            Ok(ApiMicroSD.RsaEncryptSD(encrypt));
            var decrypt = Para();
            decrypt.ComMicroSDPara.HexEnvData = encrypt.Message;
            Ok(ApiMicroSD.RsaDecryptSD(decrypt));
            Assert.Equal("sd secret", decrypt.Message);

            // The wrong old PIN is refused before any change happens. The last change puts
            // TokenFixture.Pin back for later calls.
            Assert.Equal(0xA0, ChangeMicroSDPin("0000", "5678").RV);
            Ok(ChangeMicroSDPin(TokenFixture.Pin, "5678"));
            Ok(ChangeMicroSDPin("5678", TokenFixture.Pin));
        }
    }
}
