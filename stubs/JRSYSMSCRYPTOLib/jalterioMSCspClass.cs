// Stand-in for the CSP key container class of the maker's COM library JRSYSMSCRYPTOLib (see
// README, stubs/): Mono's RSA key containers and its CurrentUser store (UserStore.cs). Mono has one
// provider, so the provider name and type only name the container's parameters.
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Security;

namespace JRSYSMSCRYPTOLib
{
    public class jalterioMSCspClass
    {
        private int _lastRV;

        public int GetLastRV() => _lastRV;

        private static CspParameters Container(string providerName, string containerName, int providerType, int keySpec, bool existing) =>
            new CspParameters(providerType, providerName, containerName) { KeyNumber = keySpec, Flags = existing ? CspProviderFlags.UseExistingKey : CspProviderFlags.NoFlags };

        public string ContainerGenCSR(string ProviderName, string ContainerName, int ProviderType, string SubjectDN, int KeySize, int KeySpec, int KeyFlag, int DigestAlgId)
        {
            string csr = "";
            _lastRV = CapiException.Run(() =>
            {
                var key = new RSACryptoServiceProvider(KeySize, Container(ProviderName, ContainerName, ProviderType, KeySpec, false)) { PersistKeyInCsp = true };
                csr = Crypto.Csr(DotNetUtilities.GetRsaKeyPair(key), DigestAlgId, SubjectDN, null);
            });
            return csr;
        }

        /// <summary>
        /// Puts the certificate into the user's store with the container's key, which must be the
        /// certificate's.
        /// </summary>
        public int ContainerImportCert(string ProviderName, string ContainerName, int ProviderType, int KeySpec, string Base64Cert, bool CheckContainerExistence) =>
            _lastRV = CapiException.Run(() =>
            {
                var cert = new X509Certificate2(Convert.FromBase64String(Base64Cert));
                RSACryptoServiceProvider key;
                try
                {
                    key = new RSACryptoServiceProvider(Container(ProviderName, ContainerName, ProviderType, KeySpec, CheckContainerExistence));
                }
                catch (CryptographicException)
                {
                    throw new CapiException(CapiException.NTE_BAD_KEYSET);
                }
                if (key.ToXmlString(false) != cert.PublicKey.Key.ToXmlString(false))
                    throw new CapiException(CapiException.NTE_BAD_PUBLIC_KEY);
                UserStore.Add(cert, key);
            });

        public int ContainerImportCertIntoSmartCard(string ProviderName, string ContainerName, int ProviderType, int KeySpec, string Base64Cert, bool CheckContainerExistence) =>
            ContainerImportCert(ProviderName, ContainerName, ProviderType, KeySpec, Base64Cert, CheckContainerExistence);

        public int ContainerImportKeyPairAndCertFromPFX(string ProviderName, string HexPfx, string PfxPassword) =>
            _lastRV = CapiException.Run(() => UserStore.ImportPfx(Crypto.FromHex(HexPfx), PfxPassword));
    }
}
