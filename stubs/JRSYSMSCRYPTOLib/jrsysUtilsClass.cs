// Stand-in for the utility class of the maker's COM library JRSYSMSCRYPTOLib (see README, stubs/):
// hex, Base64 and text conversions in the set code page, CMS decoding and enveloping.
using System;
using System.IO;
using System.Linq;
using System.Text;
using Org.BouncyCastle.X509;

namespace JRSYSMSCRYPTOLib
{
    public class jrsysUtilsClass
    {
        private Encoding _encoding = Encoding.Default;
        private int _lastRV;

        public int GetLastRV() => _lastRV;

        private T Run<T>(Func<T> operation, T failed)
        {
            try
            {
                var result = operation();
                _lastRV = 0;
                return result;
            }
            catch (Exception)
            {
                _lastRV = 13;
                return failed;
            }
        }

        public string GetVersionInfo() => "LanneTro JRSYSMSCRYPTOLib stand-in 1.0";

        public bool SetCodePage(int CodePage) => Run(() => { _encoding = Encoding.GetEncoding(CodePage); return true; }, false);

        public string UnicodeToHexString(string UnicodeString) => Run(() => Crypto.ToHex(_encoding.GetBytes(UnicodeString)), "");

        public string HexStringToUnicode(string HexString) => Run(() => _encoding.GetString(Crypto.FromHex(HexString)), "");

        public string HexStringToBase64String(string HexString) => Run(() => Convert.ToBase64String(Crypto.FromHex(HexString)), "");

        public string Base64StringToHexString(string Base64String) => Run(() => Crypto.ToHex(Convert.FromBase64String(Base64String)), "");

        /// <summary>
        /// The bytes as a COM SAFEARRAY of VARIANTs: an array of boxed bytes.
        /// </summary>
        public object HexStringToBinary(string HexString) => Run(() => Crypto.FromHex(HexString).Cast<object>().ToArray(), null);

        public string DecodeCMSSignedDataGetSignature(string HexCMSSignedData) =>
            Run(() => Crypto.ToHex(Crypto.FirstSigner(Crypto.ReadSignedData(Crypto.FromHex(HexCMSSignedData))).EncryptedDigest.GetOctets()), "");

        public string DecodeCMSSignedDataGetCert(string HexCMSSignedData) =>
            Run(() => Crypto.ToHex(Crypto.SignerCertificate(Crypto.ReadSignedData(Crypto.FromHex(HexCMSSignedData))).GetEncoded()), "");

        public int EncodeCMSEnvelopedDataByCert_FileToFile(int SKeyAlg, string SourceDataFilePath, string CMSEnvelopedDataFilePath, string HexCertValue)
        {
            Run(() =>
            {
                var cert = new X509CertificateParser().ReadCertificate(Crypto.FromHex(HexCertValue));
                File.WriteAllBytes(CMSEnvelopedDataFilePath, Crypto.Envelope(cert, SKeyAlg, File.ReadAllBytes(SourceDataFilePath)));
                return true;
            }, false);
            return _lastRV;
        }
    }
}
