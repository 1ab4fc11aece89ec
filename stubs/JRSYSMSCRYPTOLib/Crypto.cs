// Part of the stand-in for the maker's COM library JRSYSMSCRYPTOLib (see README, stubs/):
// the conversions and CMS work its classes share, done with Bouncy Castle.
using System;
using System.Collections.Generic;
using System.Linq;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Asn1.Nist;
using Org.BouncyCastle.Asn1.Oiw;
using Org.BouncyCastle.Asn1.Pkcs;
using ContentInfo = Org.BouncyCastle.Asn1.Cms.ContentInfo;
using IssuerAndSerialNumber = Org.BouncyCastle.Asn1.Cms.IssuerAndSerialNumber;
using SignedData = Org.BouncyCastle.Asn1.Cms.SignedData;
using SignerInfo = Org.BouncyCastle.Asn1.Cms.SignerInfo;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Security;
using BcCertificate = Org.BouncyCastle.X509.X509Certificate;

namespace JRSYSMSCRYPTOLib
{
    internal static class Crypto
    {
        public static string ToHex(byte[] data) => BitConverter.ToString(data).Replace("-", "");

        public static byte[] FromHex(string hex)
        {
            hex = hex.Trim();
            if (hex.Length % 2 != 0)
                throw new FormatException("Odd hex length.");
            var data = new byte[hex.Length / 2];
            for (int i = 0; i < data.Length; i++)
                data[i] = Convert.ToByte(hex.Substring(2 * i, 2), 16);
            return data;
        }

        /// <summary>
        /// The library's digest ids: 0 SHA-1, 3 MD5, 7 SHA-256.
        /// </summary>
        public static DerObjectIdentifier DigestOid(int digestAlgId)
        {
            switch (digestAlgId)
            {
                case 0: return OiwObjectIdentifiers.IdSha1;
                case 3: return PkcsObjectIdentifiers.MD5;
                case 7: return NistObjectIdentifiers.IdSha256;
                default: throw new ArgumentException("Unknown digest algorithm " + digestAlgId);
            }
        }

        public static byte[] Digest(int digestAlgId, byte[] data) => DigestUtilities.CalculateDigest(DigestOid(digestAlgId), data);

        /// <summary>
        /// Symmetric ciphers by their OpenSSL numbers: 44 3DES, 419 AES-128, 423 AES-192, 427 AES-256 (CBC).
        /// </summary>
        public static string CipherOid(int nid)
        {
            switch (nid)
            {
                case 44: return CmsEnvelopedGenerator.DesEde3Cbc;
                case 419: return CmsEnvelopedGenerator.Aes128Cbc;
                case 423: return CmsEnvelopedGenerator.Aes192Cbc;
                case 427: return CmsEnvelopedGenerator.Aes256Cbc;
                default: throw new ArgumentException("Unknown cipher " + nid);
            }
        }

        /// <summary>
        /// The PKCS#11 wrapper's own numbering: 1 DES, 2 3DES, 3 RC2, 5 AES-128, 6 AES-256 (CBC). 4 RC4
        /// has no CMS cipher that other readers take.
        /// </summary>
        public static string P11CipherOid(int sKeyAlg)
        {
            switch (sKeyAlg)
            {
                case 1: return OiwObjectIdentifiers.DesCbc.Id;
                case 2: return CmsEnvelopedGenerator.DesEde3Cbc;
                case 3: return CmsEnvelopedGenerator.RC2Cbc;
                case 5: return CmsEnvelopedGenerator.Aes128Cbc;
                case 6: return CmsEnvelopedGenerator.Aes256Cbc;
                default: throw new ArgumentException("Unknown cipher " + sKeyAlg);
            }
        }

        /// <summary>
        /// CMS SignedData over the content, or over a digest already made (always detached then).
        /// </summary>
        public static byte[] Sign(AsymmetricKeyParameter key, BcCertificate signer, IEnumerable<BcCertificate> certs, int digestAlgId, byte[] content, byte[] digest, bool detached)
        {
            var digestAlg = new AlgorithmIdentifier(DigestOid(digestAlgId), DerNull.Instance);
            if (digest == null)
                digest = Digest(digestAlgId, content);
            else
                detached = true;
            var digestInfo = new DigestInfo(digestAlg, digest).GetDerEncoded();
            var rsa = SignerUtilities.GetSigner("RSA");
            rsa.Init(true, key);
            rsa.BlockUpdate(digestInfo, 0, digestInfo.Length);

            var signerInfo = new SignerInfo(new SignerIdentifier(new IssuerAndSerialNumber(signer.IssuerDN, signer.SerialNumber)), digestAlg,
                (Asn1Set)null, new AlgorithmIdentifier(PkcsObjectIdentifiers.RsaEncryption, DerNull.Instance), new DerOctetString(rsa.GenerateSignature()), (Asn1Set)null);
            var encapsulated = new ContentInfo(CmsObjectIdentifiers.Data, detached ? null : new DerOctetString(content));
            var certSet = new DerSet(certs.Select(c => (Asn1Encodable)X509CertificateStructure.GetInstance(c.GetEncoded())).ToArray());
            var signedData = new SignedData(new DerSet(digestAlg), encapsulated, certSet, null, new DerSet(signerInfo));
            return new ContentInfo(CmsObjectIdentifiers.SignedData, signedData).GetDerEncoded();
        }

        /// <summary>
        /// A PKCS#12's certificates, each with its private key where the file holds one. Bouncy Castle
        /// opens every encryption (PBES2/AES as well as the older ones); a wrong password throws.
        /// </summary>
        public static List<KeyValuePair<BcCertificate, AsymmetricKeyParameter>> ReadPfx(byte[] pfx, string password)
        {
            var store = new Pkcs12Store(new System.IO.MemoryStream(pfx), (password ?? "").ToCharArray());
            var entries = new List<KeyValuePair<BcCertificate, AsymmetricKeyParameter>>();
            // Key entries first, so a certificate that is also a chain's or its own entry keeps its key.
            foreach (var alias in store.Aliases.Cast<string>().OrderBy(a => !store.IsKeyEntry(a)).ToList())
            {
                var key = store.IsKeyEntry(alias) ? store.GetKey(alias).Key : null;
                foreach (var cert in key == null ? new[] { store.GetCertificate(alias) } : store.GetCertificateChain(alias))
                {
                    if (!entries.Any(e => e.Key.Equals(cert.Certificate)))
                        entries.Add(new KeyValuePair<BcCertificate, AsymmetricKeyParameter>(cert.Certificate, key));
                    // Only the chain's first certificate is the key's.
                    key = null;
                }
            }
            return entries;
        }

        public static SignedData ReadSignedData(byte[] cms) => SignedData.GetInstance(ContentInfo.GetInstance(Asn1Object.FromByteArray(cms)).Content);

        public static SignerInfo FirstSigner(SignedData signedData) => SignerInfo.GetInstance(signedData.SignerInfos[0]);

        /// <summary>
        /// The signer's certificate from the certificates the SignedData carries.
        /// </summary>
        public static X509CertificateStructure SignerCertificate(SignedData signedData)
        {
            var id = IssuerAndSerialNumber.GetInstance(FirstSigner(signedData).SignerID.ID);
            return signedData.Certificates.Cast<Asn1Encodable>().Select(X509CertificateStructure.GetInstance)
                .First(c => c.SerialNumber.Value.Equals(id.SerialNumber.Value) && c.Issuer.Equivalent(id.Name));
        }

        public static bool Verify(byte[] cms)
        {
            var signed = new CmsSignedData(cms);
            var certs = signed.GetCertificates("Collection");
            return signed.GetSignerInfos().GetSigners().Cast<SignerInformation>()
                .All(s => certs.GetMatches(s.SignerID).Cast<BcCertificate>().Any(s.Verify));
        }

        public static byte[] Envelope(BcCertificate recipient, int cipherNid, byte[] data) => Envelope(recipient, CipherOid(cipherNid), data);

        public static byte[] Envelope(BcCertificate recipient, string cipherOid, byte[] data)
        {
            var generator = new CmsEnvelopedDataGenerator();
            generator.AddKeyTransRecipient(recipient);
            return generator.Generate(new CmsProcessableByteArray(data), cipherOid).GetEncoded();
        }

        /// <summary>
        /// The serial numbers of the certificates an EnvelopedData is addressed to.
        /// </summary>
        public static IEnumerable<RecipientInformation> Recipients(byte[] envelope) =>
            new CmsEnvelopedData(envelope).GetRecipientInfos().GetRecipients().Cast<RecipientInformation>();

        public static byte[] Decrypt(byte[] envelope, BcCertificate recipient, AsymmetricKeyParameter key) =>
            Recipients(envelope).First(r => recipient.SerialNumber.Equals(r.RecipientID.SerialNumber)).GetContent(key);

        /// <summary>
        /// A PKCS#10 request in Base64, signed with the key and the digest the library's id names.
        /// </summary>
        public static string Csr(AsymmetricCipherKeyPair pair, int digestAlgId, string subjectDN, string subjectAltName)
        {
            var digest = DigestUtilities.GetAlgorithmName(Crypto.DigestOid(digestAlgId)).Replace("-", "");
            Org.BouncyCastle.Asn1.DerSet attributes = null;
            if (!string.IsNullOrEmpty(subjectAltName))
            {
                var names = new GeneralNames(subjectAltName.Split(',').Select(n => new GeneralName(GeneralName.DnsName, n.Trim())).ToArray());
                var extensions = new X509Extensions(new Dictionary<Org.BouncyCastle.Asn1.DerObjectIdentifier, X509Extension>
                    { { X509Extensions.SubjectAlternativeName, new X509Extension(false, new Org.BouncyCastle.Asn1.DerOctetString(names)) } });
                attributes = new Org.BouncyCastle.Asn1.DerSet(new Org.BouncyCastle.Asn1.Pkcs.AttributePkcs(Org.BouncyCastle.Asn1.Pkcs.PkcsObjectIdentifiers.Pkcs9AtExtensionRequest, new Org.BouncyCastle.Asn1.DerSet(extensions)));
            }
            var request = new Pkcs10CertificationRequest(digest + "WITHRSA", new X509Name(subjectDN), pair.Public, attributes, pair.Private);
            return Convert.ToBase64String(request.GetDerEncoded());
        }
    }
}
