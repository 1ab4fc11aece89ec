/*
 * Exposes smart-card, certificate-store, signing, encryption, digest and encoding operations as
 * static methods. Each takes a JsonPara.ApiPara request, reads the sub-parameter object it needs,
 * calls one of six wrapper objects held in static fields, and writes the outcome back into the
 * same ApiPara, which it returns. Success puts the result string in Message; failure sets IsError,
 * RV and a message made from a localized resource key plus ApiCommon.GetWinErrorMsg(RV). A method
 * detects failure by a nonzero return code, a nonzero GetLastRV read straight after the call, an
 * empty result, or a caught exception mapped to a fixed code. Some operations first ask the user
 * for a file, a folder or a PFX password through dialogs.
 */
using AlteVia.Forms;
using LanneTro;
using FenroBex;
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace AlteVia.Api
{
    /// <summary>
    /// Every method changes and returns the clientPara instance it was given, so fields the caller
    /// set before the call that a method does not write stay in the response unchanged.
    /// </summary>
    public static class ApiMS
    {
        /// <summary>
        /// 將COM的語系設為和Client一樣
        /// </summary>
        /// <param name="Language">Chinese:1028,default,English:1033</param>
        internal static void SetLanguage(int Language)
        {
            // The language ID is passed to the MSCapi wrapper as is, with no check of the value
            // and no result reported. It acts on whichever instance _jalterioMSCapiObj holds at
            // that moment.
            _jalterioMSCapiObj.SetLangID(Language);
        }

        /// <summary>
        /// IsComRegister 取得COM版本
        /// </summary>
        /// <param name="clientPara"></param>
        /// <returns></returns>
        internal static JsonPara.ApiPara IsComRegister(JsonPara.ApiPara clientPara)
        {
            // Registration is reported the same way as the version: a non-empty version string in
            // Message means the component answered, and the error path of GetComVersion applies
            // otherwise.
            return GetComVersion(clientPara);
        }

        /// <summary>
        /// GetComVersion 取得COM版本
        /// </summary>
        /// <param name="clientPara"></param>
        /// <returns></returns>
        public static JsonPara.ApiPara GetComVersion(JsonPara.ApiPara clientPara)
        {
            // A null or empty version string is the only failure signal here. Nothing catches
            // exceptions, so a throw from the wrapper reaches the caller instead of becoming an
            // error response.
            var ver = _jalterioUtilObj.GetVersionInfo();
            if (!string.IsNullOrEmpty(ver))
            {
                // On success only Message is written; IsError and RV keep the values the caller
                // sent.
                clientPara.Message = ver;
            }
            else
            {
                clientPara.IsError = true;
                clientPara.RV = -1;
                clientPara.Message = Common.Helper.GetLocalMsg("ERROR_GetComVersion");
            }

            return clientPara;
        }

        /// <summary>
        /// SetLicense : 設定license值
        /// </summary>
        /// <param name="clientPara"></param>
        /// <returns></returns>
        internal static JsonPara.ApiPara SetLicense(JsonPara.ApiPara clientPara)
        {
            JsonPara.ComMSCapiPara para = clientPara.ComMSCapiPara;
            // The license ID and hex license code go to the utils wrapper unchanged, and a return
            // value of 0 means success.
            int rv = _jalterioUtilObj.SetLicense(para.LicenseId, para.HexLicenseCode);
            // On success Message is left as the caller sent it, because no success text is set.
            if (rv != 0)
            {
                clientPara.IsError = true;
                clientPara.RV = rv;
                clientPara.Message = Common.Helper.GetLocalMsg("ERROR_SetLicense");
            }

            return clientPara;
        }

        /// <summary>
        /// IsGCACardPresent : 是否為GCA的卡
        /// </summary>
        /// <param name="clientPara"></param>
        /// <returns></returns>
        internal static JsonPara.ApiPara IsGCACardPresent(JsonPara.ApiPara clientPara)
        {
            // The answer is a plain bool, with no error code from the wrapper, so the failure
            // branch below has to supply its own fixed RV.
            bool ret = _jalterioSmartCardObj.IsGCACardPresent();
            if (ret)
            {
                // bool.ToString gives "True" here, so a present card is reported as the text
                // "True" in Message.
                clientPara.Message = ret.ToString();
            }
            else
            {
                clientPara.IsError = true;
                clientPara.RV = 1168;
                // The message joins the localized text and the Windows error text for the same
                // fixed code that is stored in RV, separated by a space.
                clientPara.Message = string.Format("{0} {1}", Common.Helper.GetLocalMsg("ERROR_IsGCACardPresent"), ApiCommon.GetWinErrorMsg(1168));
            }

            return clientPara;
        }


        /// <summary>
        /// GetGCACardInfo : 取得GCA相關資訊
        /// </summary>
        /// <param name="clientPara"></param>
        /// <returns></returns>
        public static JsonPara.ApiPara GetGCACardInfo(JsonPara.ApiPara clientPara)
        {
            // Presence is checked first, so no serial number or reader list is read when the check
            // fails; the failure response is the same one IsGCACardPresent produces.
            if (_jalterioSmartCardObj.IsGCACardPresent())
            {
                string serialNumber = _jalterioSmartCardObj.GetMoicaSmartCardID();
                // Reader entries come as one newline-separated string. For example "R1\r\nR2\n" is
                // trimmed to "R1\r\nR2", split on '\n' into "R1\r" and "R2", and each piece is
                // trimmed below to "R1" and "R2".
                string[] readerArray = _jalterioSmartCardObj.ListSmartCardReaderWithStatus().Trim().Split('\n');
                for (int idx = 0; idx < readerArray.Length; idx++)
                {
                    readerArray[idx] = readerArray[idx].Trim();
                }
                // The response is the card serial followed by each reader entry, all separated by
                // semicolons, for example "SN;R1;R2". The serial is always the first field.
                clientPara.Message = string.Format("{0};{1}", serialNumber, string.Join(";", readerArray));
            }
            else
            {
                clientPara.IsError = true;
                clientPara.RV = 1168;
                clientPara.Message = string.Format("{0} {1}", Common.Helper.GetLocalMsg("ERROR_IsGCACardPresent"), ApiCommon.GetWinErrorMsg(1168));
            }

            return clientPara;
        }

        /// <summary>
        /// RsaSignedData : RSA 簽章
        /// </summary>
        /// <param name="clientPara"></param>
        /// <returns></returns>
        internal static JsonPara.ApiPara RsaSignedData(JsonPara.ApiPara clientPara)
        {
            JsonPara.ComMSCapiPara para = clientPara.ComMSCapiPara;
            // Every certificate-selection field is passed at once (CN, OU, serial, issuer and the
            // priority criteria), together with digest algorithm, hex data and the
            // detached-content flag. Data2BSignHex is passed as received, unlike
            // RsaSignedDataUserSelect, which converts its input to hex first.
            string p7SignedData = _jalterioMSCapiObj.RSAP7SignExByCN2Hex(para.CN, para.OU, para.HexSerialNum, para.IssuerName, para.DigestAlgId, para.Data2BSignHex, para.IsContentDetached, para.CertChosenPriorityCriteria);

            // The COM signing call reports failure through GetLastRV, not through its return
            // value. That is why the result string p7SignedData is used only after rv has been checked.
            int rv = _jalterioMSCapiObj.GetLastRV();
            if (rv != 0)
            {
                clientPara.IsError = true;
                clientPara.RV = rv;
                clientPara.Message = string.Format("{0} {1}", Common.Helper.GetLocalMsg("ERROR_RsaSignedDataUseCnOu"), ApiCommon.GetWinErrorMsg(rv));
            }
            else
            {
                // Message gets the full hex CMS signed data. Signature and SignerCert are
                // extracted from that same string by the utils wrapper, so all three fields
                // describe one signing result.
                clientPara.Message = p7SignedData;
                clientPara.Signature = _jalterioUtilObj.DecodeCMSSignedDataGetSignature(p7SignedData);
                clientPara.SignerCert = _jalterioUtilObj.DecodeCMSSignedDataGetCert(p7SignedData);
            }

            return clientPara;
        }

        /// <summary>
        ///  依憑證的CN進行簽章 "RsaSignedData"
        /// </summary>
        [Obsolete("Use 'RsaSignedData' instead", false)]
        internal static JsonPara.ApiPara RsaSignedDataUseCn(JsonPara.ApiPara clientPara)
        {
            // The three obsolete variants ignore the kind of identification their names refer to
            // and forward the whole request. The ComMSCapiPara fields alone decide which
            // certificate is used.
            return RsaSignedData(clientPara);
        }

        /// <summary>
        /// 依憑證的CN、OU進行簽章 "RsaSignedData"
        /// </summary>
        [Obsolete("Use 'RsaSignedData' instead", false)]
        internal static JsonPara.ApiPara RsaSignedDataUseCnOu(JsonPara.ApiPara clientPara)
        {
            return RsaSignedData(clientPara);
        }

        /// <summary>
        /// 依憑證的SerialNumber、IssuerName進行簽章 "RsaSignedData"
        /// </summary>
        [Obsolete("Use 'RsaSignedData' instead", false)]
        internal static JsonPara.ApiPara RsaSignedDataUseSn(JsonPara.ApiPara clientPara)
        {
            return RsaSignedData(clientPara);
        }

        /// <summary>
        /// RsaSignedDataUserSelect : 使用者選擇要使用的憑證進行簽章
        /// </summary>
        /// <param name="clientPara"></param>
        /// <returns></returns>
        internal static JsonPara.ApiPara RsaSignedDataUserSelect(JsonPara.ApiPara clientPara)
        {
            // A new JalterioMSCapiClass replaces the shared static instance before signing. Every
            // later call from any method in this class uses this new object, not the one created
            // in the field initialiser.
            _jalterioMSCapiObj = new JalterioMSCapiClass();
            // Only ComMSCapiPara is read; the certificate is picked by the user through the
            // wrapper's chooser, not from request fields.
            JsonPara.ComMSCapiPara para = clientPara.ComMSCapiPara;
            // Data2BSignHex is treated as text and converted with UnicodeToHexString before
            // signing, and the bool IsCertChainNeeded becomes 1 or 0 for the wrapper. The error
            // check below reads GetLastRV from the new instance created just above.
            string p7SignedData = _jalterioMSCapiObj.RSAP7SignChooseKeyHexWithCertChain(_jalterioUtilObj.UnicodeToHexString(para.Data2BSignHex), para.IsCertChainNeeded ? 1 : 0);

            int rv = _jalterioMSCapiObj.GetLastRV();
            if (rv != 0)
            {
                clientPara.IsError = true;
                clientPara.RV = rv;
                clientPara.Message = string.Format("{0} {1}", Common.Helper.GetLocalMsg("ERROR_RsaSignedDataUserSelect"), ApiCommon.GetWinErrorMsg(rv));
            }
            else
            {
                // As in RsaSignedData, the signature and signer certificate are decoded from the
                // returned CMS string rather than read from the wrapper's state.
                clientPara.Message = p7SignedData;
                clientPara.Signature = _jalterioUtilObj.DecodeCMSSignedDataGetSignature(p7SignedData);
                clientPara.SignerCert = _jalterioUtilObj.DecodeCMSSignedDataGetCert(p7SignedData);
            }

            return clientPara;
        }

        /// <summary>
        /// RsaSignedDataWithContentDigest : 使用者選擇要使用的憑證，對雜湊數位摘要進行簽章
        /// </summary>
        /// <param name="clientPara"></param>
        /// <returns></returns>
        internal static JsonPara.ApiPara RsaSignedDataWithContentDigest(JsonPara.ApiPara clientPara)
        {
            // Starts empty because one of the two branches below always assigns it before use.
            string p7SignedData = string.Empty;
            JsonPara.ComMSCapiPara para = clientPara.ComMSCapiPara;
            // An empty or null HexCertSN selects the chooser call without a serial. Any other
            // value is passed to the second variant together with the digest algorithm and the hex
            // digest to be signed.
            if (string.IsNullOrEmpty(para.HexCertSN))
            {
                p7SignedData = _jalterioMSCapiObj.RSAP7SignDigestExChooseKeyHex(para.DigestAlgId, para.Digest2BSignHex);
            }
            else
            {
                p7SignedData = _jalterioMSCapiObj.RSAP7SignDigestExChooseKeyHex2(para.HexCertSN, para.DigestAlgId, para.Digest2BSignHex);
            }

            // Both variants report failure only through GetLastRV, so one check covers either
            // branch.
            int rv = _jalterioMSCapiObj.GetLastRV();
            if (rv != 0)
            {
                clientPara.IsError = true;
                clientPara.RV = rv;
                clientPara.Message = string.Format("{0} {1}", Common.Helper.GetLocalMsg("ERROR_RsaSignedDataWithContentDigest"), ApiCommon.GetWinErrorMsg(rv));
            }
            else
            {
                clientPara.Message = p7SignedData;
                clientPara.Signature = _jalterioUtilObj.DecodeCMSSignedDataGetSignature(p7SignedData);
                // Unlike the other signing methods, SignerCert here comes from the wrapper's
                // GetSigningCertHex after the call, while Signature is still decoded from the
                // returned CMS data.
                clientPara.SignerCert = _jalterioMSCapiObj.GetSigningCertHex();
            }

            return clientPara;
        }

        /// <summary>
        /// RsaEncrypt : 使用RSA加密格式
        /// </summary>
        /// <param name="clientPara"></param>
        /// <returns></returns>
        internal static JsonPara.ApiPara RsaEncrypt(JsonPara.ApiPara clientPara)
        {
            JsonPara.ComMSCapiPara para = clientPara.ComMSCapiPara;
            // Data2BEncHex is treated as text and turned into hex before encryption. The recipient
            // certificate is chosen through the wrapper, and the hex enveloped data is the result.
            string p7EnvelopedData = _jalterioMSCapiObj.RSAP7EncryptChooseKeyHex(_jalterioUtilObj.UnicodeToHexString(para.Data2BEncHex));

            int rv = _jalterioMSCapiObj.GetLastRV();
            if (rv != 0)
            {
                clientPara.IsError = true;
                clientPara.RV = rv;
                clientPara.Message = string.Format("{0} {1}", Common.Helper.GetLocalMsg("ERROR_RsaEncrypt"), ApiCommon.GetWinErrorMsg(rv));
            }
            else
            {
                clientPara.Message = p7EnvelopedData;
            }

            return clientPara;
        }

        /// <summary>
        /// RsaDecrypt : 使用RSA解密格式
        /// </summary>
        /// <param name="clientPara"></param>
        /// <returns></returns>
        internal static JsonPara.ApiPara RsaDecrypt(JsonPara.ApiPara clientPara)
        {
            JsonPara.ComMSCapiPara para = clientPara.ComMSCapiPara;
            // P7EnvDataHex is passed unchanged; the wrapper returns the plaintext as hex.
            string decryptedHex = _jalterioMSCapiObj.RSAP7DecryptHex(para.P7EnvDataHex);

            int rv = _jalterioMSCapiObj.GetLastRV();
            if (rv != 0)
            {
                clientPara.IsError = true;
                clientPara.RV = rv;
                clientPara.Message = string.Format("{0} {1}", Common.Helper.GetLocalMsg("ERROR_RsaDecrypt"), ApiCommon.GetWinErrorMsg(rv));
            }
            else
            {
                // The decrypted hex is turned back into text, which reverses the
                // UnicodeToHexString step in RsaEncrypt, so text encrypted there comes back as the
                // same text here.
                clientPara.Message = _jalterioUtilObj.HexStringToUnicode(decryptedHex);
            }

            return clientPara;
        }

        /// <summary>
        /// RsaEncryptFileByCert : 依檔案進行RSA加密
        /// </summary>
        /// <param name="clientPara"></param>
        /// <returns></returns>
        internal static JsonPara.ApiPara RsaEncryptFileByCert(JsonPara.ApiPara clientPara)
        {
            JsonPara.ComUtilsPara para = clientPara.ComUtilsPara;
            //1.取得檔案路徑
            var filename = ApiCommon.GetFilePathName("All Files(*.*)|*.*");
            // A cancelled or empty file choice ends the call with the fixed code 13 before any
            // folder dialog is shown or any file is touched.
            if (string.IsNullOrEmpty(filename))
            {
                clientPara.IsError = true;
                clientPara.RV = 13;
                clientPara.Message = string.Format("{0} {1}", Common.Helper.GetLocalMsg("ERROR_GetFilePathName"), ApiCommon.GetWinErrorMsg(13));
                return clientPara;
            }
            //2.取得保存檔案路徑
            string filepath = ApiCommon.GetSaveForderPathName();
            // The folder choice is checked the same way; returning here means nothing has been
            // encrypted or written.
            if (string.IsNullOrEmpty(filepath))
            {
                clientPara.IsError = true;
                clientPara.RV = 13;
                clientPara.Message = string.Format("{0} {1}", Common.Helper.GetLocalMsg("ERROR_GetSaveForderPathName"), ApiCommon.GetWinErrorMsg(13));
                return clientPara;
            }

            string filenameonly = Path.GetFileName(filename);
            // The output keeps the source file name and adds ".p7e" inside the chosen folder, for
            // example source "C:\in\report.pdf" and folder "D:\out" give "D:\out\report.pdf.p7e".
            filepath = Path.Combine(filepath, filenameonly + ".p7e");
            int rv = 0;
            try
            {
                // SKeyAlg values 0 to 3 each pick an algorithm ID for the wrapper. Any other value
                // keeps the starting ID, which is the same as case 1.
                int encAlgId = 419;
                switch (para.SKeyAlg)
                {
                    case 0:
                        encAlgId = 44;
                        break;
                    case 1:
                        encAlgId = 419;
                        break;
                    case 2:
                        encAlgId = 423;
                        break;
                    case 3:
                        encAlgId = 427;
                        break;
                }

                // The wrapper reads the source file and writes the enveloped output to filepath
                // using the hex certificate in HexCertValue. A return of 0 is success.
                rv = _jalterioUtilObj.EncodeCMSEnvelopedDataByCert_FileToFile(encAlgId, filename, filepath, para.HexCertValue);
            }
            catch
            {
                // Any exception becomes code 13, the same RV a cancelled dialog gives; only the
                // localized message key tells the two apart.
                rv = 13;
            }

            if (rv != 0)
            {
                clientPara.IsError = true;
                clientPara.RV = rv;
                clientPara.Message = string.Format("{0} {1}", Common.Helper.GetLocalMsg("ERROR_RsaEncryptFileByCert"), ApiCommon.GetWinErrorMsg(rv));
            }
            else
            {
                clientPara.Message = Common.Helper.GetLocalMsg("EXE_Success");
            }

            return clientPara;
        }

        /// <summary>
        /// DigestData : 雜湊數位摘取
        /// </summary>
        /// <param name="clientPara"></param>
        /// <returns></returns>
        internal static JsonPara.ApiPara DigestData(JsonPara.ApiPara clientPara)
        {
            JsonPara.ComCryptoPara para = clientPara.ComCryptoPara;
            try
            {
                // The digest string from the wrapper becomes Message directly. No return code is
                // checked, so only an exception counts as failure.
                clientPara.Message = _jalterioCryptoObj.DigestData(para.HexData, para.DigestAlgId);
            }
            catch (Exception ex)
            {
                var errmsg = Common.Helper.GetLocalMsg("ERROR_DigestData");
                clientPara.IsError = true;
                clientPara.RV = -1;
                clientPara.Message = string.Format("{0} {1}", errmsg, ApiCommon.GetWinErrorMsg(-1));
                // The error is logged with the exception, while the client receives only the
                // localized text and the generic code -1.
                Logger.Printer(errmsg, ex, typeof(ApiMS), "DigestData").ToError();
                return clientPara;
            }

            return clientPara;
        }

        /// <summary>
        /// DigestFile : 檔案雜湊數位摘取
        /// </summary>
        /// <param name="clientPara"></param>
        /// <returns></returns>
        internal static JsonPara.ApiPara DigestFile(JsonPara.ApiPara clientPara)
        {
            JsonPara.ComCryptoPara para = clientPara.ComCryptoPara;
            try
            {
                // The file comes from a dialog, not from the request; only DigestAlgId is read
                // from ComCryptoPara.
                var filename = ApiCommon.GetFilePathName("All Files(*.*)|*.*");
                if (!string.IsNullOrEmpty(filename))
                    clientPara.Message = _jalterioCryptoObj.DigestFile(filename, para.DigestAlgId);
                else
                {
                    // A cancelled dialog sets IsError and a message carrying the text for code -1,
                    // but RV keeps the value the caller sent, while the exception path below sets
                    // RV to -1.
                    clientPara.IsError = true;
                    clientPara.Message = string.Format("{0},{1}", Common.Helper.GetLocalMsg("Error"), ApiCommon.GetWinErrorMsg(-1));
                }
            }
            catch (Exception ex)
            {
                var errmsg = Common.Helper.GetLocalMsg("ERROR_DigestFile");
                clientPara.IsError = true;
                clientPara.RV = -1;
                clientPara.Message = string.Format("{0} {1}", errmsg, ApiCommon.GetWinErrorMsg(-1));
                Logger.Printer(errmsg, ex, typeof(ApiMS), "DigestFile").ToError();
                return clientPara;
            }

            return clientPara;
        }

        /// <summary>
        /// ExportCertToHex : 將憑證匯出為Hex格式
        /// </summary>
        /// <param name="clientPara"></param>
        /// <returns></returns>
        internal static JsonPara.ApiPara ExportCertToHex(JsonPara.ApiPara clientPara)
        {
            try
            {
                // Whatever string the wrapper returns becomes Message; only an exception is
                // treated as failure.
                clientPara.Message = _jalterioMSCapiObj.CertValueExport(0);
            }
            catch (Exception ex)
            {
                var errmsg = Common.Helper.GetLocalMsg("ERROR_ExportCertToHex");
                clientPara.IsError = true;
                clientPara.RV = -1;
                clientPara.Message = string.Format("{0} {1}", errmsg, ApiCommon.GetWinErrorMsg(-1));
                Logger.Printer(errmsg, ex, typeof(ApiMS), "ExportCertToHex").ToError();
                return clientPara;
            }

            return clientPara;
        }

        /// <summary>
        /// DecodeCertificate : 將憑證DER編碼解出來
        /// </summary>
        /// <param name="clientPara"></param>
        /// <returns></returns>
        internal static JsonPara.ApiPara DecodeCertificate(JsonPara.ApiPara clientPara)
        {
            try
            {
                // The shared certificate wrapper is loaded from the request's hex DER.
                // FinalizeCert in the finally block pairs with this call on both the success and
                // the failure path.
                _jalterioCertObj.Init(clientPara.ComCertificatePara.HexDerCertValue);
                // The code page is set before the subject and issuer names below are converted
                // from UTF-8 hex to text.
                _jalterioUtilObj.SetCodePage(65001); //---UTF 8

                #region --------憑證編碼常見資訊

                // Every field is written into the request's own ComCertificatePara. If a later
                // getter throws, the fields set before it stay filled in the response next to the
                // error.
                clientPara.ComCertificatePara.CertVersion = _jalterioCertObj.GetCertVersion().ToString();

                //[1]-生效時間
                clientPara.ComCertificatePara.CertNotBefore_display = _jalterioCertObj.GetCertValidTime_NotBefore_Display();
                // Each validity bound is stored twice: as the wrapper's display string and as its
                // numeric time value turned into a string.
                clientPara.ComCertificatePara.CertNotBefore_timet = _jalterioCertObj.GetCertValidTime_NotBefore_Timet().ToString();

                //[2]-失效時間
                clientPara.ComCertificatePara.CertNotAfter_display = _jalterioCertObj.GetCertValidTime_NotAfter_Display();
                clientPara.ComCertificatePara.CertNotAfter_timet = _jalterioCertObj.GetCertValidTime_NotAfter_Timet().ToString();

                //[3]-序號
                clientPara.ComCertificatePara.CertSerial = _jalterioCertObj.GetCertSerialNumberHex();

                //[4]-主體名稱
                clientPara.ComCertificatePara.CertSubject = _jalterioUtilObj.HexStringToUnicode(_jalterioCertObj.GetCertSubjectUTF8StringHex());

                //[5]-簽發名稱
                clientPara.ComCertificatePara.CertIssuer = _jalterioUtilObj.HexStringToUnicode(_jalterioCertObj.GetCertIssuerNameUTF8StringHex());

                //[6]-替代名稱
                clientPara.ComCertificatePara.CertSubjectAlternativeName = _jalterioCertObj.GetCertSubjectAlternativeName();

                //[7]-身分識別碼
                clientPara.ComCertificatePara.CertIdentityNoL4 = _jalterioCertObj.GetCertIdentityNoL4();

                //[8]-Key Usage
                clientPara.ComCertificatePara.CertKeyUsage = _jalterioCertObj.GetCertKeyUsage();

                //[9]-統一編號
                clientPara.ComCertificatePara.CertUniformOID = _jalterioCertObj.GetCertUnifromOrganizationIDString();

                //[10]-持卡人等級
                clientPara.ComCertificatePara.CertCardHolderRank = _jalterioCertObj.GetCertCardHolderRankString();

                #endregion

                // RV is set to 0 on success here, unlike most methods, which leave it as the
                // caller sent it.
                clientPara.RV = 0;
                clientPara.Message = Common.Helper.GetLocalMsg("EXE_Success");
            }
            catch (Exception ex)
            {
                var errmsg = Common.Helper.GetLocalMsg("ERROR_DecodeCertificate");
                clientPara.IsError = true;
                clientPara.RV = -1;
                clientPara.Message = string.Format("{0} {1}", Common.Helper.GetLocalMsg("ERROR_DecodeCertificate"), ApiCommon.GetWinErrorMsg(-1));
                Logger.Printer(errmsg, ex, typeof(ApiMS), "DecodeCertificate").ToError();
            }
            finally
            {
                _jalterioCertObj.FinalizeCert();
            }

            return clientPara;
        }

        /// <summary>
        /// StoreExportPFX : 將憑證匯出為PFX格式
        /// </summary>
        /// <param name="clientPara"></param>
        /// <returns></returns>
        internal static JsonPara.ApiPara StoreExportPFX(JsonPara.ApiPara clientPara)
        {
            // The destination folder is chosen before any request field is read. Cancelling
            // returns code 13 without calling the wrapper.
            string path = ApiCommon.GetSaveForderPathName();
            if (string.IsNullOrEmpty(path))
            {
                clientPara.IsError = true;
                clientPara.RV = 13;
                clientPara.Message = string.Format("{0} {1}", Common.Helper.GetLocalMsg("ERROR_GetSaveForderPathName"), ApiCommon.GetWinErrorMsg(13));
                return clientPara;
            }

            int rv = 0;

            JsonPara.ComMSCapiPara para = clientPara.ComMSCapiPara;
            try
            {
                // The certificate is identified by serial number and subject CN, and the wrapper
                // exports it with the given password into the chosen folder. IsFileDialogShown is
                // passed through unchanged.
                rv = _jalterioMSCapiObj.StoreExportPFX(para.HexSerialNum, para.SubjectCN, para.PfxPassword, path, para.IsFileDialogShown);
            }
            catch
            {
                rv = 13;
            }
            if (rv != 0)
            {
                clientPara.IsError = true;
                clientPara.RV = rv;
                clientPara.Message = string.Format("{0} {1}", Common.Helper.GetLocalMsg("ERROR_StoreExportPFX"), ApiCommon.GetWinErrorMsg(rv));
            }
            else
            {
                clientPara.Message = Common.Helper.GetLocalMsg("EXE_Success");
            }

            return clientPara;
        }

        /// <summary>
        /// StoreImportPFX : 將PFX格式的憑證放入系統憑證庫
        /// </summary>
        /// <param name="clientPara"></param>
        /// <returns></returns>
        internal static JsonPara.ApiPara StoreImportPFX(JsonPara.ApiPara clientPara)
        {
            JsonPara.ComMSCapiPara para = clientPara.ComMSCapiPara;
            // A non-empty HexPfx means the PFX bytes came with the request. Otherwise the user
            // picks a .pfx file and enters the password in a dialog.
            if (!string.IsNullOrEmpty(para.HexPfx))
            {
                //智慧卡安裝
                var arrPfx = _jalterioUtilObj.HexStringToBinary(para.HexPfx);
                //檔案存取路徑
                string tmpPfxPath = Path.Combine(Path.GetTempPath(), "temp.pfx");
                // Any leftover temp.pfx from an earlier call is removed so the new bytes are not
                // mixed with old content.
                if (File.Exists(tmpPfxPath))
                {
                    File.Delete(tmpPfxPath);
                }
                // BinaryWriter.Write(byte[]) writes the raw bytes, so the UTF-8 encoding given
                // here does not change the PFX content.
                using (BinaryWriter br = new BinaryWriter(new FileStream(tmpPfxPath, FileMode.Create), Encoding.UTF8))
                {
                    br.Write(arrPfx);
                }
                int ret = 0;
                try
                {
                    // In this branch the password comes from the request, and Flag is passed to
                    // the wrapper unchanged.
                    ret = _jalterioMSCapiObj.StoreImportPFX(tmpPfxPath, para.PfxPassword, para.Flag);
                }
                catch
                {
                    ret = 13;
                }
                if (ret != 0)
                {
                    clientPara.IsError = true;
                    clientPara.RV = ret;
                    clientPara.Message = string.Format("{0} {1}", Common.Helper.GetLocalMsg("ERROR_StoreImportPFX"), ApiCommon.GetWinErrorMsg(ret));
                }
                else
                {
                    clientPara.Message = Common.Helper.GetLocalMsg("EXE_Success");
                }

                // The temp file is deleted after the import attempt whether it succeeded or not.
                if (File.Exists(tmpPfxPath))
                {
                    File.Delete(tmpPfxPath);
                }
            }
            else
            {
                //非智慧卡安裝
                var filename = ApiCommon.GetFilePathName("PFX憑證|*.pfx");
                if (string.IsNullOrEmpty(filename))
                {
                    clientPara.IsError = true;
                    clientPara.RV = 13;
                    clientPara.Message = string.Format("{0} {1}", Common.Helper.GetLocalMsg("ERROR_GetFilePathName"), ApiCommon.GetWinErrorMsg(13));
                    return clientPara;
                }

                int rv = 0;
                // Drives the retry loop below: it is true only after an import attempt returned
                // code 86. It is also passed to the form so the form can show that the previous
                // password failed.
                bool isPwdError = false;

                FormPassword frmPwd = null;
                DialogResult dr = DialogResult.Cancel;

                do
                {
                    // The form is created and shown on a separate thread. frmPwd and dr are
                    // captured by the lambda, and Join makes the call block until the dialog
                    // closes, so both are set before they are read.
                    var t = new Thread(() =>
                    {
                        frmPwd = new FormPassword(clientPara.ServerStartInfo.Product.ProductAuthirizedDescription)
                        {
                            Title = "PFX",
                            IsPwdError = isPwdError,
                            DialogTopMost = true,
                            ThemeColor = Common.Helper.HexToColor(clientPara.DialogTheme)
                        };
                        dr = frmPwd.ShowDialog();

                    });
                    t.Start();
                    t.Join();
                    if (dr == DialogResult.OK)
                    {
                        try
                        {
                            rv = _jalterioMSCapiObj.StoreImportPFX(filename, frmPwd.Password, para.Flag);
                        }
                        catch (Exception)
                        {
                            rv = 13;
                        }

                        // Only return code 86 makes the loop ask again. Success or any other code
                        // ends the loop with that code. For example: a first attempt returns 86
                        // and the dialog reopens, then a second attempt returns 0 and the method
                        // reports success.
                        isPwdError = (rv == 86);
                    }
                    else
                    {
                        // Closing the dialog without OK sets the fixed code 1223 and ends the
                        // loop.
                        rv = 1223;
                        isPwdError = false;
                    }

                    if (t.IsAlive)
                    {
                        t.Abort();
                    }
                } while (isPwdError);

                if (rv != 0)
                {
                    clientPara.IsError = true;
                    clientPara.RV = rv;
                    clientPara.Message = string.Format("{0} {1}", Common.Helper.GetLocalMsg("ERROR_StoreImportPFX"), ApiCommon.GetWinErrorMsg(rv));
                }
                else
                {
                    clientPara.Message = Common.Helper.GetLocalMsg("EXE_Success");
                }
            }

            return clientPara;
        }

        /// <summary>
        /// StoreImportCert : 憑證匯入至系統憑證庫(DER編碼Base64格式)
        /// </summary>
        /// <param name="clientPara"></param>
        /// <returns></returns>
        internal static JsonPara.ApiPara StoreImportCert(JsonPara.ApiPara clientPara)
        {
            JsonPara.ComMSCapiPara para = clientPara.ComMSCapiPara;

            int rv = 0;
            try
            {
                // The Base64 certificate and the ExistenceReplaced setting are passed to the
                // wrapper unchanged; 0 means it was imported.
                rv = _jalterioMSCapiObj.StoreImportCert(para.Base64Cert, para.ExistenceReplaced);
            }
            catch
            {
                rv = 13;
            }
            if (rv != 0)
            {
                clientPara.IsError = true;
                clientPara.RV = rv;
                clientPara.Message = string.Format("{0} {1}", Common.Helper.GetLocalMsg("ERROR_StoreImportCert"), ApiCommon.GetWinErrorMsg(rv));
            }
            else
            {
                clientPara.Message = Common.Helper.GetLocalMsg("EXE_Success");
            }

            return clientPara;
        }

        /// <summary>
        /// FindCtxByCertDERHex : 在憑證庫中尋找特定的憑證Hex
        /// </summary>
        /// <param name="clientPara"></param>
        /// <returns></returns>
        internal static JsonPara.ApiPara FindCtxByCertDERHex(JsonPara.ApiPara clientPara)
        {
            // The store named in the request is opened on the shared MSCapi wrapper before the
            // search. If it cannot be opened, the answer is "False" with no error flag, just as
            // when the certificate is not found.
            if (!_jalterioMSCapiObj.OpenStoreUser(clientPara.ComMSCapiPara.StoreName))
            {
                clientPara.Message = false.ToString();
                return clientPara;
            }
            // The search result is only ever reported as "True" or "False" in Message; IsError is
            // never set by this method.
            bool isFound = _jalterioMSCapiObj.FindCtxByCertDERHex(clientPara.ComMSCapiPara.HexCertDER);

            clientPara.Message = isFound.ToString();
            return clientPara;
        }

        /// <summary>
        /// FindCertValue : 依條件搜尋憑證
        /// </summary>
        /// <param name="clientPara"></param>
        /// <returns></returns>
        internal static JsonPara.ApiPara FindCertValue(JsonPara.ApiPara clientPara)
        {
            string subjectname = clientPara.ComMSCapiPara.SubjectName;
            string issuername = clientPara.ComMSCapiPara.IssuerName;
            string notbefore = clientPara.ComMSCapiPara.NotBefore;
            string notafter = clientPara.ComMSCapiPara.NotAfter;
            string keyusage = clientPara.ComMSCapiPara.KeyUsage;
            string valuetype = clientPara.ComMSCapiPara.ValueType;
            // ValueType picks the output: "0" returns raw certificate data and "1" returns serial
            // numbers. Any other value, null included, fails before the store is opened.
            if (valuetype != "0" && valuetype != "1")
            {
                clientPara.IsError = true;
                clientPara.RV = 1168;
                clientPara.Message = string.Format("{0} {1}", Common.Helper.GetLocalMsg("ERROR_FindCertSn"), ApiCommon.GetWinErrorMsg(1168));
                return clientPara;
            }

            //expression datetime test
            DateTime dateTest;
            DateTime? notBeforeDate = null;
            if (!string.IsNullOrEmpty(notbefore))
            {
                // DateTime.TryParse uses the current culture, so the accepted date formats depend
                // on the machine's settings. An empty string means no date filter.
                if (!DateTime.TryParse(notbefore, out dateTest))
                {
                    clientPara.IsError = true;
                    clientPara.RV = 1629;
                    clientPara.Message = string.Format("{0} {1}", Common.Helper.GetLocalMsg("ERROR_FindCertSn"), ApiCommon.GetWinErrorMsg(1629));
                    return clientPara;
                }
                else
                {
                    notBeforeDate = dateTest;
                }
            }

            DateTime? notAfterDate = null;
            if (!string.IsNullOrEmpty(notafter))
            {
                if (!DateTime.TryParse(notafter, out dateTest))
                {
                    clientPara.IsError = true;
                    clientPara.RV = 1629;
                    clientPara.Message = string.Format("{0} {1}", Common.Helper.GetLocalMsg("ERROR_FindCertSn"), ApiCommon.GetWinErrorMsg(1629));
                    return clientPara;
                }
                else
                {
                    notAfterDate = dateTest;
                }
            }

            // Only the current user's personal store is searched. IncludeArchived adds archived
            // certificates to the candidates.
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite | OpenFlags.IncludeArchived);

            X509Certificate2Collection matchedCerts = new X509Certificate2Collection();

            foreach (X509Certificate2 cert in store.Certificates)
            {
                // isSelected starts at 0, a match, so a search with every filter empty and keyusage
                // "" returns every certificate. Each filter sets it to 0 (match) or 2 (rejected),
                // and later filters are skipped once it is 2. Only 0 is collected.
                int isSelected = 0;
                #region SubjectName & IssuerName條件

                if (!string.IsNullOrEmpty(subjectname))
                {
                    // Subject and issuer must equal the whole distinguished name string, for
                    // example "CN=Test, O=Org", so a partial name such as "Test" matches nothing.
                    isSelected = (subjectname == cert.SubjectName.Name) ? 0 : 2;
                }

                if (!string.IsNullOrEmpty(issuername) && isSelected != 2)
                {
                    isSelected = (issuername == cert.IssuerName.Name) ? 0 : 2;
                }
                #endregion

                #region 有效期限條件
                if (notBeforeDate != null && isSelected != 2)
                {
                    // A certificate passes when it was already valid at the given date, that is,
                    // its NotBefore is on or before the date.
                    isSelected = (notBeforeDate >= cert.NotBefore) ? 0 : 2;
                }
                if (notAfterDate != null && isSelected != 2)
                {
                    // A certificate passes when it is still valid at the given date, that is, its
                    // NotAfter is on or after the date. Together the two filters keep certificates
                    // whose validity covers the whole requested period.
                    isSelected = (notAfterDate <= cert.NotAfter) ? 0 : 2;
                }
                #endregion

                #region KeyUsage條件 Digitalsignature|Keyencipherment|Dataencipherment
                if (isSelected != 2)
                {
                    // A null KeyUsage does not match the "" case, so it reaches default and
                    // rejects every certificate. A certificate with no KeyUsage extension keeps
                    // isSelected at 0 under "0" or "1" and is therefore kept.
                    switch (keyusage)
                    {
                        case ""://無限制條件
                            break;
                        case "0"://1000 0000 只能用來簽章
                            foreach (X509Extension extension in cert.Extensions)
                            {
                                if (extension is X509KeyUsageExtension)
                                {
                                    X509KeyUsageExtension kue = (X509KeyUsageExtension)extension;
                                    isSelected = (kue.KeyUsages & X509KeyUsageFlags.DigitalSignature) != 0 ? 0 : 2;
                                }
                            }
                            break;
                        case "1"://0011 0000 還有密碼交換
                            foreach (X509Extension extension in cert.Extensions)
                            {
                                if (extension is X509KeyUsageExtension)
                                {
                                    X509KeyUsageExtension kue = (X509KeyUsageExtension)extension;
                                    // Either encipherment bit is enough; a certificate with
                                    // DataEncipherment but not KeyEncipherment still passes the
                                    // "1" filter.
                                    isSelected = (kue.KeyUsages & (X509KeyUsageFlags.KeyEncipherment | X509KeyUsageFlags.DataEncipherment)) != 0 ? 0 : 2;
                                }
                            }
                            break;
                        default:
                            isSelected = 2;
                            break;
                    }
                }
                #endregion

                if (isSelected == 0)
                {
                    matchedCerts.Add(cert);
                }
            }

            if (matchedCerts.Count > 0)
            {
                string result = string.Empty;
                foreach (X509Certificate2 cert in matchedCerts)
                {
                    if (valuetype == "0")
                    {
                        // Each value is followed by ';'. For example serials "01AB" and "02CD"
                        // build "01AB;02CD;", and the Substring below cuts at the last ';' to give
                        // "01AB;02CD".
                        result = result + cert.GetRawCertDataString() + ";";
                    }
                    if (valuetype == "1")
                    {
                        result = result + cert.SerialNumber + ";";
                    }
                }
                if (!string.IsNullOrEmpty(result))
                {
                    clientPara.Message = result.Substring(0, result.LastIndexOf(";"));
                }
            }
            else
            {
                // No matching certificate is an error with code 1168, unlike FindCtxByCertDERHex,
                // which reports a miss as "False".
                clientPara.IsError = true;
                clientPara.RV = 1168;
                clientPara.Message = string.Format("{0} {1}", Common.Helper.GetLocalMsg("ERROR_FindCertSn"), ApiCommon.GetWinErrorMsg(1168));
            }

            return clientPara;
        }

        /// <summary>
        /// DeleteKeyAndCertCAPI : 刪除金鑰與憑證
        /// </summary>
        /// <param name="clientPara"></param>
        /// <returns></returns>
        internal static JsonPara.ApiPara DeleteKeyAndCertCAPI(JsonPara.ApiPara clientPara)
        {
            JsonPara.ComMSCapiPara para = clientPara.ComMSCapiPara;
            int rv = 0;
            // A serial number is required: an empty or null HexCertSN sets the fixed code 0xA0,
            // and DelCert2 is not called.
            if (string.IsNullOrEmpty(para.HexCertSN))
            {
                rv = 0xA0;
            }
            if (rv == 0)
            {
                // The issuer DER hex and the serial number are passed together, so the pair
                // identifies the certificate to delete; HexIssuerDER is not checked here.
                rv = _jalterioMSCapiObj.DelCert2(para.HexIssuerDER, para.HexCertSN);
            }

            if (rv != 0)
            {
                clientPara.IsError = true;
                clientPara.RV = rv;
                clientPara.Message = string.Format("{0} {1}", Common.Helper.GetLocalMsg("ERROR_DeleteKeyAndCertCAPI"), ApiCommon.GetWinErrorMsg(rv));
            }
            else
            {
                clientPara.Message = Common.Helper.GetLocalMsg("EXE_Success");
            }

            return clientPara;
        }

        /// <summary>
        /// ContainerGenCSR : 用該金鑰容器產生憑證申請書
        /// </summary>
        /// <param name="clientPara"></param>
        /// <returns></returns>
        internal static JsonPara.ApiPara ContainerGenCSR(JsonPara.ApiPara clientPara)
        {
            JsonPara.ComMSCspPara para = clientPara.ComMSCspPara;

            //以金鑰容器產生憑證請求
            clientPara.Message = _jalterioMSCspObj.ContainerGenCSR(para.ProviderName, para.ContainerName, para.ProviderType, para.SubjectDN, para.KeySize, para.KeySpec, para.KeyFlag, para.DigestAlgId);

            int rv = _jalterioMSCspObj.GetLastRV();
            if (rv != 0)
            {
                clientPara.IsError = true;
                clientPara.RV = rv;
                clientPara.Message = string.Format("{0} {1}", Common.Helper.GetLocalMsg("ERROR_ContainerGenCSR"), ApiCommon.GetWinErrorMsg(rv));
            }

            return clientPara;
        }

        /// <summary>
        /// ContainerImportCert : 將憑證放回金鑰容器
        /// </summary>
        /// <param name="clientPara"></param>
        /// <returns></returns>
        internal static JsonPara.ApiPara ContainerImportCert(JsonPara.ApiPara clientPara)
        {
            JsonPara.ComMSCspPara para = clientPara.ComMSCspPara;
            // Provider, container, key spec and the Base64 certificate go to the CSP wrapper.
            // CheckContainerExistence is passed through, and a return of 0 means the certificate
            // was stored.
            int rv = _jalterioMSCspObj.ContainerImportCert(para.ProviderName, para.ContainerName, para.ProviderType, para.KeySpec, para.Base64Cert, para.CheckContainerExistence);

            if (rv != 0)
            {
                clientPara.IsError = true;
                clientPara.RV = rv;
                clientPara.Message = string.Format("{0} {1}", Common.Helper.GetLocalMsg("ERROR_ContainerImportCert"), ApiCommon.GetWinErrorMsg(rv));
            }
            else
            {
                clientPara.Message = Common.Helper.GetLocalMsg("EXE_Success");
            }

            return clientPara;
        }

        /// <summary>
        /// ContainerImportCertIntoSmartCard : 匯入簽章憑證 or 密碼交換憑證至智慧卡
        /// </summary>
        /// <param name="clientPara"></param>
        internal static JsonPara.ApiPara ContainerImportCertIntoSmartCard(JsonPara.ApiPara clientPara)
        {
            JsonPara.ComMSCspPara para = clientPara.ComMSCspPara;
            // Same parameters and result handling as ContainerImportCert, but through the
            // wrapper's smart-card variant.
            int rv = _jalterioMSCspObj.ContainerImportCertIntoSmartCard(para.ProviderName, para.ContainerName, para.ProviderType, para.KeySpec, para.Base64Cert, para.CheckContainerExistence);

            if (rv != 0)
            {
                clientPara.IsError = true;
                clientPara.RV = rv;
                clientPara.Message = string.Format("{0} {1}", Common.Helper.GetLocalMsg("ERROR_ContainerImportCertIntoSmartCard"), ApiCommon.GetWinErrorMsg(rv));
            }
            else
            {
                clientPara.Message = Common.Helper.GetLocalMsg("EXE_Success");
            }

            return clientPara;
        }

        /// <summary>
        /// ContainerImportKeyPairAndCertFromPFX : 將PFX的金鑰與憑證匯入自訂義容器
        /// </summary>
        /// <param name="clientPara"></param>
        internal static JsonPara.ApiPara ContainerImportKeyPairAndCertFromPFX(JsonPara.ApiPara clientPara)
        {
            JsonPara.ComMSCspPara para = clientPara.ComMSCspPara;
            // The PFX goes to the CSP wrapper as a hex string with its password, with no temp
            // file, unlike the request-supplied PFX path in StoreImportPFX.
            int rv = _jalterioMSCspObj.ContainerImportKeyPairAndCertFromPFX(para.ProviderName, para.HexPfx, para.PfxPassword);

            if (rv != 0)
            {
                clientPara.IsError = true;
                clientPara.RV = rv;
                clientPara.Message = string.Format("{0} {1}", Common.Helper.GetLocalMsg("ERROR_ContainerImportKeyPairAndCertFromPFX"), ApiCommon.GetWinErrorMsg(rv));
            }
            else
            {
                clientPara.Message = Common.Helper.GetLocalMsg("EXE_Success");
            }

            return clientPara;
        }

        /// <summary>
        /// HexToBase64 : 將Hex轉為Base64
        /// </summary>
        /// <param name="clientPara"></param>
        /// <returns></returns>
        internal static JsonPara.ApiPara HexToBase64(JsonPara.ApiPara clientPara)
        {
            JsonPara.ComUtilsPara para = clientPara.ComUtilsPara;
            // All four conversion methods treat an empty result as failure, whatever caused it,
            // and replace it with error text and code -1.
            clientPara.Message = _jalterioUtilObj.HexStringToBase64String(para.HexString);

            if (string.IsNullOrEmpty(clientPara.Message))
            {
                clientPara.IsError = true;
                clientPara.RV = -1;
                clientPara.Message = string.Format("{0} {1}", Common.Helper.GetLocalMsg("ERROR_HexToBase64"), ApiCommon.GetWinErrorMsg(-1));
            }
            return clientPara;
        }

        /// <summary>
        /// Base64ToHex : 將Base64轉Hex
        /// </summary>
        /// <param name="clientPara"></param>
        /// <returns></returns>
        internal static JsonPara.ApiPara Base64ToHex(JsonPara.ApiPara clientPara)
        {
            JsonPara.ComUtilsPara para = clientPara.ComUtilsPara;
            clientPara.Message = _jalterioUtilObj.Base64StringToHexString(para.Base64String);

            if (string.IsNullOrEmpty(clientPara.Message))
            {
                clientPara.IsError = true;
                clientPara.RV = -1;
                clientPara.Message = string.Format("{0} {1}", Common.Helper.GetLocalMsg("ERROR_Base64ToHex"), ApiCommon.GetWinErrorMsg(-1));
            }

            return clientPara;
        }

        /// <summary>
        /// UnicodeToHex : Unicode to Hex
        /// </summary>
        /// <param name="clientPara"></param>
        /// <returns></returns>
        internal static JsonPara.ApiPara UnicodeToHex(JsonPara.ApiPara clientPara)
        {
            JsonPara.ComUtilsPara para = clientPara.ComUtilsPara;
            clientPara.Message = _jalterioUtilObj.UnicodeToHexString(para.UnicodeString);

            if (string.IsNullOrEmpty(clientPara.Message))
            {
                clientPara.IsError = true;
                clientPara.RV = -1;
                clientPara.Message = string.Format("{0} {1}", Common.Helper.GetLocalMsg("ERROR_UnicodeToHex"), ApiCommon.GetWinErrorMsg(-1));
            }

            return clientPara;
        }

        /// <summary>
        /// HexToUnicode : Hex to Unicode
        /// </summary>
        /// <param name="clientPara"></param>
        /// <returns></returns>
        internal static JsonPara.ApiPara HexToUnicode(JsonPara.ApiPara clientPara)
        {
            JsonPara.ComUtilsPara para = clientPara.ComUtilsPara;
            // The hex is decoded with whatever code page the utils wrapper currently has;
            // DecodeCertificate sets it to UTF-8 on this same shared instance.
            clientPara.Message = _jalterioUtilObj.HexStringToUnicode(para.HexString);

            if (string.IsNullOrEmpty(clientPara.Message))
            {
                clientPara.IsError = true;
                clientPara.RV = -1;
                clientPara.Message = string.Format("{0} {1}", Common.Helper.GetLocalMsg("ERROR_HexToUnicode"), ApiCommon.GetWinErrorMsg(-1));
            }
            return clientPara;
        }

        /// <summary>
        /// The wrapper objects are created once, when the class is first used, and are shared by
        /// every method and every caller. Only the MSCapi wrapper is ever replaced, and that
        /// happens in RsaSignedDataUserSelect.
        /// </summary>
        private static JalterioMSCapiClass _jalterioMSCapiObj = new JalterioMSCapiClass();
        private static JalterioSmartCardClass _jalterioSmartCardObj = new JalterioSmartCardClass();
        private static JalterioCryptoClass _jalterioCryptoObj = new JalterioCryptoClass();
        private static JalterioCertificateClass _jalterioCertObj = new JalterioCertificateClass();
        private static JalterioMSCspClass _jalterioMSCspObj = new JalterioMSCspClass();
        private static JalterioUtilsClass _jalterioUtilObj = new JalterioUtilsClass();
    }
}
