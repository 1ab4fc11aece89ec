/*
 * Signs text or a precomputed digest with the RSA key in a PKCS#12 file and returns a hex DER CMS
 * SignedData, the raw signature and the signer certificate. The two entry points follow the same
 * steps, but each keeps its own cached store and timer. If the caller asks for the last setting
 * and a store is cached, it is reused. Otherwise a file is chosen, LoginPfx opens it (asking for a
 * password if needed) and a five-minute timer is started whose callback drops the store.
 * CMSSignedDataWithRsaPkcs1 does the signing, and any exception there clears the cache and is
 * reported as error 6 in the ApiPara result.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Threading;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities.Encoders;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.Asn1.X509;
using SignerInfo = Org.BouncyCastle.Asn1.Cms.SignerInfo;
using IssuerAndSerialNumber = Org.BouncyCastle.Asn1.Cms.IssuerAndSerialNumber;
using ContentInfo = Org.BouncyCastle.Asn1.Cms.ContentInfo;
using SignedData = Org.BouncyCastle.Asn1.Cms.SignedData;
using static AlteVia.Api.ApiCommon;
using static AlteVia.Common.Helper;
using FenroBex;
using AlteVia.Forms;
using AlteVia.JsonPara;

namespace AlteVia.Api
{
	internal static class ApiBouncyCastle
	{
		const int ERROR_SUCCESS = 0;
		const int ERROR_INVALID_DATA = 13;
		const int ERROR_BAD_ARGUMENTS = 160;
		const int ERROR_CANCELLED = 1223;

		/// <summary>
		/// Each entry point owns one timer and one store; the store is non-null only between a
		/// successful LoginPfx and either the timer callback or a signing failure.
		/// </summary>
		static System.Threading.Timer _rsaSignedDataFromPFXTimer;
		static System.Threading.Timer _rsaSignedDataFromPFXWithContentDigestTimer;
		/// <summary>
		/// Used as both first delay and period; the callback disposes its timer, so a cached store
		/// lives at most five minutes after its last use.
		/// </summary>
		static readonly TimeSpan _interval = new TimeSpan(0, 5, 0);
		static Pkcs12Store _rsaSignedDataFromPFXPkcs12 = null;
		static Pkcs12Store _rsaSignedDataFromPFXWithContentDigestPkcs12 = null;

		internal static ApiPara RsaSignedDataFromPFX(ApiPara clientData)
		{
			BouncyCastlePara para = clientData.BouncyCastlePara;
			
			// Reuse needs a store that is still cached; calling Change restarts the five-minute
			// countdown from this call.
			if (para.UseLastSetting && _rsaSignedDataFromPFXPkcs12 != null)
			{
				_rsaSignedDataFromPFXTimer.Change(_interval, _interval);
			}
			else
			{
				var PfxFilePath = para.PfxFilePath;
				if (string.IsNullOrEmpty(PfxFilePath))
				{
					// No path was supplied, so the user picks a file; an empty result ends the
					// call with ERROR_INVALID_DATA.
					PfxFilePath = GetFilePathName("PFX憑證|*.pfx");
				}
				if (string.IsNullOrEmpty(PfxFilePath))
				{
					clientData.IsError = true;
					clientData.RV = ERROR_INVALID_DATA;
					clientData.Message = $"{GetLocalMsg("ERROR_GetFilePathName")} {GetWinErrorMsg(ERROR_INVALID_DATA)}";
					return clientData;
				}

				var PfxPassword = para.PfxPassword;
				// The store is written straight into the cache field and stays null when LoginPfx
				// fails.
				var RV = LoginPfx(PfxFilePath, PfxPassword, clientData.ServerStartInfo.Product.ProductAuthirizedDescription, clientData.DialogTheme, out _rsaSignedDataFromPFXPkcs12);
				if (RV != ERROR_SUCCESS)
				{
					_rsaSignedDataFromPFXPkcs12 = null;
					clientData.IsError = true;
					clientData.RV = RV;
					clientData.Message = $"{GetLocalMsg("ERROR_StoreImportPFX")} {GetWinErrorMsg(RV)}";
					return clientData;
				}

				// A new timer replaces the old one so that a fresh five-minute window starts; the
				// old one may already have been disposed by its own callback.
				if (_rsaSignedDataFromPFXTimer != null)
				{
					_rsaSignedDataFromPFXTimer.Dispose();
				}
				_rsaSignedDataFromPFXTimer = new System.Threading.Timer(CallCleanRsaSignedDataFromPFX, null, _interval, _interval);
			}

			try
			{
				// Both branches above reach this point with a loaded store.
				var ret = CMSSignedDataWithRsaPkcs1(_rsaSignedDataFromPFXPkcs12, para.DigestAlgId, para.Data2BSigned, para.Digest2BSignHex, para.IsContentDetached);
				if (ret != null)
				{
					clientData.Message = ret.Value.cms;
					clientData.Signature = ret.Value.signature;
					clientData.SignerCert = ret.Value.certificate;
					return clientData;
				}
			}
			catch (Exception ex)
			{
				Logger.Printer(GetLocalMsg("ERROR_RsaSignedDataFromPFX"), ex, typeof(ApiBouncyCastle), nameof(ApiBouncyCastle.RsaSignedDataFromPFX)).ToError();
			}

			// Reached only after an exception; dropping the store forces a fresh LoginPfx on the
			// next call, even when UseLastSetting is set.
			CallCleanRsaSignedDataFromPFX(null);

			const int ERROR_INVALID_HANDLE = 6;
			clientData.IsError = true;
			clientData.RV = ERROR_INVALID_HANDLE;
			clientData.Message = $"{GetLocalMsg("ERROR_RsaSignedDataFromPFX")} {GetWinErrorMsg(ERROR_INVALID_HANDLE)}";
			return clientData;
		}

		/// <summary>
		/// Timer callback that is also called directly on failure; disposing the timer makes it
		/// fire only once.
		/// </summary>
		static void CallCleanRsaSignedDataFromPFX(object state)
		{
			_rsaSignedDataFromPFXPkcs12 = null;
			_rsaSignedDataFromPFXTimer.Dispose();
		}



		/// <summary>
		/// Same steps as RsaSignedDataFromPFX, but with its own cached store and timer, so a PFX
		/// loaded by one entry point is not reused by the other.
		/// </summary>
		internal static ApiPara RsaSignedDataFromPFXWithContentDigest(ApiPara clientData)
		{
			BouncyCastlePara para = clientData.BouncyCastlePara;

			if (para.UseLastSetting && _rsaSignedDataFromPFXWithContentDigestPkcs12 != null)
			{
				_rsaSignedDataFromPFXWithContentDigestTimer.Change(_interval, _interval);
			}
			else
			{
				var PfxFilePath = para.PfxFilePath;
				if (string.IsNullOrEmpty(PfxFilePath))
				{
					PfxFilePath = GetFilePathName("PFX憑證|*.pfx");
				}
				if (string.IsNullOrEmpty(PfxFilePath))
				{
					clientData.IsError = true;
					clientData.RV = ERROR_INVALID_DATA;
					clientData.Message = $"{GetLocalMsg("ERROR_GetFilePathName")} {GetWinErrorMsg(ERROR_INVALID_DATA)}";
					return clientData;
				}

				var PfxPassword = para.PfxPassword;
				var RV = LoginPfx(PfxFilePath, PfxPassword, clientData.ServerStartInfo.Product.ProductAuthirizedDescription, clientData.DialogTheme, out _rsaSignedDataFromPFXWithContentDigestPkcs12);
				if (RV != ERROR_SUCCESS)
				{
					_rsaSignedDataFromPFXWithContentDigestPkcs12 = null;
					clientData.IsError = true;
					clientData.RV = RV;
					clientData.Message = $"{GetLocalMsg("ERROR_StoreImportPFX")} {GetWinErrorMsg(RV)}";
					return clientData;
				}

				if (_rsaSignedDataFromPFXWithContentDigestTimer != null)
				{
					_rsaSignedDataFromPFXWithContentDigestTimer.Dispose();
				}
				_rsaSignedDataFromPFXWithContentDigestTimer = new System.Threading.Timer(CallCleanRsaSignedDataFromPFXWithContentDigest, null, _interval, _interval);
			}

			try
			{
				var ret = CMSSignedDataWithRsaPkcs1(_rsaSignedDataFromPFXWithContentDigestPkcs12, para.DigestAlgId, para.Data2BSigned, para.Digest2BSignHex, para.IsContentDetached);
				if (ret != null)
				{
					clientData.Message = ret.Value.cms;
					clientData.Signature = ret.Value.signature;
					clientData.SignerCert = ret.Value.certificate;
					return clientData;
				}
			}
			catch (Exception ex)
			{
				Logger.Printer(GetLocalMsg("ERROR_RsaSignedDataFromPFX"), ex, typeof(ApiBouncyCastle), nameof(ApiBouncyCastle.RsaSignedDataFromPFX)).ToError();
			}

			CallCleanRsaSignedDataFromPFXWithContentDigest(null);

			const int ERROR_INVALID_HANDLE = 6;
			clientData.IsError = true;
			clientData.RV = ERROR_INVALID_HANDLE;
			clientData.Message = $"{GetLocalMsg("ERROR_RsaSignedDataFromPFX")} {GetWinErrorMsg(ERROR_INVALID_HANDLE)}";
			return clientData;
		}

		static void CallCleanRsaSignedDataFromPFXWithContentDigest(object state)
		{
			_rsaSignedDataFromPFXWithContentDigestPkcs12 = null;
			_rsaSignedDataFromPFXWithContentDigestTimer.Dispose();
		}

		/// <summary>
		/// Loads a PKCS#12 store and asks for a password when none is given. Each IOException is
		/// treated as a wrong password and the user is asked again. Returns 0 on success,
		/// ERROR_CANCELLED, or ERROR_INVALID_DATA for any other exception.
		/// </summary>
		static int LoginPfx(string PfxFilePath, string PfxPassword, string DialogHeader, string DialogTheme, out Pkcs12Store Pkcs12Store)
		{
			Pkcs12Store = null;
			int RV = ERROR_SUCCESS;
			bool isPwdError = false;

			FormPassword frmPwd = null;
			DialogResult result = DialogResult.Cancel;

			do
			{
				if (string.IsNullOrEmpty(PfxPassword))
				{
					// The dialog runs on its own thread and Join blocks until it closes;
					// isPwdError tells the form that the previous password failed.
					Thread t = new Thread(delegate ()
					{
						frmPwd = new FormPassword(DialogHeader) { Title= "PFX", IsPwdError = isPwdError, DialogTopMost = true, ThemeColor = HexToColor(DialogTheme) };
						result = frmPwd.ShowDialog();
					});
					t.Start();
					t.Join();

					if (result == DialogResult.OK)
					{
						PfxPassword = frmPwd.Password;
					}
					else
					{
						// Clearing isPwdError ends the loop, so a cancel returns ERROR_CANCELLED
						// without opening the file.
						RV = ERROR_CANCELLED;
						isPwdError = false;
					}

					if (t.IsAlive)
					{
						t.Abort();
					}
				}

				if (RV != ERROR_CANCELLED)
				{
					try
					{
						// FileShare.ReadWrite lets the file be read even while another handle has
						// it open for writing.
						using (Stream stream = File.Open(PfxFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
						{
							Pkcs12Store = new Pkcs12Store(stream, PfxPassword.ToCharArray());
							isPwdError = false;
							RV = ERROR_SUCCESS;
						}
					}
					catch (IOException)
					{
						// Any IOException, including one from File.Open, counts as a bad password;
						// clearing the password makes the next pass prompt again.
						RV = ERROR_BAD_ARGUMENTS;
						isPwdError = true;
						PfxPassword = string.Empty;
					}
					catch (Exception ex)
					{
						// Other failures stop the loop and leave the store null.
						RV = ERROR_INVALID_DATA;
						isPwdError = false;
						PfxPassword = string.Empty;
						Logger.Printer($"Failed to login pfx file.", ex, typeof(ApiBouncyCastle), nameof(ApiBouncyCastle.LoginPfx)).ToError();
					}
				}
			} while (isPwdError);

			return RV;
		}

		/// <summary>
		/// Finds the private key, builds a DER DigestInfo and signs it with the "RSA" signer. It
		/// then checks the signature with the certificate's public key and wraps everything in a
		/// CMS SignedData with no signed attributes. It throws when no key is found, the digest id
		/// is unknown or verification fails, and callers turn that into an error result.
		/// </summary>
		static CMSStruct? CMSSignedDataWithRsaPkcs1(Pkcs12Store pkcs12Store, int DigestAlgId, string Data2BSigned, string Digest2BSignHex, bool IsContentDetached)
		{

			string keyAlias = string.Empty;
			AsymmetricKeyParameter publicKey = null;
			AsymmetricKeyParameter privateKey = null;
			X509Certificate certificate = null;

			// Each key entry overwrites the previous one, so with several keys the last alias
			// enumerated wins, together with its certificate.
			foreach(var alias in pkcs12Store.Aliases)
			{
				keyAlias = alias.ToString();

				if (pkcs12Store.IsKeyEntry(keyAlias))
				{
					privateKey = pkcs12Store.GetKey(keyAlias).Key;
					if (privateKey.IsPrivate)
					{
						certificate = pkcs12Store.GetCertificate(keyAlias).Certificate;
						publicKey = certificate.GetPublicKey();
					}
				}
			}

			if(privateKey == null)
			{
				throw new NullReferenceException("Private key in pkcs12 store is not found.");
			}

			IDigest digest = null;
			// Only ids 0, 3 and 7 are mapped; any other id leaves digest null, and the next line
			// throws.
			switch (DigestAlgId)
			{
				case 0://GetLocalAlgHash31004("SHA1")
					digest = new Sha1Digest();
					break;
				case 3://GetLocalAlgHash31004("MD5")
					digest = new MD5Digest();
					break;
				case 7://GetLocalAlgHash31004("SHA256")
					digest = new Sha256Digest();
					break;
			}

			DerObjectIdentifier digestOID = DigestUtilities.GetObjectIdentifier(digest.AlgorithmName);
			AlgorithmIdentifier algId = new AlgorithmIdentifier(digestOID, DerNull.Instance);
			byte[] input = null;
			byte[] sData = null;
			// Example: id 7 with text "abc" hashes its 3 UTF-8 bytes to 32 bytes, and the SHA-256
			// DigestInfo encodes to 51 bytes (a 19-byte header plus the hash).
			if(string.IsNullOrEmpty(Digest2BSignHex))
			{
				sData = Encoding.UTF8.GetBytes(Data2BSigned);
				byte[] hash = DigestUtilities.CalculateDigest(digestOID.Id, sData);
				DigestInfo di = new DigestInfo(algId, hash);
				input = di.GetDerEncoded();
			}
			else
			{
				// A supplied digest is used as is, with no length check against the algorithm;
				// there is no content to embed, so the output is forced to be detached.
				byte[] hash = Hex.Decode(Digest2BSignHex);
				DigestInfo di = new DigestInfo(algId, hash);
				input = di.GetDerEncoded();
				IsContentDetached = true;
			}

			ISigner sig = SignerUtilities.GetSigner("RSA");
			sig.Init(true, privateKey);
			sig.BlockUpdate(input, 0, input.Length);
			byte[] sigBytes = sig.GenerateSignature();

			// Verifying with the certificate's key catches a key and certificate that do not match
			// before anything is returned.
			sig.Init(false, publicKey);
			sig.BlockUpdate(input, 0, input.Length);

			if (!sig.VerifySignature(sigBytes))
			{
				throw new Exception("raw mode signature verification failed");
			}

			byte[] certList = certificate.GetEncoded();

			DerObjectIdentifier dataType = PkcsObjectIdentifiers.Data;
			DerObjectIdentifier signedDataType = PkcsObjectIdentifiers.SignedData;
			DerObjectIdentifier sigAlgorithm = PkcsObjectIdentifiers.RsaEncryption;

			// Create the SignerInfo
			SignerInfo signerInfo = new SignerInfo(
				new SignerIdentifier(new IssuerAndSerialNumber(certificate.IssuerDN, certificate.SerialNumber)), algId, (Asn1Set)null,
				new AlgorithmIdentifier(sigAlgorithm), new DerOctetString(sigBytes), (Asn1Set)null);

			// Create the set of Hash algorithms

			Asn1EncodableVector vDigest = new Asn1EncodableVector();
			vDigest.Add(algId);

			ContentInfo contentInfo = null;
			if (IsContentDetached)
			{
				// When detached, the content info carries only the data type and not the signed
				// bytes.
				contentInfo = ContentInfo.GetInstance(new DerSequence(dataType));
			}
			else
			{
				// sData is set on this path because a non-detached result is only possible when
				// Data2BSigned was hashed.
				contentInfo = new ContentInfo(dataType, new DerOctetString(sData));
			}

			Asn1EncodableVector vCert = new Asn1EncodableVector();
			vCert.Add(X509CertificateStructure.GetInstance(Asn1Object.FromByteArray(certList)));

			// Create the signerInfs
			Asn1EncodableVector vInfo = new Asn1EncodableVector();
			vInfo.Add(signerInfo.ToAsn1Object());

			// Finally, create the SignedData object
			SignedData sd = new SignedData(new DerSet(vDigest), contentInfo, new DerSet(vCert), null, new DerSet(vInfo));

			// Create the contentInfo.
			var signedDataContentInfo = new ContentInfo(signedDataType, sd);

			// All three outputs are hex strings: the DER SignedData, the raw signature bytes and
			// the DER certificate.
			return new CMSStruct() { cms = Hex.ToHexString(signedDataContentInfo.GetDerEncoded()), signature = Hex.ToHexString(sigBytes), certificate = Hex.ToHexString(certList) };
		}

		/// <summary>
		/// Carries the three hex strings from CMSSignedDataWithRsaPkcs1 back to the entry points.
		/// </summary>
		struct CMSStruct
		{
			internal string cms;
			internal string signature;
			internal string certificate;
		}
	}
}
