namespace RalveTra
{
    /// <summary>
    /// The names of the WebSocket API methods a product may grant; only read by nameof.
    /// </summary>
    public static class COMLIB
    {
        /// <summary>
        /// Each value is its own member name through nameof, so renaming a member also changes the
        /// method name it holds. Spelling and case must stay exactly as the API methods are named.
        /// A product is granted a method by that exact text.
        /// </summary>
        public const string IsComRegister = nameof(IsComRegister), GetComVersion = nameof(GetComVersion), IsGCACardPresent = nameof(IsGCACardPresent),
            RsaSignedDataUseCn = nameof(RsaSignedDataUseCn), RsaSignedDataUseCnOu = nameof(RsaSignedDataUseCnOu), RsaSignedDataUseSn = nameof(RsaSignedDataUseSn),
            RsaSignedDataUserSelect = nameof(RsaSignedDataUserSelect), RsaSignedDataWithContentDigest = nameof(RsaSignedDataWithContentDigest),
            RsaEncrypt = nameof(RsaEncrypt), RsaDecrypt = nameof(RsaDecrypt), RsaEncryptFileByCert = nameof(RsaEncryptFileByCert),
            DigestData = nameof(DigestData), DigestFile = nameof(DigestFile), ExportCertToHex = nameof(ExportCertToHex), DecodeCertificate = nameof(DecodeCertificate),
            StoreExportPFX = nameof(StoreExportPFX), StoreImportPFX = nameof(StoreImportPFX), StoreImportCert = nameof(StoreImportCert),
            FindCtxByCertDERHex = nameof(FindCtxByCertDERHex), FindCertValue = nameof(FindCertValue), DeleteKeyAndCertCAPI = nameof(DeleteKeyAndCertCAPI),
            ContainerGenCSR = nameof(ContainerGenCSR), ContainerImportCert = nameof(ContainerImportCert),
            ContainerImportCertIntoSmartCard = nameof(ContainerImportCertIntoSmartCard), ContainerImportKeyPairAndCertFromPFX = nameof(ContainerImportKeyPairAndCertFromPFX),
            HexToBase64 = nameof(HexToBase64), Base64ToHex = nameof(Base64ToHex), UnicodeToHex = nameof(UnicodeToHex), HexToUnicode = nameof(HexToUnicode),
            RsaSignedDataFromPFX = nameof(RsaSignedDataFromPFX), RsaSignedDataFromPFXWithContentDigest = nameof(RsaSignedDataFromPFXWithContentDigest),
            RsaSignedDataP11 = nameof(RsaSignedDataP11), RsaSignedDataP11UserPin = nameof(RsaSignedDataP11UserPin), RsaSignedDataP11NetForm = nameof(RsaSignedDataP11NetForm),
            RsaSignedDataWithContentDigestP11 = nameof(RsaSignedDataWithContentDigestP11), RsaSignedDataWithContentDigestP11NetForm = nameof(RsaSignedDataWithContentDigestP11NetForm),
            RsaEncryptP11 = nameof(RsaEncryptP11), RsaDecryptP11 = nameof(RsaDecryptP11), RsaEncryptFileByP11 = nameof(RsaEncryptFileByP11),
            RsaDecryptFileByP11 = nameof(RsaDecryptFileByP11), ExportCertToHexP11 = nameof(ExportCertToHexP11), ExportAllCertToHexP11 = nameof(ExportAllCertToHexP11),
            GetTokenSnP11 = nameof(GetTokenSnP11), GetTokenInfoP11 = nameof(GetTokenInfoP11), GetAllTokenInfoP11 = nameof(GetAllTokenInfoP11),
            SelectSmartCardP11 = nameof(SelectSmartCardP11);
    }
}
