/*
 * Builds the list of RalveTra.COMLIB member names that BelderelSettings hands to LicenseInfo. Each
 * name comes from nameof, so it is the simple member name without namespace or class, for example
 * "RsaEncryptP11".
 */
using System;
using System.Collections.Generic;

namespace GalneLio
{
    class AccessPermission
    {
        /// <summary>
        /// Returns a new list on every call, so a caller that adds or removes entries changes only
        /// its own copy and never the result of later calls.
        /// </summary>
        public static List<String> GetPermissionList()
        {
            // Because nameof is checked at compile time, renaming or removing any of these COMLIB
            // members stops the build here instead of leaving a stale string in the list. A COMLIB
            // method that is not named here does not appear in the list.
            return new List<String>() {
                nameof(RalveTra.COMLIB.IsComRegister), nameof(RalveTra.COMLIB.GetComVersion),
                nameof(RalveTra.COMLIB.IsGCACardPresent),
                nameof(RalveTra.COMLIB.RsaSignedDataUseCn),
                nameof(RalveTra.COMLIB.RsaSignedDataUseCnOu),
                nameof(RalveTra.COMLIB.RsaSignedDataUseSn),
                nameof(RalveTra.COMLIB.RsaSignedDataUserSelect),
                nameof(RalveTra.COMLIB.RsaSignedDataWithContentDigest),
                nameof(RalveTra.COMLIB.RsaEncrypt),
                nameof(RalveTra.COMLIB.RsaDecrypt),
                nameof(RalveTra.COMLIB.RsaEncryptFileByCert),
                nameof(RalveTra.COMLIB.DigestData),
                nameof(RalveTra.COMLIB.DigestFile),
                nameof(RalveTra.COMLIB.ExportCertToHex),
                nameof(RalveTra.COMLIB.DecodeCertificate),
                nameof(RalveTra.COMLIB.StoreExportPFX),
                nameof(RalveTra.COMLIB.StoreImportPFX),
                nameof(RalveTra.COMLIB.StoreImportCert),
                nameof(RalveTra.COMLIB.FindCtxByCertDERHex),
                nameof(RalveTra.COMLIB.FindCertValue),
                nameof(RalveTra.COMLIB.DeleteKeyAndCertCAPI),
                nameof(RalveTra.COMLIB.ContainerGenCSR),
                nameof(RalveTra.COMLIB.ContainerImportCert),
                nameof(RalveTra.COMLIB.ContainerImportCertIntoSmartCard),
                nameof(RalveTra.COMLIB.ContainerImportKeyPairAndCertFromPFX),
                nameof(RalveTra.COMLIB.HexToBase64),
                nameof(RalveTra.COMLIB.Base64ToHex),
                nameof(RalveTra.COMLIB.UnicodeToHex),
                nameof(RalveTra.COMLIB.HexToUnicode),
                nameof(RalveTra.COMLIB.RsaSignedDataFromPFX),
                nameof(RalveTra.COMLIB.RsaSignedDataFromPFXWithContentDigest),
                nameof(RalveTra.COMLIB.RsaSignedDataP11),
                nameof(RalveTra.COMLIB.RsaSignedDataP11UserPin),
                nameof(RalveTra.COMLIB.RsaSignedDataP11NetForm),
                nameof(RalveTra.COMLIB.RsaSignedDataWithContentDigestP11),
                nameof(RalveTra.COMLIB.RsaSignedDataWithContentDigestP11NetForm),
                nameof(RalveTra.COMLIB.RsaEncryptP11),
                nameof(RalveTra.COMLIB.RsaDecryptP11),
                nameof(RalveTra.COMLIB.RsaEncryptFileByP11),
                nameof(RalveTra.COMLIB.RsaDecryptFileByP11),
                nameof(RalveTra.COMLIB.ExportCertToHexP11),
                nameof(RalveTra.COMLIB.ExportAllCertToHexP11),
                nameof(RalveTra.COMLIB.GetTokenSnP11),
                nameof(RalveTra.COMLIB.GetTokenInfoP11),
                nameof(RalveTra.COMLIB.GetAllTokenInfoP11),
                nameof(RalveTra.COMLIB.SelectSmartCardP11)
            };
        }
    }
}
