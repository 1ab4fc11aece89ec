using System;
using System.IO;
using System.Linq;
using System.Text;
using LanneTro;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Security;
using Xunit;

namespace Tests
{
    public class LanneTroTests : IClassFixture<TokenFixture>, IDisposable
    {
        private readonly TokenFixture _token;
        private readonly JalterioUtilsClass _utils = new JalterioUtilsClass();

        public LanneTroTests(TokenFixture token)
        {
            _token = token;
            _token.Insert();
        }

        public void Dispose() => TokenFixture.Remove();

        private JalterioPKCS11Class LoggedInToken()
        {
            var p11 = new JalterioPKCS11Class();
            Assert.Equal(0, p11.Initialize("token.so"));
            Assert.Equal(0, p11.OpenSession());
            Assert.Equal(0, p11.Login(TokenFixture.Pin));
            return p11;
        }

        [Fact]
        public void TestCaseSignsThroughTheSecureMicroSD()
        {
            var runner = new ProgramRunner();
            Environment.SetEnvironmentVariable("LANNETRO_TOKEN_PFX", null);
            Assert.Equal(0, runner.Run("LanneTro", new string[0], out var withoutToken));
            Assert.Contains("Failed to login", withoutToken);

            Environment.SetEnvironmentVariable("LANNETRO_TOKEN_PFX", _token.Pfx);
            Assert.Equal(0, runner.Run("LanneTro", new string[0], out var withToken));
            Assert.Equal("", withToken.Trim());
        }

        [Fact]
        public void TheTokenLogsInWithItsPinOnly()
        {
            var p11 = new JalterioPKCS11Class();
            Assert.Equal(0, p11.Initialize("token.so"));
            Assert.Equal(_token.Certificate.SerialNumber.TrimStart('0'), p11.CurrentSmartCardSn.TrimStart('0'));
            Assert.Equal(0, p11.OpenSession());
            Assert.Equal(0xA0, p11.Login("0000"));
            Assert.Equal("", p11.EncodeP7SignedDataByTokenHex(1, 7, "00"));
            Assert.Equal(0x101, p11.GetLastRV());
            Assert.Equal(0, p11.LoginEx("title", "PINCODE"));

            TokenFixture.Remove();
            Assert.Equal(0xE0, new JalterioPKCS11Class().Initialize("token.so"));
        }

        [Fact]
        public void SignsDataAndDigestsThatVerify()
        {
            var p11 = LoggedInToken();
            var data = _utils.UnicodeToHexString("sign me");
            var signedHex = p11.EncodeP7SignedDataByTokenHexWithCertChain(1, 7, data, 0);
            Assert.Equal(0, p11.GetLastRV());
            var signed = Cms.Verified(_utils.HexStringToBinary(signedHex));
            Assert.Equal("sign me", Encoding.Default.GetString((byte[])signed.SignedContent.GetContent()));
            Assert.Equal(_token.Certificate.RawData, _utils.HexStringToBinary(_utils.DecodeCMSSignedDataGetCert(signedHex)));
            Assert.Equal(p11.GetCorrespondingCertValueHex(), _utils.DecodeCMSSignedDataGetCert(signedHex));
            Assert.Equal(256, _utils.HexStringToBinary(_utils.DecodeCMSSignedDataGetSignature(signedHex)).Length);

            var digest = DigestUtilities.CalculateDigest("SHA-256", Encoding.ASCII.GetBytes("content"));
            var detached = p11.EncodeP7SignedDigestByTokenHex(1, 7, Cms.Hex(digest));
            Cms.Verified(_utils.HexStringToBinary(detached), Encoding.ASCII.GetBytes("content"));
        }

        [Fact]
        public void EnvelopesToTheTokenAndDecryptsBack()
        {
            var p11 = LoggedInToken();
            foreach (var cipher in new[] { 2, 6 })
            {
                var envelope = p11.EncodeP7EnvelopedDataByTokenHex(1, cipher, _utils.UnicodeToHexString("secret"));
                Assert.Equal("secret", _utils.HexStringToUnicode(p11.DecodeP7EnvelopedDataByTokenHex(1, envelope)));
            }

            var folder = new ProgramRunner().Home;
            File.WriteAllText(Path.Combine(folder, "a.txt"), "file secret");
            Assert.Equal(0, _utils.EncodeCMSEnvelopedDataByCert_FileToFile(419, Path.Combine(folder, "a.txt"), Path.Combine(folder, "a.p7e"), p11.GetEncCertHex(1)));
            Assert.Equal(0, p11.DecodeP7EnvelopedDataByToken_FileToFile(1, Path.Combine(folder, "a.p7e"), Path.Combine(folder, "b.txt")));
            Assert.Equal("file secret", File.ReadAllText(Path.Combine(folder, "b.txt")));

            Assert.Equal("", p11.EncodeP7EnvelopedDataByTokenHex(1, 4, "00"));
            Assert.NotEqual(0, p11.GetLastRV());
        }

        [Fact]
        public void ConvertsAndDigests()
        {
            Assert.True(_utils.SetCodePage(65001));
            Assert.Equal("E7B0BDE7ABA0", _utils.UnicodeToHexString("簽章"));
            Assert.Equal("簽章", _utils.HexStringToUnicode("E7B0BDE7ABA0"));
            Assert.Equal("AQL/", _utils.HexStringToBase64String("0102FF"));
            Assert.Equal("0102FF", _utils.Base64StringToHexString("AQL/"));
            Assert.Equal(new byte[] { 1, 2, 255 }, _utils.HexStringToBinary("0102ff"));
            Assert.Equal("ABC", _utils.HexStringToASCII("414243"));

            var crypto = new JalterioCryptoClass();
            Assert.Equal("BA7816BF8F01CFEA414140DE5DAE2223B00361A396177A9CB410FF61F20015AD", crypto.DigestData("616263", 7));
            Assert.Equal("A9993E364706816ABA3E25717850C26C9CD0D89D", crypto.DigestData("616263", 0));
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", crypto.DigestData("616263", 3));
            Assert.Equal("", crypto.DigestData("616263", 99));
            Assert.Equal("", crypto.DigestData("6", 7));
        }

        [Fact]
        public void DecodesACertificate()
        {
            var cert = new JalterioCertificateClass();
            Assert.Equal(0, cert.Init(Cms.Hex(_token.Certificate.RawData)));
            Assert.Equal(3, cert.GetCertVersion());
            Assert.Equal(_token.Certificate.SerialNumber.TrimStart('0'), cert.GetCertSerialNumberHex().TrimStart('0'));
            Assert.Contains("CN=Token User", _utils.HexStringToUnicode(cert.GetCertSubjectUTF8StringHex()));
            Assert.Equal("digitalSignature, dataEncipherment", cert.GetCertKeyUsage());
            Assert.Equal(new DateTimeOffset(_token.Certificate.NotAfter.ToUniversalTime()).ToUnixTimeSeconds(), cert.GetCertValidTime_NotAfter_Timet());

            Assert.NotEqual(0, cert.Init("3000"));
            Assert.Equal(0, cert.GetCertVersion());
        }
    }
}
