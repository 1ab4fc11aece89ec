using System;

namespace LanneTro
{
    /// <summary>
    /// Wrapper over the COM CryptoAPI object that signs, encrypts, decrypts and manages the user
    /// certificate store.
    /// </summary>
    public class JalterioMSCapiClass
    {
       private JRSYSMSCRYPTOLib.jalterioMSCapiClass _jalterioMSCapiObj;

        public JalterioMSCapiClass()
        {
           _jalterioMSCapiObj = new JRSYSMSCRYPTOLib.jalterioMSCapiClass();
        }

        /// <summary>
        /// Set the language ID for the error messages
        /// </summary>
        /// <param name="Language">0: English
        ///                        1: Taiwan, Republic of China (Chinese Traditional)</param>
        public void SetLangID(int Language)
        {
            // Language: [0 : English; 1 : Taiwan, Republic of China (Chinese Traditional)]
            switch (Language)
            {
                // The public values 0 and 1 are mapped to Windows locale IDs: 1033 is English (US)
                // and 1028 is Chinese (Taiwan).
                case 0:
                    _jalterioMSCapiObj.SetLangID(1033);
                    break;
                case 1:
                    _jalterioMSCapiObj.SetLangID(1028);
                    break;
                // Any unknown value falls back to English instead of being rejected, so callers
                // never get an error from this method.
                default:
                    // Default Language is English 
                    _jalterioMSCapiObj.SetLangID(1033);
                    break;
            }
        }

        /// <summary>
        /// Sign a message with an outer PKCS #7 data format
        /// </summary>
        /// <param name="CN">CN of the certificate whose associated private key will be used 
        ///   to sign the message (to search target certificates in the Windows Certificate Store).</param>
        /// <param name="HexSerialNum">the serial number of the certificate.</param>
        /// <param name="IssuerName">issuer name of the certificate.</param>
        /// <param name="DigestAlgId">A value that specifies the message digest algorithm.</param>
        /// <param name="Data2BSignHex">specifies the message to be signed (in hexadecimal format).</param>
        /// <param name="IsContentDetached">Indicates whether the PKCS #7 content is detached.</param>
        /// <param name="CertChosenPriorityCriteria">specifies the certificate-retrieval criteria
        ///   for filtering valid certificates (sorted by the specified criteria).
        ///   Refer to MS's document, CERT_CHAIN_PARA, for the detail.</param>
        /// <returns>A string containing the PKCS #7 message (in Hex format).
        ///   Returns "" if failed.</returns>
        public string RSAP7SignExByCNHex(string CN, string HexSerialNum,
            string IssuerName, int DigestAlgId, string Data2BSignHex,
            bool IsContentDetached, int CertChosenPriorityCriteria)
        {
            // All certificate-matching arguments are passed on unchanged; an empty string result
            // means no signature was produced.
            return _jalterioMSCapiObj.RSAP7SignExByCNHex(CN, HexSerialNum, IssuerName,
                DigestAlgId, Data2BSignHex, IsContentDetached, CertChosenPriorityCriteria);
        }

        /// <summary>
        /// Sign a message with an outer PKCS #7 data format
        /// </summary>
        /// <param name="CN">specifies the certificate-filtering criteria:
        ///   the signer's CN field (Common Name) (could be empty).</param>
        /// <param name="OU">specifies the certificate-filtering criteria:
        ///   the signer's OU field (Organizational Unit) (could be empty).</param>
        /// <param name="HexSerialNum">the serial number of the certificate.</param>
        /// <param name="IssuerName">issuer name of the certificate.</param>
        /// <param name="DigestAlgId">A value that specifies the message digest algorithm.</param>
        /// <param name="Data2BSignHex">specifies the message to be signed (in hexadecimal format).</param>
        /// <param name="IsContentDetached">Indicates whether the PKCS #7 content is detached.</param>
        /// <param name="CertChosenPriorityCriteria">specifies the certificate-retrieval criteria
        ///   for filtering valid certificates (sorted by the specified criteria).
        ///   Refer to MS's document, CERT_CHAIN_PARA, for the detail.</param>
        /// <returns>A string containing the PKCS #7 message (in Hex format).
        ///   Returns "" if failed.</returns>
        public string RSAP7SignExByCN2Hex(string CN, string OU, string HexSerialNum,
            string IssuerName, int DigestAlgId, string Data2BSignHex,
            bool IsContentDetached, int CertChosenPriorityCriteria)
        {
            // Same as RSAP7SignExByCNHex, with OU added as a filter; either CN or OU may be empty.
            return _jalterioMSCapiObj.RSAP7SignExByCN2Hex(CN, OU, HexSerialNum,
                IssuerName, DigestAlgId, Data2BSignHex,
                IsContentDetached, CertChosenPriorityCriteria);
        }

        /// <summary>
        /// Signs a precomputed digest, so DigestAlgId must match the algorithm that produced
        /// Digest2BSignHex.
        /// </summary>
        public string RSAP7SignDigestExChooseKeyHex(int DigestAlgId, string Digest2BSignHex)
        {
            return _jalterioMSCapiObj.RSAP7SignDigestExChooseKeyHex(DigestAlgId, Digest2BSignHex);
        }

        /// <summary>
        /// Same as the overload above, with the signing certificate pinned by its hex serial
        /// number.
        /// </summary>
        public string RSAP7SignDigestExChooseKeyHex2(string HexCertSN, int DigestAlgId, string Digest2BSignHex)
        {
            return _jalterioMSCapiObj.RSAP7SignDigestExChooseKeyHex2(HexCertSN, DigestAlgId, Digest2BSignHex);
        }

        /// <summary>
        /// Kept for existing callers; the newer method also lets the caller choose whether the
        /// certificate chain is included.
        /// </summary>
        [Obsolete("Use 'RSAP7SignChooseKeyHexWithCertChain' instead")]
        public string RSAP7SignChooseKeyHex(string Data2BSignHex)
        {
            return _jalterioMSCapiObj.RSAP7SignChooseKeyHex(Data2BSignHex);
        }

        public string RSAP7SignChooseKeyHexWithCertChain(string Data2BSignHex, int IsCertChainNeeded)
        {
            // IsCertChainNeeded is an int flag, not a bool, and is passed through unchanged.
            return _jalterioMSCapiObj.RSAP7SignChooseKeyHexWithCertChain(Data2BSignHex, IsCertChainNeeded);
        }

        public string RSAP7EncryptChooseKeyHex(string Data2BEncHex)
        {
            return _jalterioMSCapiObj.RSAP7EncryptChooseKeyHex(Data2BEncHex);
        }


        /// <summary>
        /// Input and output are both hex strings.
        /// </summary>
        public string RSAP7DecryptHex(string P7EnvDataHex)
        {
            return _jalterioMSCapiObj.RSAP7DecryptHex(P7EnvDataHex);
        }

        /// <summary>
        /// Returns the signing certificate (in Hex format)
        /// </summary>
        public string GetSigningCertHex()
        {
            // Reflects the certificate used by an earlier signing call on this same instance.
            return _jalterioMSCapiObj.GetSigningCertHex();
        }


        /// <summary>
        /// Encode a certificate (into an encoded string format)
        /// </summary>
        /// <param name="EncodedFormat">0: plain text (i.e. no encoding)
        ///                             1: Convert the plain text into hexadecimal one
        ///                             2: Convert the plain text into Base64 one</param>
        /// <returns>The encoded certificate export (One certificate for one line). 
        ///   Return "" if failed.</returns>
        public string CertValueExport(int EncodedFormat)
        {
            // Output holds one certificate per line, so split on line breaks when several
            // certificates are returned.
            return _jalterioMSCapiObj.CertValueExport(EncodedFormat);
        }

        /// <summary>
        /// Exports the certificate (identified by the HexSerialNum,SubjectCN) 
        /// and associated private key into a PKCS #12 certificate file
        /// </summary>
        /// <param name="HexSerialNum">The serial number of the certificate to be found</param>
        /// <param name="SubjectCN">The common name of the certificate to be found</param>
        /// <param name="PfxPassword">The password to protect the exported PFX file</param>
        /// <param name="ExportPfxFilePath">The path of the PFX file to be exported</param>
        /// <param name="IsFileDialogShown">Whether to show the file dialog while exporting</param>
        /// <returns>0: Function succeeds
        ///          1027: Out of memory
        ///          1028: Failed to export the specified certificate 
        ///                (with associated private key)
        ///          1029: Failed to exported the specified certificate 
        ///                (with associated private key) into PKCS #12 certificate file
        ///          1160: Failed to exported the specified certificate (with associated 
        ///                private key) into PKCS #12 certificate file because 
        ///                the private key in the specified certificate store is too weak 
        ///                to be exported.
        ///          1161: The specified certificate wasn't found</returns>
        public int StoreExportPFX(string HexSerialNum, string SubjectCN, string PfxPassword,
            string ExportPfxFilePath, bool IsFileDialogShown)
        {
            // The error codes are listed above; 1161 means the serial number and CN matched no
            // certificate.
            return _jalterioMSCapiObj.StoreExportPFX(HexSerialNum, SubjectCN, PfxPassword,
                ExportPfxFilePath, IsFileDialogShown);
        }

        /// <summary>
        /// Imports the certificate (and associated private key if present) into the user’s certificate store
        /// </summary>
        /// <param name="PfxFilePath">Path to the file of the certificate to be imported.</param>
        /// <param name="PfxPassword">Password protecting the PFX file to be imported.</param>
        /// <param name="Flag">Should be 0. Otherwise, it will not work..</param>
        /// <returns>0: Function succeeds
        ///          1025: Out of memory
        ///          1030: Failed to import certificate and/or the private key from the 
        ///                specified PKCS #12 certificate file
        ///          1031: Failed to import certificate from the specified PKCS #12 
        ///                certificate file</returns>
        public int StoreImportPFX(string PfxFilePath, string PfxPassword, int Flag)
        {
            // Per the documented contract, Flag must be 0.
            return _jalterioMSCapiObj.StoreImportPFX(PfxFilePath, PfxPassword, Flag);
        }

        /// <summary>
        /// Imports the certificate into the user’s certificate store
        /// </summary>
        /// <param name="Base64Cert">the certificate to be imported (in Base64-encoded format)</param>
        /// <param name="ExistenceReplaced">Defines whether the certificate will be replaced if 
        ///   it already exists.</param>
        /// <returns>0: Function succeeds
        ///          1025: Out of memory
        ///          1032: Failed to import the certificate. Possibley because the private 
        ///                key of the certificate wasn’t found
        ///          1033: Failed to import the certificate. Possibley because the private 
        ///                key of the certificate wasn’t found (new key algorithm)
        ///          1034: The certificate could not be imported because a matching certificate 
        ///                already existed in the user’s certificate store, 
        ///                and its private key could not be found.
        ///          1035: The certificate could not be imported because a matching certificate 
        ///                already existed in the user’s certificate store.</returns>
        public int StoreImportCert(string Base64Cert, bool ExistenceReplaced)
        {
            return _jalterioMSCapiObj.StoreImportCert(Base64Cert, ExistenceReplaced);
        }

        /// <summary>
        /// The store opened here is the one the following FindCtxByCertDERHex and DelCert2 calls
        /// work on, so call this first.
        /// </summary>
        public bool OpenStoreUser(string StoreName)
        {
            return _jalterioMSCapiObj.OpenStoreUser(StoreName);
        }

        public bool FindCtxByCertDERHex(string HexCertDER)
        {
            // Selects the context that later calls act on; on false, GetLastRV gives the reason.
            return _jalterioMSCapiObj.FindCtxByCertDERHex(HexCertDER);
        }
        
        public int GetLastRV()
        {
            // Holds the code from the most recent COM call on this instance only, so read it right
            // after the call that failed.
            return _jalterioMSCapiObj.GetLastRV();
        }

        /// <summary>
        /// The certificate is identified by issuer DER plus serial number, which are unique
        /// together.
        /// </summary>
        public int DelCert2(string HexIssuerDER, string HexCertSN)
        {
            return _jalterioMSCapiObj.DelCert2(HexIssuerDER, HexCertSN);
        }
    }
}
