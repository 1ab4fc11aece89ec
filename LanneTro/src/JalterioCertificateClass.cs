namespace LanneTro
{
    /// <summary>
    /// Thin wrapper over the COM certificate object; each member forwards to it unchanged, so
    /// return codes and empty results come straight from the COM side.
    /// </summary>
    public class JalterioCertificateClass
    {
        /// <summary>
        /// The field initializer creates a COM object that the constructor then replaces, so each
        /// instance creates two COM objects and only the second one is kept.
        /// </summary>
        private JRSYSMSCRYPTOLib.jalterioCertificateClass _jCert = new JRSYSMSCRYPTOLib.jalterioCertificateClass();

        public JalterioCertificateClass()
        {
            // Initialize private object for processing Certificates
            _jCert = new JRSYSMSCRYPTOLib.jalterioCertificateClass();
        }

        /// <summary>
        /// Initialize the certificate object with a DER encoded certificate value
        /// </summary>
        /// <returns>0: Function succeeds
        ///          1024: Failed to get the specified DER encoded certificate value
        ///          1025: Not enough memory
        ///          1026: One or more of the input arguments is invalid
        ///          1027: Failed to export the OID of the specified content</returns>
        public int Init(string HexDerCertValue)
        {
            // Call this before any getter on the same instance; the getters read from the
            // certificate loaded here, and a nonzero code means nothing usable was loaded.
            return _jCert.Init(HexDerCertValue);
        }

        /// <summary>
        /// This Function returns the version of the specified certificate
        /// </summary>
        /// <returns>The version number could be 1, 2 or 3.  
        ///          Returns 0 when failed.</returns>
        public int GetCertVersion()
        {
            // A result of 0 means the call failed, not that the version is zero; valid versions
            // are 1 to 3.
            return _jCert.GetCertVersion();
        }

        /// <summary>
        /// Return the value of the not-before time of the certificate
        /// in a displayable format
        /// </summary>
        public string GetCertValidTime_NotBefore_Display()
        {
            return _jCert.GetCertValidTime_NotBefore_Display();
        }

        /// <summary>
        /// Return the value of the not-before time of the certificate
        /// in time_t
        /// </summary>
        public int GetCertValidTime_NotBefore_Timet()
        {
            // The time_t value is returned as a 32-bit int, so dates past early 2038 cannot be
            // represented.
            return _jCert.GetCertValidTime_NotBefore_Timet();
        }

        /// <summary>
        /// Return the value of the not-after time of the certificate
        /// in a displayable format
        /// </summary>
        public string GetCertValidTime_NotAfter_Display()
        {
            return _jCert.GetCertValidTime_NotAfter_Display();
        }

        /// <summary>
        /// Return the value of the not-after time of the certificate
        /// in time_t
        /// </summary>
        public int GetCertValidTime_NotAfter_Timet()
        {
            // Same 32-bit time_t limit as the not-before value; compare the two only when both
            // calls succeeded.
            return _jCert.GetCertValidTime_NotAfter_Timet();
        }

        /// <summary>
        /// Return the serial number of Certificate in Hex string
        /// </summary>
        public string GetCertSerialNumberHex()
        {
            return _jCert.GetCertSerialNumberHex();
        }

        /// <summary>
        /// Get Certificate Subject field (Zero Terminated) in Hex string
        /// </summary>
        public string GetCertSubjectUTF8StringHex()
        {
            return _jCert.GetCertSubjectUTF8StringHex();
        }

        /// <summary>
        /// Get Certificate Issuer Name field (Zero Terminated) in Hex string
        /// </summary>
        public string GetCertIssuerNameUTF8StringHex()
        {
            return _jCert.GetCertIssuerNameUTF8StringHex();
        }

        /// <summary>
        /// Returns a comma-separated string which consists
        /// of all the URLs (with "URL:" prefix) and RFC822 e-mail addresses 
        /// (with "EMAIL:" prefix) in the Subject Alternative Name extension
        /// </summary>
        public string GetCertSubjectAlternativeName()
        {
            return _jCert.GetCertSubjectAlternativeName();
        }

        public string GetCertIdentityNoL4()
        {
            return _jCert.GetCertIdentityNoL4();
        }

        public string GetCertUniqueIdHex()
        {
            return _jCert.GetCertUniqueIdHex();
        }

        public string GetCertCardHolderRankString()
        {
            return _jCert.GetCertCardHolderRankString();
        }

        public string GetCertUnifromOrganizationIDString()
        {
            return _jCert.GetCertUnifromOrganizationIDString();
        }

        public string GetCertKeyUsage()
        {
            return _jCert.GetCertKeyUsage();
        }

        /// <summary>
        /// Releases the COM side's certificate state; call Init again before using the getters
        /// after this.
        /// </summary>
        public void FinalizeCert()
        {
            _jCert.Finalize();
        }
    }
}
