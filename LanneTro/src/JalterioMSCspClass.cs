namespace LanneTro
{
    /// <summary>
    /// Wrapper over the COM CSP object that works with key containers, smart cards and PFX imports.
    /// </summary>
    public class JalterioMSCspClass
    {
        private JRSYSMSCRYPTOLib.jalterioMSCspClass _jalterioMSCspObj;
        public JalterioMSCspClass()
        {
            _jalterioMSCspObj = new JRSYSMSCRYPTOLib.jalterioMSCspClass();
        }

        /// <summary>
        /// Generate a DER encoded PKCS #12 format data
        /// </summary>
        /// <param name="ProviderName">The name of the CSP</param>
        /// <param name="ContainerName">The name of the key container</param>
        /// <param name="ProviderType">The type of the provider used to generate the keys</param>
        /// <param name="SubjectDN">Subject name of the certificate request</param>
        /// <param name="KeySize">Key size in bits which defines the modulus when generating the RSA key pair</param>
        /// <param name="KeySpec">Type of keys to be generated (PROV_RSA_FULL, etc)</param>
        /// <param name="KeyFlag">Key flags layout (CRYPT_EXPORTABLE, etc)</param>
        /// <param name="DigestAlgId">Message digest algorithm to be used</param>
        /// <returns>0: Function succeeds
        ///          1027: Out of memory
        ///          1036: Failed to create the CSP key container because it already exists
        ///          1037: Failed to create the CSP key container
        ///          1038: Failed to generate the key pair
        ///          1039: Failed to get the public key
        ///          1040: Failed to create the certificate request to be signed
        ///          1041: Failed to DER encode the generated certificate request
        ///          1042: Failed to sign the generated certificate request
        ///          1043: Failed to embed the signed certificate request into a DER format</returns>
        public string ContainerGenCSR(string ProviderName, string ContainerName, int ProviderType,
            string SubjectDN, int KeySize, int KeySpec, int KeyFlag, int DigestAlgId)
        {
            // The documented codes are numeric, but the method returns a string; use GetLastRV to
            // get the failure code.
            return _jalterioMSCspObj.ContainerGenCSR(ProviderName, ContainerName, ProviderType, SubjectDN,
                KeySize, KeySpec, KeyFlag, DigestAlgId);
        }

        /// <summary>
        /// Imports the certificate to the CSP key container
        /// </summary>
        /// <param name="ProviderName">The name of the CSP</param>
        /// <param name="ContainerName">The name of the key container</param>
        /// <param name="ProviderType">The type of the provider used to generate the keys</param>
        /// <param name="KeySpec">Type of keys to be generated (PROV_RSA_FULL, etc.)</param>
        /// <param name="Base64Cert">The certificate to be stored in the CSP key container (Base64 encoded)</param>
        /// <param name="CheckContainerExistence">TRUE: Return fail if the specified key container 
        ///   already contains a certificate otherwise. 
        ///   False: Replaces the certificate in the existing key container otherwise.</param>
        /// <returns>0: Function succeeds
        ///          1025: Out of memory
        ///          1044: Failed to open the CSP key container
        ///          1045: Failed to store the certificate into the CSP key container because there 
        ///                is another certificate stored in the container.
        ///          1046: Failed to store the certificate into the CSP key container</returns>
        public int ContainerImportCert(string ProviderName, string ContainerName, int ProviderType,
            int KeySpec, string Base64Cert, bool CheckContainerExistence)
        {
            // When CheckContainerExistence is true, a container that already holds a certificate
            // makes the call fail with 1045; when false, the certificate is replaced.
            return _jalterioMSCspObj.ContainerImportCert(ProviderName, ContainerName, ProviderType, KeySpec,
                Base64Cert, CheckContainerExistence);
        }

        public int ContainerImportCertIntoSmartCard(string ProviderName, string ContainerName,
            int ProviderType, int KeySpec, string Base64Cert, bool CheckContainerExistence)
        {
            // Same arguments as ContainerImportCert, but the target container is on a smart card.
            return _jalterioMSCspObj.ContainerImportCertIntoSmartCard(ProviderName, ContainerName,
                ProviderType, KeySpec, Base64Cert, CheckContainerExistence);
        }

        public int ContainerImportKeyPairAndCertFromPFX(string ProviderName, string HexPfx, 
            string PfxPassword)
        {
            // The PFX is passed as hex content, not as a file path, and both the key pair and the
            // certificate are imported.
            return _jalterioMSCspObj.ContainerImportKeyPairAndCertFromPFX(ProviderName, 
                HexPfx, PfxPassword);
        }

        public int GetLastRV()
        {
            // Gives the detailed code after a call that returned a string, such as
            // ContainerGenCSR.
            return _jalterioMSCspObj.GetLastRV();
        }
    }
}
