// Part of the stand-in for the maker's COM libraries (see README, stubs/): the one software token
// that stands for every device (card reader, secure microSD, eToken, PKCS#11 token). It is the
// PKCS#12 file named by LANNETRO_TOKEN_PFX, opened with LANNETRO_TOKEN_PIN, which is also its user
// PIN and its first SO PIN. Without it no device is present. Writes (import, delete, key
// generation, PIN change, init) change this process's copy in memory only.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Security;
using BcCertificate = Org.BouncyCastle.X509.X509Certificate;

namespace JRSYSMSCRYPTOLib
{
    internal class SoftToken
    {
        private static SoftToken _current;
        private static string _source;

        public string Label;
        public string UserPin;
        public string SoPin;
        public readonly List<KeyValuePair<string, AsymmetricCipherKeyPair>> Keys = new List<KeyValuePair<string, AsymmetricCipherKeyPair>>();
        public readonly List<KeyValuePair<string, BcCertificate>> Certificates = new List<KeyValuePair<string, BcCertificate>>();

        public static string EnvironmentPin => Environment.GetEnvironmentVariable("LANNETRO_TOKEN_PIN") ?? "";

        /// <summary>
        /// The token of this process, read again only when the environment names another file.
        /// </summary>
        public static SoftToken Current
        {
            get
            {
                var source = Environment.GetEnvironmentVariable("LANNETRO_TOKEN_PFX") + "|" + EnvironmentPin;
                if (source != _source)
                {
                    _source = source;
                    _current = Load(Environment.GetEnvironmentVariable("LANNETRO_TOKEN_PFX"), EnvironmentPin);
                }
                return _current;
            }
        }

        private static SoftToken Load(string path, string pin)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                return null;
            var token = new SoftToken { UserPin = pin, SoPin = pin };
            try
            {
                token.ImportPfx(File.ReadAllBytes(path), pin, null, null);
            }
            catch (Exception)
            {
                return null;
            }
            token.Label = token.Certificate == null ? Path.GetFileNameWithoutExtension(path) : CommonName(token.Certificate);
            return token;
        }

        public static string CommonName(BcCertificate cert) => cert.SubjectDN.GetValueList(X509Name.CN).Cast<string>().FirstOrDefault() ?? cert.SubjectDN.ToString();

        public void ImportPfx(byte[] pfx, string password, string certLabel, string keyLabel)
        {
            foreach (var entry in Crypto.ReadPfx(pfx, password))
            {
                if (entry.Value != null)
                    Keys.Add(new KeyValuePair<string, AsymmetricCipherKeyPair>(keyLabel ?? CommonName(entry.Key), new AsymmetricCipherKeyPair(entry.Key.GetPublicKey(), entry.Value)));
                AddCertificate(certLabel ?? CommonName(entry.Key), entry.Key);
            }
        }

        public void AddCertificate(string label, BcCertificate cert)
        {
            if (!Certificates.Any(c => c.Value.Equals(cert)))
                Certificates.Add(new KeyValuePair<string, BcCertificate>(label, cert));
        }

        public AsymmetricKeyParameter KeyOf(BcCertificate cert) =>
            Keys.Where(k => k.Value.Public.Equals(cert.GetPublicKey())).Select(k => k.Value.Private).FirstOrDefault();

        /// <summary>
        /// The first certificate whose key the token holds.
        /// </summary>
        public BcCertificate Certificate => Certificates.Select(c => c.Value).FirstOrDefault(c => KeyOf(c) != null);

        public BcCertificate CertificateBySerial(string hexSerial) =>
            Certificates.Select(c => c.Value).FirstOrDefault(c => KeyOf(c) != null && c.SerialNumber.Equals(new Org.BouncyCastle.Math.BigInteger(hexSerial, 16)));

        /// <summary>
        /// The token's serial number: its certificate's serial in hex.
        /// </summary>
        public string SerialNumber => Certificate == null ? Crypto.ToHex(System.Text.Encoding.UTF8.GetBytes(Label)) : Crypto.ToHex(Certificate.SerialNumber.ToByteArrayUnsigned());

        public AsymmetricCipherKeyPair GenerateKey(string label, int bits)
        {
            var generator = new RsaKeyPairGenerator();
            generator.Init(new KeyGenerationParameters(new SecureRandom(), bits));
            var pair = generator.GenerateKeyPair();
            Keys.Add(new KeyValuePair<string, AsymmetricCipherKeyPair>(label ?? "", pair));
            return pair;
        }
    }
}
