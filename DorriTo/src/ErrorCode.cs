/*
 * Result codes grouped by hundreds: 1xx arguments, 2xx missing files or certificates, 3xx logging,
 * writing and elevation, 4xx certificate operations.
 */
namespace DorriTo
{
    public enum ErrorCode
    {
        // 一般錯誤
        Success = 0,
        InvalidArguments = 101,
        /// <summary>
        /// Unnumbered members count up from the one before, so this is 102 and the next is 103.
        /// </summary>
        InvalidStoreName,
        InvalidStoreLocation,

        // 檔案錯誤
        CertificateFileNotFound = 201,
        CertificateNotFound,

        // IO 錯誤
        FailedToInitializeLogger = 301,
        FailedToWriteCertificatePfx,
        FailedToRestartWithElevatedPrivileges,

        // 憑證操作錯誤
        FailedToCreateSelfSignedCertificate = 401,
        FailedToCreateCertificateAuthorityCertificate,
        FailedToIssueCertificate,
        FailedToImportCertificate,
        FailedToRemoveCertificate,

        // 未知錯誤
        UnknownError = 999
    }
}
