namespace LanneTro
{
    /// <summary>
    /// Thin wrapper over the COM digest object; failures are reported as an empty string, not as
    /// exceptions.
    /// </summary>
    public class JalterioCryptoClass
    {
        private JRSYSMSCRYPTOLib.jalterioCryptoClass _jalterioCryptoObj;

        public JalterioCryptoClass()
        {
            _jalterioCryptoObj = new JRSYSMSCRYPTOLib.jalterioCryptoClass();
        }

        /// <summary>
        /// Create a message digest using CryptoAPI for the specified message data.
        /// </summary>
        /// <param name="HexData">The data to be hashed (in hexadecimal format).</param>
        /// <param name="DigestAlgId">A value that specifies the algorithm used
        ///   to create the message digest.</param>
        /// <returns>A string containing the message digest (in hexadecimal format).
        ///   Returns "" if failed.</returns>
        public string DigestData(string HexData, int DigestAlgId)
        {
            // HexData must be hex text, not raw bytes, and the digest also comes back as hex.
            return _jalterioCryptoObj.DigestData(HexData, DigestAlgId);
        }

        /// <summary>
        /// Create a message digest using CryptoAPI for the specified message data.
        /// </summary>
        /// <param name="FilePath">The path to the file (to be hashed).</param>
        /// <param name="DigestAlgId">A value that specifies the algorithm used
        ///   to create the message digest.</param>
        /// <returns>A string containing the message digest (in hexadecimal format).
        ///   Returns "" if failed.</returns>
        public string DigestFile(string FilePath, int DigestAlgId)
        {
            // The file is read by the COM side; a missing or unreadable path also yields "".
            return _jalterioCryptoObj.DigestFile(FilePath, DigestAlgId);
        }
    }
}
