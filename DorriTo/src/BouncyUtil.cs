/*
 * Builds RSA X.509 v3 certificates with Bouncy Castle and returns them as .NET X509Certificate2
 * objects that carry their private key. Each public entry point creates its own SecureRandom, a
 * 2048-bit key pair and a random serial. It then chooses the issuer (itself, or a given issuer
 * certificate), the CA flag and the key usages, and hands everything to GenerateCertificate. That
 * method fills an X509V3CertificateGenerator, adds extensions through the Add helpers, and signs
 * with SHA-256/RSA using the issuer's private key. ConvertCertificate then packs the key and
 * certificate into PKCS#12 and loads them back, reusing the same SecureRandom.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Prng;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities;
using Org.BouncyCastle.X509;

namespace DorriTo
{
	class BouncyUtil
	{
		/// <summary>
		/// Subject and issuer share one name and key, so the certificate verifies against itself.
		/// It is marked non-CA and limited to server authentication. A null or empty
		/// subjectAlternativeNames writes no SAN extension.
		/// </summary>
		internal static X509Certificate2 CreateSelfSignedCertificate(String subjectName, String[] subjectAlternativeNames)
		{
			// subjectName is later parsed by X509Name as a distinguished name such as
			// "CN=localhost", so it must be rejected before any key is generated.
			if (string.IsNullOrEmpty(subjectName))
			{
				throw new ArgumentException("Subject name cannot be null or empty.");
			}

			var random = GetSecureRandom();
			var subjectKeyPair = GenerateKeyPair(random, 2048);
			var subjectSerialNumber = GenerateSerialNumber(random);

			// Self-sign the certificate
			var issuer = subjectName;
			// Reusing the subject key pair means GenerateCertificate signs with the subject's own
			// private key.
			var issuerKeyPair = subjectKeyPair;
			var issuerSerialNumber = subjectSerialNumber;

			var isCertificateAuthority = false;
			// These are leaf usages: signatures and data encipherment, with no certificate or CRL
			// signing.
			var keyUsages = new KeyUsage(KeyUsage.DigitalSignature | KeyUsage.DataEncipherment);
			var extendedKeyUsages = new[] { KeyPurposeID.IdKPServerAuth };

			var certificate = GenerateCertificate(random,
				subjectName, subjectKeyPair, subjectSerialNumber, subjectAlternativeNames,
				issuer, issuerKeyPair, issuerSerialNumber,
				isCertificateAuthority, keyUsages, extendedKeyUsages);

			return ConvertCertificate(certificate, subjectKeyPair, random);
		}

		/// <summary>
		/// Self-signed like CreateSelfSignedCertificate, but with a CA basic constraint and
		/// certificate-signing usage. Its result, which carries its private key, can be passed to
		/// IssueCertificate as the issuer.
		/// </summary>
		internal static X509Certificate2 CreateCertificateAuthorityCertificate(string subjectName, string[] subjectAlternativeNames)
		{
			if (string.IsNullOrEmpty(subjectName))
			{
				throw new ArgumentException("Subject name cannot be null or empty.");
			}

			var random = GetSecureRandom();
			var subjectKeyPair = GenerateKeyPair(random, 2048);
			var subjectSerialNumber = GenerateSerialNumber(random);

			// Self-sign the certificate
			var issuer = subjectName;
			var issuerKeyPair = subjectKeyPair;
			var issuerSerialNumber = subjectSerialNumber;

			// AddBasicConstraints writes this as a critical cA=TRUE constraint.
			var isCertificateAuthority = true;
			var keyUsages = new KeyUsage(KeyUsage.DigitalSignature | KeyUsage.KeyCertSign | KeyUsage.CrlSign);
			// The CA certificate allows both client and server authentication.
			var extendedKeyUsages = new[] { KeyPurposeID.IdKPClientAuth, KeyPurposeID.IdKPServerAuth };

			var certificate = GenerateCertificate(random,
				subjectName, subjectKeyPair, subjectSerialNumber, subjectAlternativeNames,
				issuer, issuerKeyPair, issuerSerialNumber,
				isCertificateAuthority, keyUsages, extendedKeyUsages);

			return ConvertCertificate(certificate, subjectKeyPair, random);
		}

		/// <summary>
		/// The issuer certificate must hold a private key, because DotNetUtilities.GetKeyPair turns
		/// it into the key pair that signs the new certificate. The new certificate's issuer name
		/// is taken from the issuer's subject name.
		/// </summary>
		internal static X509Certificate2 IssueCertificate(X509Certificate2 issuerCertificate, string subjectName, string[] subjectAlternativeNames)
		{
			if (issuerCertificate == null)
			{
				throw new ArgumentException("Issuer certificate cannot be null.");
			}
			if (string.IsNullOrEmpty(subjectName))
			{
				throw new ArgumentException("Subject name cannot be null or empty.");
			}

			var random = GetSecureRandom();
			var subjectKeyPair = GenerateKeyPair(random, 2048);
			var subjectSerialNumber = GenerateSerialNumber(random);

			// Issue the certificate using the issuer's certificate
			var issuer = issuerCertificate.SubjectName.Format(false);
			var issuerKeyPair = DotNetUtilities.GetKeyPair(issuerCertificate.PrivateKey);
			var issuerSerialNumber = new BigInteger(issuerCertificate.GetSerialNumber());

			var isCertificateAuthority = false;
			var keyUsages = new KeyUsage(KeyUsage.DigitalSignature | KeyUsage.DataEncipherment);
			var extendedKeyUsages = new[] { KeyPurposeID.IdKPServerAuth };
			
			var certificate = GenerateCertificate(random,
				subjectName, subjectKeyPair, subjectSerialNumber, subjectAlternativeNames,
				issuer, issuerKeyPair, issuerSerialNumber,
				isCertificateAuthority, keyUsages, extendedKeyUsages);

			return ConvertCertificate(certificate, subjectKeyPair, random);
		}

		/// <summary>
		/// Steps run in this order: serial, issuer and subject names, validity, subject public key,
		/// extensions, and finally the signature. The signature uses issuerKeyPair.Private, so
		/// self-signing callers pass the subject key pair as the issuer key pair.
		/// </summary>
		private static Org.BouncyCastle.X509.X509Certificate GenerateCertificate(SecureRandom random,
		                                                   string subjectName, AsymmetricCipherKeyPair subjectKeyPair, BigInteger subjectSerialNumber, string[] subjectAlternativeNames,
		                                                   string issuerName, AsymmetricCipherKeyPair issuerKeyPair, BigInteger issuerSerialNumber,
		                                                   bool isCertificateAuthority,
		                                                   KeyUsage keyUsages, KeyPurposeID[] extendedKeyUsages)
		{
			var generator = new X509V3CertificateGenerator();
			generator.SetSerialNumber(subjectSerialNumber);

			var signatureAlgorithm = "SHA256WithRSA";

			var issuerDN = new X509Name(issuerName);
			generator.SetIssuerDN(issuerDN);

			var subjectDN = new X509Name(subjectName);
			generator.SetSubjectDN(subjectDN);

			// Validity starts at midnight UTC of the current day and ends ten years after the
			// current moment. For example, a call at 15:30 UTC gets a notBefore of 00:00 that same
			// day.
			generator.SetNotBefore(DateTime.UtcNow.Date);
			generator.SetNotAfter(DateTime.UtcNow.AddYears(10));

			generator.SetPublicKey(subjectKeyPair.Public);

			// The authority key identifier is built from the issuer's public key, so for a
			// self-signed certificate it is derived from the same key as the subject key
			// identifier.
			AddAuthorityKeyIdentifier(generator, issuerDN, issuerKeyPair, issuerSerialNumber);
			AddSubjectKeyIdentifier(generator, subjectKeyPair);
			AddBasicConstraints(generator, isCertificateAuthority);

			// A null keyUsages value leaves out the extension entirely.
			if (keyUsages != null) {
				AddKeyUsage(generator, keyUsages);
			}

			// Both a null and an empty array skip the extended key usage extension.
			if ((extendedKeyUsages != null) && extendedKeyUsages.Any()) {
				AddExtendedKeyUsage(generator, extendedKeyUsages);
			}

			if ((subjectAlternativeNames != null) && subjectAlternativeNames.Any())
			{
				AddSubjectAlternativeNames(generator, subjectAlternativeNames);
			}

			// Asn1SignatureFactory binds the algorithm name, the issuer's private key and the
			// random source, and Generate signs the assembled certificate body.
			return generator.Generate(new Asn1SignatureFactory(signatureAlgorithm, issuerKeyPair.Private, random));
		}

		private static void AddSubjectAlternativeNames(X509V3CertificateGenerator generator, IEnumerable<string> subjectAlternativeNames)
		{
			var subjectAlternativeNamesExtension = new List<GeneralName>();

			foreach (var subjectAlternativeName in subjectAlternativeNames)
			{
				System.Net.IPAddress parsedAddress;
				if (System.Net.IPAddress.TryParse(subjectAlternativeName, out parsedAddress))
				{
					subjectAlternativeNamesExtension.Add(new GeneralName(GeneralName.IPAddress, subjectAlternativeName));
				}
				subjectAlternativeNamesExtension.Add(new GeneralName(GeneralName.DnsName, subjectAlternativeName));
			}

			// The GeneralName entries are wrapped in a DER sequence, which is the GeneralNames
			// encoding the SAN extension expects.
			var asn1EncodedSubjectAlternativeNamesExtension = new DerSequence(subjectAlternativeNamesExtension.ToArray());
			generator.AddExtension(X509Extensions.SubjectAlternativeName, false, asn1EncodedSubjectAlternativeNamesExtension);
		}

		private static void AddKeyUsage(X509V3CertificateGenerator generator, KeyUsage keyUsages)
		{
			// The extension is marked critical, so verifiers that cannot process key usage must
			// reject the certificate.
			generator.AddExtension(X509Extensions.KeyUsage, true, keyUsages);
		}

		private static void AddExtendedKeyUsage(X509V3CertificateGenerator generator, KeyPurposeID[] extendedKeyUsages)
		{
			generator.AddExtension(X509Extensions.ExtendedKeyUsage, false, new ExtendedKeyUsage(extendedKeyUsages));
		}

		private static void AddBasicConstraints(X509V3CertificateGenerator generator, bool isCertificateAuthority)
		{
			// Basic constraints are critical as well, and the CA flag comes straight from the
			// caller.
			generator.AddExtension(X509Extensions.BasicConstraints, true, new BasicConstraints(isCertificateAuthority));
		}

		private static void AddSubjectKeyIdentifier(X509V3CertificateGenerator generator, AsymmetricCipherKeyPair subjectKeyPair)
		{
			// The identifier is derived from the encoded subject public key info of the new key.
			var subjectKeyIdentifierExtension = new SubjectKeyIdentifier(SubjectPublicKeyInfoFactory.CreateSubjectPublicKeyInfo(subjectKeyPair.Public));
			generator.AddExtension(X509Extensions.SubjectKeyIdentifier, false, subjectKeyIdentifierExtension);
		}

		private static void AddAuthorityKeyIdentifier(X509V3CertificateGenerator generator, X509Name issuerDN, AsymmetricCipherKeyPair issuerKeyPair, BigInteger issuerSerialNumber)
		{
			var authorityKeyIdentifierExtension = new AuthorityKeyIdentifier(SubjectPublicKeyInfoFactory.CreateSubjectPublicKeyInfo(issuerKeyPair.Public));
			generator.AddExtension(X509Extensions.AuthorityKeyIdentifier, false, authorityKeyIdentifierExtension);
		}

		private static BigInteger GenerateSerialNumber(SecureRandom random)
		{
			// The bounds are inclusive: 1 to Int64.MaxValue. Serials are therefore always
			// positive, never zero, and fit in 63 bits.
			return BigIntegers.CreateRandomInRange(BigInteger.One, BigInteger.ValueOf(Int64.MaxValue), random);
		}

		private static AsymmetricCipherKeyPair GenerateKeyPair(SecureRandom secureRandom, Int32 strength)
		{
			// strength is the RSA modulus length in bits, and every caller here passes 2048.
			var keyGenerationParameters = new KeyGenerationParameters(secureRandom, strength);

			var keyPairGenerator = new RsaKeyPairGenerator();
			keyPairGenerator.Init(keyGenerationParameters);

			return keyPairGenerator.GenerateKeyPair();
		}

		private static SecureRandom GetSecureRandom()
		{
			// CryptoApiRandomGenerator draws its bytes from the .NET cryptographic random number
			// generator.
			return new SecureRandom(new CryptoApiRandomGenerator());
		}

		/// <summary>
		/// The certificate with the subject's private key, read back from a Bouncy Castle PKCS#12, so
		/// the result can be used for TLS or for issuing.
		/// </summary>
		private static X509Certificate2 ConvertCertificate(Org.BouncyCastle.X509.X509Certificate certificate, AsymmetricCipherKeyPair subjectKeyPair, SecureRandom random)
		{
			// Goes through PKCS#12: a PrivateKey setter throws under Mono, and CopyWithPrivateKey
			// there loses some keys.
			return new X509Certificate2(ToPkcs12(subjectKeyPair.Private, certificate, "", random), "", X509KeyStorageFlags.Exportable);
		}

		/// <summary>
		/// The certificate and its key as PKCS#12 written by Bouncy Castle: Mono's own PKCS#12
		/// writer loses some keys.
		/// </summary>
		internal static byte[] ToPkcs12(AsymmetricKeyParameter privateKey, Org.BouncyCastle.X509.X509Certificate certificate, string password, SecureRandom random)
		{
			// The store holds one key entry under the alias "key" with a one-certificate chain, so
			// loading the bytes yields a certificate with its key attached.
			var store = new Pkcs12StoreBuilder().Build();
			store.SetKeyEntry("key", new AsymmetricKeyEntry(privateKey), new[] { new X509CertificateEntry(certificate) });
			var pfx = new System.IO.MemoryStream();
			// Readers must supply the same password when they load these bytes, as
			// ConvertCertificate does.
			store.Save(pfx, password.ToCharArray(), random);
			return pfx.ToArray();
		}

		/// <summary>
		/// The key is read as RSACryptoServiceProvider and exported with its private parts.
		/// BigInteger(1, bytes) reads each field as an unsigned big-endian value, matching the
		/// RSAParameters layout.
		/// </summary>
		private static AsymmetricKeyParameter AsymmetricAlgorithmToAsymmetricKeyParameter(AsymmetricAlgorithm privateKey)
		{
			var parameters = (privateKey as RSACryptoServiceProvider).ExportParameters(true);
			return new RsaPrivateCrtKeyParameters(
				new BigInteger(1, parameters.Modulus),
				new BigInteger(1, parameters.Exponent),
				new BigInteger(1, parameters.D),
				new BigInteger(1, parameters.P),
				new BigInteger(1, parameters.Q),
				new BigInteger(1, parameters.DP),
				new BigInteger(1, parameters.DQ),
				new BigInteger(1, parameters.InverseQ));
		}

		private static AsymmetricAlgorithm AsymmetricKeyParameterToAsymmetricAlgorithm(AsymmetricKeyParameter privateKey)
		{
			// The key goes through PrivateKeyInfo DER to reach the RSAPrivateKey structure, whose
			// CRT fields are then fed to DotNetUtilities.ToRSA. Only RSA keys fit
			// RsaPrivateKeyStructure.
			var asn1Sequence = (Asn1Sequence)Asn1Object.FromByteArray(PrivateKeyInfoFactory.CreatePrivateKeyInfo(privateKey).ParsePrivateKey().GetDerEncoded());

			var keyStructure = RsaPrivateKeyStructure.GetInstance(asn1Sequence);

			return DotNetUtilities.ToRSA(new RsaPrivateCrtKeyParameters(keyStructure.Modulus, keyStructure.PublicExponent, keyStructure.PrivateExponent, keyStructure.Prime1, keyStructure.Prime2, keyStructure.Exponent1, keyStructure.Exponent2, keyStructure.Coefficient));
		}
	}
}
