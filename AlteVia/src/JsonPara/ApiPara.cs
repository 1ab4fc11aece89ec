using AlteVia.Server;
using Newtonsoft.Json;

namespace AlteVia.JsonPara
{
    /// <summary>
    /// One request of the WebSocket API and its answer: the client names the method in
    /// MethodSelect and fills the part of its family; the answer comes back in the same object.
    /// </summary>
    public class ApiPara
    {
        /// <summary>
        /// Stays empty when the client omits it, because Newtonsoft.Json keeps a property's initial
        /// value when the JSON doesn't name it.
        /// </summary>
        public string MethodSelect { get; set; } = string.Empty;
        /// <summary>
        /// The answer's outcome travels in IsError, RV and Message of the same object the request
        /// came in.
        /// </summary>
        public bool IsError { get; set; }
        public int RV { get; set; }
        public string Message { get; set; } = string.Empty;
        /// <summary>
        /// Signature and SignerCert start empty rather than null, so an answer that carries neither
        /// still serializes them as empty strings.
        /// </summary>
        public string Signature { get; set; } = string.Empty;
        public string SignerCert { get; set; } = string.Empty;
        /// <summary>
        /// The dialogs' theme colour, "#RRGGBB".
        /// </summary>
        public string DialogTheme { get; set; } = string.Empty;

        /// <summary>
        /// Set by the server for each request; building one resets the culture, so it is not read
        /// from the client.
        /// </summary>
        [JsonIgnore]
        public WsServerStartInfo ServerStartInfo { get; set; }

        /// <summary>
        /// Every family part starts as an empty object, so a handler can read its own part without
        /// a null check when the client sent only another family. A part sent as JSON null is still
        /// null.
        /// </summary>
        public ComMSCapiPara ComMSCapiPara { get; set; } = new ComMSCapiPara();
        public ComMSCspPara ComMSCspPara { get; set; } = new ComMSCspPara();
        public ComCryptoPara ComCryptoPara { get; set; } = new ComCryptoPara();
        public ComUtilsPara ComUtilsPara { get; set; } = new ComUtilsPara();
        public ComCertificatePara ComCertificatePara { get; set; } = new ComCertificatePara();
        public ComETokenPara ComETokenPara { get; set; } = new ComETokenPara();
        public ComMicroSDPara ComMicroSDPara { get; set; } = new ComMicroSDPara();
        public ComPKCS11Para ComPKCS11Para { get; set; } = new ComPKCS11Para();
        public BouncyCastlePara BouncyCastlePara { get; set; } = new BouncyCastlePara();
        public WsSessionPara WsSessionPara { get; set; } = new WsSessionPara();
    }

    /// <summary>
    /// A member the client leaves out reads null for text, 0 for numbers and false for flags. A
    /// handler therefore can't tell a sent 0 from a missing one; the same holds for every family
    /// part below.
    /// </summary>
    public class ComMSCapiPara
    {
        public string Base64Cert { get; set; }
        public string CN { get; set; }
        public string OU { get; set; }
        public int CertChosenPriorityCriteria { get; set; }
        public string Data2BEncHex { get; set; }
        public string Data2BSignHex { get; set; }
        public string Digest2BSignHex { get; set; }
        public int DigestAlgId { get; set; }
        public bool ExistenceReplaced { get; set; }
        public int Flag { get; set; }
        public string HexCertDER { get; set; }
        public string HexCertSN { get; set; }
        public string HexIssuerDER { get; set; }
        public string HexLicenseCode { get; set; }
        public string HexPfx { get; set; }
        public string HexSerialNum { get; set; }
        public bool IsCertChainNeeded { get; set; }
        public bool IsContentDetached { get; set; }
        public bool IsFileDialogShown { get; set; }
        public string IssuerName { get; set; }
        public string KeyUsage { get; set; }
        public string LicenseId { get; set; }
        public string NotAfter { get; set; }
        public string NotBefore { get; set; }
        public string P7EnvDataHex { get; set; }
        public string PfxPassword { get; set; }
        public string StoreName { get; set; }
        public string SubjectCN { get; set; }
        public string SubjectName { get; set; }
        public string ValueType { get; set; }
    }

    public class ComMSCspPara
    {
        public string Base64Cert { get; set; }
        public bool CheckContainerExistence { get; set; }
        public string ContainerName { get; set; }
        public int DigestAlgId { get; set; }
        public string HexPfx { get; set; }
        public int KeyFlag { get; set; }
        public int KeySize { get; set; }
        public int KeySpec { get; set; }
        public string PfxPassword { get; set; }
        public string ProviderName { get; set; }
        public int ProviderType { get; set; }
        public string SubjectDN { get; set; }
    }

    public class ComCryptoPara
    {
        public int DigestAlgId { get; set; }
        public string HexData { get; set; }
    }

    public class ComUtilsPara
    {
        public string Base64String { get; set; }
        public string HexCertValue { get; set; }
        public string HexString { get; set; }
        public int SKeyAlg { get; set; }
        public string UnicodeString { get; set; }
    }

    public class ComCertificatePara
    {
        public string HexDerCertValue { get; set; }
        public string CertVersion { get; set; }
        public string CertNotBefore_display { get; set; }
        public string CertNotBefore_timet { get; set; }
        public string CertNotAfter_display { get; set; }
        public string CertNotAfter_timet { get; set; }
        public string CertSerial { get; set; }
        public string CertSubject { get; set; }
        public string CertIssuer { get; set; }
        public string CertSubjectAlternativeName { get; set; }
        public string CertIdentityNoL4 { get; set; }
        public string CertKeyUsage { get; set; }
        public string CertUniformOID { get; set; }
        public string CertCardHolderRank { get; set; }
    }

    public class ComETokenPara
    {
        public int HistorySize { get; set; }
        public int Is { get; set; }
        public string Label { get; set; }
        public int MaxRepeat { get; set; }
        public int MinLen { get; set; }
        public string NewPIN { get; set; }
        public string P11DriverName { get; set; }
        public string PIN { get; set; }
        public string PINRule { get; set; }
        public string Response { get; set; }
        public string SOPIN { get; set; }
        public int SORetryCnt { get; set; }
        public bool ToBeChanged { get; set; }
        public string TokenName { get; set; }
        public string UserPIN { get; set; }
        public int UserRetryCnt { get; set; }
    }

    public class ComMicroSDPara
    {
        public string CertHex { get; set; }
        public string Data2BEncrypted { get; set; }
        public string Data2BSigned { get; set; }
        public int DigestAlgId { get; set; }
        public int EncAlgId { get; set; }
        public string HexEnvData { get; set; }
        public int KeySize { get; set; }
        public string NewPIN { get; set; }
        public string PIN { get; set; }
        public string SubjectAltName { get; set; }
        public string SubjectDN { get; set; }
    }

    public class ComPKCS11Para
    {
        public string CertLabel { get; set; }
        public string ContainerName { get; set; }
        public string Data2BEncrypted { get; set; }
        public string Data2BSigned { get; set; }
        public string Digest2BSignHex { get; set; }
        /// <summary>
        /// DigestAlg and DigestAlgId are two distinct members, and each binds only to the JSON name
        /// it carries.
        /// </summary>
        public int DigestAlg { get; set; }
        public int DigestAlgId { get; set; }
        public string HexCert { get; set; }
        public string HexEncPfx { get; set; }
        public string HexP7EnvelopedData { get; set; }
        public string HexPfx { get; set; }
        public string HexSN { get; set; }
        public int Index { get; set; }
        public bool IsCertChainNeeded { get; set; }
        public int IsSilent { get; set; }
        public string KeyLabel { get; set; }
        public int KeyLenInBits { get; set; }
        public int KeyUsage { get; set; }
        public string P11DriverName { get; set; }
        public string PIN { get; set; }
        public string PfxPassword { get; set; }
        public int SKeyAlg { get; set; }
        public string SessionLabel { get; set; }
        public string SubjectAltName { get; set; }
        public string SubjectDN { get; set; }
    }

    public class BouncyCastlePara
    {
        public string Data2BSigned { get; set; }
        public string Digest2BSignHex { get; set; }
        public int DigestAlgId { get; set; }
        public bool IsContentDetached { get; set; }
        public string PfxFilePath { get; set; }
        public string PfxPassword { get; set; }
        public bool UseLastSetting { get; set; }
    }

    public class WsSessionPara
    {
        /// <summary>
        /// Names the user session a bridge slave serves: domain/user#session.
        /// </summary>
        public string UserKey { get; set; }
    }
}
