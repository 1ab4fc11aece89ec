// Part of the stand-in for the maker's COM library JRSYSMSCRYPTOLib (see README, stubs/): the
// current user's certificate store. Mono's X509Store keeps no private keys, so each certificate's
// key is kept in a key container named after the certificate's thumbprint.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using BcCertificate = Org.BouncyCastle.X509.X509Certificate;

namespace JRSYSMSCRYPTOLib
{
    internal class CapiException : Exception
    {
        public const int CRYPT_E_NOT_FOUND = unchecked((int)0x80092004), CRYPT_E_EXISTS = unchecked((int)0x80092005),
            NTE_BAD_PUBLIC_KEY = unchecked((int)0x80090015), NTE_BAD_KEYSET = unchecked((int)0x80090016),
            ERROR_FILE_NOT_FOUND = 2, ERROR_INVALID_DATA = 13, ERROR_INVALID_PASSWORD = 86;

        public int Code { get; }

        public CapiException(int code) { Code = code; }

        /// <summary>
        /// Runs an operation and returns its Windows error code (0 on success).
        /// </summary>
        public static int Run(Action operation)
        {
            try
            {
                operation();
                return 0;
            }
            catch (CapiException e)
            {
                return e.Code;
            }
            catch (System.IO.FileNotFoundException)
            {
                return ERROR_FILE_NOT_FOUND;
            }
            catch (Exception)
            {
                return ERROR_INVALID_DATA;
            }
        }
    }

    internal static class UserStore
    {
        public static X509Store Open(string name, OpenFlags flags)
        {
            var store = Enum.TryParse(name, true, out StoreName storeName) ? new X509Store(storeName, StoreLocation.CurrentUser) : new X509Store(name, StoreLocation.CurrentUser);
            store.Open(flags);
            return store;
        }

        public static List<X509Certificate2> Certificates(string name = "My")
        {
            var store = Open(name, OpenFlags.ReadOnly);
            try
            {
                return store.Certificates.Cast<X509Certificate2>().ToList();
            }
            finally
            {
                store.Close();
            }
        }

        private static CspParameters Container(X509Certificate2 cert, bool existing) =>
            new CspParameters { KeyContainerName = "LanneTro-" + cert.Thumbprint, Flags = existing ? CspProviderFlags.UseExistingKey : CspProviderFlags.NoFlags };

        public static RSA KeyOf(X509Certificate2 cert)
        {
            try
            {
                return new RSACryptoServiceProvider(Container(cert, true));
            }
            catch (CryptographicException)
            {
                return null;
            }
        }

        /// <summary>
        /// The certificates whose keys the user holds, first match first.
        /// </summary>
        public static X509Certificate2 FindWithKey(Func<X509Certificate2, bool> match) =>
            Certificates().FirstOrDefault(c => match(c) && KeyOf(c) != null) ?? throw new CapiException(CapiException.CRYPT_E_NOT_FOUND);

        public static void Add(X509Certificate2 cert, RSA key)
        {
            var store = Open("My", OpenFlags.ReadWrite);
            store.Add(new X509Certificate2(cert.RawData));
            store.Close();
            if (key != null)
            {
                // Mono saves a container's key when PersistKeyInCsp is set, so the import comes first.
                var container = new RSACryptoServiceProvider(Container(cert, false));
                container.ImportParameters(key.ExportParameters(true));
                container.PersistKeyInCsp = true;
            }
        }

        public static void Remove(X509Certificate2 cert)
        {
            if (KeyOf(cert) is RSACryptoServiceProvider key)
            {
                key.PersistKeyInCsp = false;
                key.Clear();
            }
            var store = Open("My", OpenFlags.ReadWrite);
            store.Remove(cert);
            store.Close();
        }

        public static void ImportPfx(byte[] pfx, string password)
        {
            List<KeyValuePair<BcCertificate, AsymmetricKeyParameter>> entries;
            try
            {
                entries = Crypto.ReadPfx(pfx, password);
            }
            catch (Exception)
            {
                throw new CapiException(CapiException.ERROR_INVALID_PASSWORD);
            }
            foreach (var entry in entries)
            {
                var key = entry.Value == null ? null : RSA.Create();
                key?.ImportParameters(DotNetUtilities.ToRSAParameters((RsaPrivateCrtKeyParameters)entry.Value));
                Add(new X509Certificate2(entry.Key.GetEncoded()), key);
            }
        }
    }
}
