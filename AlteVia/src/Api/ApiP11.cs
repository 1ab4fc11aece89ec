/*
 * Runs PKCS#11 token operations for JSON API requests carried in ApiPara: signing, envelope
 * encryption and decryption of text and files, key, certificate and CSR management, and token
 * queries. Nearly every entry point first calls InitDriver, which sets the shared static
 * _jalterioP11Obj, then OpenSession and often GetCerts, returning as soon as RV is nonzero. It
 * then logs in with the request PIN, with LoginEx, or through a password form, makes one driver
 * call, writes the result or a localized error into Message, RV and IsError, and ends with Logout
 * and CloseSession. Forms run on their own thread, which the caller joins.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;

namespace AlteVia.Api
{
    /// <summary>
    /// All members are static, so every request in the process shares one selected driver object,
    /// its present slot and its open session; concurrent requests act on that same object.
    /// </summary>
    public static class ApiP11
    {
        /// <summary>
        /// Driver object chosen by the most recent InitDriver call. OpenSession, GetCerts, the
        /// token helpers and FinalizeP11 all read it, so InitDriver must have run and succeeded
        /// before any of them; it is null until the first InitDriver.
        /// </summary>
        private static LanneTro.JalterioPKCS11Class _jalterioP11Obj;
        /// <summary>
        /// Utility object created once with the class. Here it converts Unicode text to hex and
        /// back, and extracts the signature value from CMS signed data.
        /// </summary>
        private static LanneTro.JalterioUtilsClass _jalterioUtilObj = new LanneTro.JalterioUtilsClass();

        #region P11 Interface

        /// <summary>
        /// Signs Data2BSigned as PKCS#7 signed data. No certificate serial is passed to the encode
        /// call, so the driver decides which certificate signs, unlike the NetForm variant, which
        /// picks one by serial.
        /// </summary>
        internal static JsonPara.ApiPara RsaSignedDataP11(JsonPara.ApiPara clientPara)
        {
            // Setup chain: each helper records a failure in RV and IsError, so a nonzero RV after
            // any step ends the request with that helper's message. GetCerts closes the session
            // itself when it fails, and an OpenSession failure leaves no session to close.
            clientPara = InitDriver(clientPara);
            if (clientPara.RV != 0)
                return clientPara;
            clientPara = OpenSession(clientPara);
            if (clientPara.RV != 0)
                return clientPara;
            clientPara = GetCerts(clientPara);
            if (clientPara.RV != 0)
                return clientPara;

            //===================================================
            int rv = 0;

            var userPin = clientPara.ComPKCS11Para.PIN;

            JsonPara.ComPKCS11Para currP11 = clientPara.ComPKCS11Para;
            // A non-empty PIN from the request is used directly. A null or empty PIN falls through
            // to LoginEx, which receives the product title and the literal "PINCODE" in place of a
            // PIN.
            if (!string.IsNullOrEmpty(userPin))
            {
                rv = _jalterioP11Obj.Login(userPin);
                if (rv != 0)
                {
                    // The login failed, so only CloseSession runs here; Logout is reserved for
                    // paths where login succeeded.
                    clientPara.IsError = true;
                    clientPara.RV = rv;
                    clientPara.Message = string.Format("{0} {1}",
                        Common.Helper.GetLocalMsg("ERROR_PKCS11_Login"),
                        ApiCommon.GetP11ErrorMsg(rv)
                        );
                    _jalterioP11Obj.CloseSession();
                    return clientPara;
                }
            }
            else
            {
                // LoginEx failures are reported under their own message key, so the caller can
                // tell them apart from a plain Login failure.
                rv = _jalterioP11Obj.LoginEx(clientPara.ServerStartInfo.Product.ProductTitle, "PINCODE");
                if (rv != 0)
                {
                    clientPara.IsError = true;
                    clientPara.RV = rv;
                    clientPara.Message = string.Format("{0} {1}",
                        Common.Helper.GetLocalMsg("ERROR_PKCS11_LoginEx"),
                        ApiCommon.GetP11ErrorMsg(rv)
                        );
                    _jalterioP11Obj.CloseSession();
                    return clientPara;
                }
            }
            //===================================================

            string p7SignedDataValue =
                        _jalterioP11Obj.EncodeP7SignedDataByTokenHexWithCertChain(
                                currP11.IsSilent,
                                currP11.DigestAlg,
                                _jalterioUtilObj.UnicodeToHexString(currP11.Data2BSigned),
                                currP11.IsCertChainNeeded ? 1 : 0
                            );
            // The encode call returns a string, so its status is read separately through
            // GetLastRV. The input text was converted from Unicode to hex before the call, and
            // IsCertChainNeeded is passed as 1 or 0.
            rv = _jalterioP11Obj.GetLastRV();
            if (rv != 0)
            {
                clientPara.IsError = true;
                clientPara.RV = rv;
                clientPara.Message = string.Format("{0} {1}",
                    Common.Helper.GetLocalMsg("ERROR_PKCS11_RsaSignedDataP11"),
                    ApiCommon.GetP11ErrorMsg(rv)
                    );
            }
            else
            {
                // On success Message carries the whole PKCS#7 structure, Signature only the
                // signature value the utility object extracts from it, and SignerCert the hex
                // certificate the driver reports as the one it used.
                clientPara.Message = p7SignedDataValue;
                clientPara.Signature = _jalterioUtilObj.DecodeCMSSignedDataGetSignature(p7SignedDataValue);
                clientPara.SignerCert = _jalterioP11Obj.GetCorrespondingCertValueHex();
            }

            // Logout and CloseSession run whether encoding succeeded or failed, because login
            // succeeded on both paths.
            _jalterioP11Obj.Logout();

            _jalterioP11Obj.CloseSession();
            return clientPara;
        }
        /// <summary>
        /// Forwarder only: calling it behaves exactly like RsaSignedDataP11, including the choice
        /// between Login and LoginEx.
        /// </summary>
        [Obsolete("Use 'RsaSignedDataP11' instead")]
        internal static JsonPara.ApiPara RsaSignedDataP11UserPin(JsonPara.ApiPara clientPara)
        {
            return RsaSignedDataP11(clientPara);
        }

        /// <summary>
        /// Signs Data2BSigned with a certificate chosen on screen. A single signing certificate
        /// across all tokens is taken directly, several open FormP11CertChoose, and the PIN always
        /// comes from FormPassword; the request PIN is not read here.
        /// </summary>
        internal static JsonPara.ApiPara RsaSignedDataP11NetForm(JsonPara.ApiPara clientPara)
        {
            clientPara = InitDriver(clientPara);
            if (clientPara.RV != 0)
                return clientPara;
            clientPara = OpenSession(clientPara);
            if (clientPara.RV != 0)
                return clientPara;
            clientPara = GetCerts(clientPara);
            if (clientPara.RV != 0)
                return clientPara;

            // P11 儲存於程式集全域區變數內，故跨執行緒仍能使用
            // 查詢P11晶片卡資訊
            var tokenName = string.Empty;
            // tokenSN and certSN stay empty unless a certificate is selected. An empty tokenSN
            // after the selection steps is reported as an error below.
            var tokenSN = string.Empty;
            var certSN = string.Empty;
            // (1) 取得所有Token
            var allTokenList = GetAllTokenInfoList();
            // (2) 取得所有簽章憑證
            int totalSignCertCount = 0;
            // Keeps only certificates whose key usage includes DigitalSignature, keyed by the same
            // token serials AllCertDic uses. The out count totals them across tokens: two tokens
            // holding one and two signing certificates give 3.
            var AllTokenCertDic = GetAllSignCertDic(_jalterioP11Obj.AllCertDic, out totalSignCertCount);

            // (3) 若簽章數等於一直接選取
            if (totalSignCertCount == 1)
            {
                // With a total of 1, exactly one token's list has a single entry, so this loop
                // finds that token and its only certificate. A total of 0 matches neither this
                // branch nor the dialog branch and leaves tokenSN empty.
                foreach (var item in AllTokenCertDic)
                {
                    if (item.Value.Count == 1)
                    {
                        tokenSN = item.Key;
                        certSN = item.Value[0].SerialNumber;
                    }
                }
            }
            // (3) 若簽章數大於一進行選取憑證
            DialogResult dlgRet = DialogResult.Cancel;
            if (totalSignCertCount > 1)
            {
                Forms.FormP11CertChoose frmChooseCert = null;
                // Each dialog gets its own thread, and Join blocks this request until the form
                // closes. The lambda assigns frmChooseCert and dlgRet, which are read only after
                // Join returns.
                var thd = new System.Threading.Thread(() =>
                {
                    frmChooseCert = new Forms.FormP11CertChoose(clientPara.ServerStartInfo.Product.ProductAuthirizedDescription)
                    {
                        AllTokenInfoList = allTokenList,
                        AllTokenCertDic = AllTokenCertDic,
                        DialogTopMost = true,
                        ThemeColor = Common.Helper.HexToColor(clientPara.DialogTheme)
                    };
                    // 執行表單
                    dlgRet = frmChooseCert.ShowDialog();
                });
                thd.Start();
                thd.Join();

                // OK with no certificate selected leaves tokenSN empty, and the check below turns
                // that into an error.
                if (dlgRet == DialogResult.OK)
                {
                    var cert = frmChooseCert.CertSelected;
                    if (cert != null)
                    {
                        tokenSN = frmChooseCert.SmartCardSnSelected;
                        certSN = cert.SerialNumber;
                    }
                }
                else
                {
                    // Any result other than OK counts as a cancel: CKR_CANCEL is recorded and the
                    // session closed, and the RV check after this block returns.
                    clientPara.IsError = true;
                    clientPara.RV = (int)P11.CK_RV.CKR_CANCEL;
                    clientPara.Message =
                        string.Format("{0} {1}", Common.Helper.GetLocalMsg("ERROR_PKCS11_UserCancel"), ApiCommon.GetP11ErrorMsg((int)P11.CK_RV.CKR_CANCEL));
                    _jalterioP11Obj.CloseSession();
                }
                if (thd.IsAlive) thd.Abort();

                // RV is nonzero only when the cancel branch above ran, because setup already
                // returned on every earlier failure.
                if (clientPara.RV != 0) return clientPara;
            }
            // Maps the selected token serial back to its TokenName for the password dialog. If no
            // listed token has that serial, tokenName stays empty and the dialog shows only the
            // serial.
            if (!string.IsNullOrEmpty(tokenSN))
            {
                var found = false;
                foreach (var item in allTokenList)
                {
                    foreach (var field in item)
                    {
                        // found is overwritten for each field, so it is true only at a
                        // SerialNumber field that matches; the break then ends the inner loop and
                        // the check below ends the outer one.
                        found = field.Key == "SerialNumber" && field.Value == tokenSN;
                        if (found)
                        {
                            tokenName = item["TokenName"];
                            break;
                        }
                    }
                    if (found) break;
                }
            }
            else
            {
                // No certificate was selected, which includes the case of no signing certificates
                // at all. The GetCerts message key is reused with CKR_FUNCTION_CANCELED.
                clientPara.IsError = true;
                clientPara.RV = (int)P11.CK_RV.CKR_FUNCTION_CANCELED;
                clientPara.Message =
                    string.Format("{0} {1}", Common.Helper.GetLocalMsg("ERROR_PKCS11_GetCerts"), ApiCommon.GetP11ErrorMsg((int)P11.CK_RV.CKR_FUNCTION_CANCELED));

                _jalterioP11Obj.CloseSession();
                return clientPara;
            }

            // Before login and signing, the token holding the chosen certificate is made the
            // present slot by its serial.
            int rv = 0;
            // 選取含有憑證的Token
            rv = _jalterioP11Obj.SetPresentSlot(tokenSN);
            if (rv != 0)
            {
                clientPara.IsError = true;
                clientPara.RV = rv;
                clientPara.Message = string.Format("{0} {1}",
                    Common.Helper.GetLocalMsg("ERROR_PKCS11_SetPresentSlot"),
                    ApiCommon.GetP11ErrorMsg(rv)
                    );
                _jalterioP11Obj.CloseSession();
                return clientPara;
            }

            // 請在P11驅動程式完成後使用
            bool isPwdError = false;
            Forms.FormPassword frmPwd = null;
            // The loop repeats only while Login returns CKR_PIN_INCORRECT, and each retry passes
            // IsPwdError true to the new form. Cancel sets CKR_CANCEL, and any other Login result,
            // success or another error, ends the loop.
            do
            {
                dlgRet = DialogResult.Cancel;
                // A new form and thread are created for each attempt. Description is upper-cased:
                // token name "card1" with serial "ab12" shows "CARD1(AB12)".
                var thd = new System.Threading.Thread(() =>
                {
                    frmPwd = new Forms.FormPassword(clientPara.ServerStartInfo.Product.ProductAuthirizedDescription)
                    {
                        Title = "Smart Card",
                        Description = string.Format("{0}({1})", tokenName, tokenSN).ToUpper(),
                        IsPwdError = isPwdError,
                        DialogTopMost = true,
                        ThemeColor = Common.Helper.HexToColor(clientPara.DialogTheme)
                    };
                    dlgRet = frmPwd.ShowDialog();
                });
                thd.Start();
                thd.Join();

                if (dlgRet == DialogResult.OK)
                {
                    rv = _jalterioP11Obj.Login(frmPwd.Password);
                    // Only a wrong PIN triggers another prompt; a locked PIN or any other Login
                    // error leaves the loop with that code in rv.
                    isPwdError = (rv == (int)P11.CK_RV.CKR_PIN_INCORRECT);
                }
                else
                {
                    rv = (int)P11.CK_RV.CKR_CANCEL;
                    isPwdError = false;
                }
                if (thd.IsAlive) thd.Abort();
            }
            while (isPwdError);

            // rv holds either the last Login result or CKR_CANCEL, so one check covers both a
            // failed login and a cancel.
            if (rv != 0)
            {
                clientPara.IsError = true;
                clientPara.RV = rv;
                clientPara.Message = string.Format("{0} {1}",
                    Common.Helper.GetLocalMsg("ERROR_PKCS11_Login"),
                    ApiCommon.GetP11ErrorMsg(rv)
                    );
                _jalterioP11Obj.CloseSession();
                return clientPara;
            }
            JsonPara.ComPKCS11Para currP11 = clientPara.ComPKCS11Para;
            // Signs with the certificate identified by certSN on the present slot. Unlike
            // RsaSignedDataP11, this call takes no IsSilent or certificate-chain flag.
            string p7SignedDataValue =
                _jalterioP11Obj.EncodeP7SignedDataByTokenCertSN(
                        certSN,
                        currP11.DigestAlg,
                        _jalterioUtilObj.UnicodeToHexString(currP11.Data2BSigned)
                    );
            rv = _jalterioP11Obj.GetLastRV();
            if (rv != 0)
            {
                clientPara.IsError = true;
                clientPara.RV = rv;
                clientPara.Message = string.Format("{0} {1}",
                    Common.Helper.GetLocalMsg("ERROR_PKCS11_RsaSignedDataP11NetForm"),
                    ApiCommon.GetP11ErrorMsg(rv)
                    );
            }
            else
            {
                clientPara.Message = p7SignedDataValue;
                clientPara.Signature = _jalterioUtilObj.DecodeCMSSignedDataGetSignature(p7SignedDataValue);
                clientPara.SignerCert = _jalterioP11Obj.GetCorrespondingCertValueHex();
            }

            _jalterioP11Obj.Logout();

            _jalterioP11Obj.CloseSession();
            return clientPara;
        }

        /// <summary>
        /// Signs a precomputed digest after LoginEx. Digest2BSignHex is passed as given, with no
        /// Unicode-to-hex conversion. The request PIN is not used, and the driver decides the
        /// certificate, as in RsaSignedDataP11.
        /// </summary>
        internal static JsonPara.ApiPara RsaSignedDataWithContentDigestP11(JsonPara.ApiPara clientPara)
        {
            clientPara = InitDriver(clientPara);
            if (clientPara.RV != 0)
                return clientPara;
            clientPara = OpenSession(clientPara);
            if (clientPara.RV != 0)
                return clientPara;
            clientPara = GetCerts(clientPara);
            if (clientPara.RV != 0)
                return clientPara;

            // LoginEx is used unconditionally here, so a PIN supplied in the request has no effect
            // on this method.
            int rv = _jalterioP11Obj.LoginEx(clientPara.ServerStartInfo.Product.ProductTitle, "PINCODE");
            if (rv != 0)
            {
                clientPara.IsError = true;
                clientPara.RV = rv;
                clientPara.Message = string.Format("{0} {1}",
                    Common.Helper.GetLocalMsg("ERROR_PKCS11_LoginEx"),
                    ApiCommon.GetP11ErrorMsg(rv)
                    );
                _jalterioP11Obj.CloseSession();
                return clientPara;
            }

            JsonPara.ComPKCS11Para currP11 = clientPara.ComPKCS11Para;
            string p7SignedContentDigestValue =
                        _jalterioP11Obj.EncodeP7SignedDigestByTokenHex(
                                currP11.IsSilent,
                                currP11.DigestAlg,
                                currP11.Digest2BSignHex
                            );
            // The output is PKCS#7 signed data built around the supplied digest. As with the other
            // string-returning calls, its status comes from GetLastRV.
            rv = _jalterioP11Obj.GetLastRV();
            if (rv != 0)
            {
                clientPara.IsError = true;
                clientPara.RV = rv;
                clientPara.Message = string.Format("{0} {1}",
                    Common.Helper.GetLocalMsg("ERROR_PKCS11_RsaSignedDataWithContentDigestP11"),
                    ApiCommon.GetP11ErrorMsg(rv)
                    );
            }
            else
            {
                clientPara.Message = p7SignedContentDigestValue;
                clientPara.Signature = _jalterioUtilObj.DecodeCMSSignedDataGetSignature(p7SignedContentDigestValue);
                clientPara.SignerCert = _jalterioP11Obj.GetCorrespondingCertValueHex();
            }

            _jalterioP11Obj.Logout();

            _jalterioP11Obj.CloseSession();
            return clientPara;
        }
        /// <summary>
        /// Digest-signing variant. It chooses the certificate by the request's HexSN when one is
        /// given, and otherwise by count or dialog as RsaSignedDataP11NetForm does. It logs in with
        /// the request PIN only when both HexSN and PIN are present.
        /// </summary>
        internal static JsonPara.ApiPara RsaSignedDataWithContentDigestP11NetForm(JsonPara.ApiPara clientPara)
        {
            clientPara = InitDriver(clientPara);
            if (clientPara.RV != 0)
                return clientPara;
            clientPara = OpenSession(clientPara);
            if (clientPara.RV != 0)
                return clientPara;
            clientPara = GetCerts(clientPara);
            if (clientPara.RV != 0)
                return clientPara;

            // P11 儲存於程式集全域區變數內，故跨執行緒仍能使用
            // 查詢P11晶片卡資訊
            var tokenName = string.Empty;
            var tokenSN = string.Empty;
            var certSN = string.Empty;
            // (1) 取得所有Token
            var allTokenList = GetAllTokenInfoList();
            // (2) 取得所有簽章憑證
            int totalSignCertCount = 0;
            var AllTokenCertDic = GetAllSignCertDic(_jalterioP11Obj.AllCertDic, out totalSignCertCount);

            // Serves as the match flag for the HexSN search, and later holds the SetPresentSlot
            // and login results.
            int rv = 0;

            // --------------------------------------------------------------------------------------------
            // (3) 如輸入SN資料則嘗試匹配SN
            if (!string.IsNullOrEmpty(clientPara.ComPKCS11Para.HexSN))
            {
                // Case-insensitive search over every signing certificate: each mismatch sets
                // CKR_ARGUMENTS_BAD, and a match resets rv to 0 and stops both loops. For example,
                // HexSN "0a1b" matches a certificate serial "0A1B", giving certSN "0A1B" and
                // tokenSN set to that certificate's token key.
                foreach (var item in AllTokenCertDic)
                {
                    foreach (var certItem in item.Value)
                    {
                        if (clientPara.ComPKCS11Para.HexSN.ToUpper() == certItem.SerialNumber.ToUpper())
                        {
                            tokenSN = item.Key;
                            certSN = certItem.SerialNumber.ToUpper();
                            rv = 0;
                            break;
                        }
                        rv = (int)P11.CK_RV.CKR_ARGUMENTS_BAD;
                    }
                    if (rv == 0) break;
                }

                // No signing certificate carried the requested serial, so the request fails with
                // CKR_ARGUMENTS_BAD under this method's message key.
                if (rv != 0)
                {
                    clientPara.IsError = true;
                    clientPara.RV = rv;
                    clientPara.Message = string.Format("{0} {1}",
                        Common.Helper.GetLocalMsg("ERROR_PKCS11_RsaSignedDataWithContentDigestP11NetForm"),
                        ApiCommon.GetP11ErrorMsg(rv)
                        );
                    _jalterioP11Obj.CloseSession();
                    return clientPara;
                }
            }
            else
            {
                // --------------------------------------------------------------------------------------------
                // (3) 若簽章數等於一直接選取
                if (totalSignCertCount == 1)
                {
                    foreach (var item in AllTokenCertDic)
                    {
                        if (item.Value.Count == 1)
                        {
                            tokenSN = item.Key;
                            // Each assignment of certSN in this method upper-cases the serial, so
                            // the encode call below receives it in upper case.
                            certSN = item.Value[0].SerialNumber.ToUpper();
                        }
                    }
                }
                // --------------------------------------------------------------------------------------------
                // (3) 若簽章數大於一進行選取憑證
                if (totalSignCertCount > 1)
                {
                    DialogResult dlgRet = DialogResult.Cancel;
                    Forms.FormP11CertChoose frmChooseCert = null;
                    var thd = new System.Threading.Thread(() =>
                    {
                        frmChooseCert = new Forms.FormP11CertChoose(clientPara.ServerStartInfo.Product.ProductAuthirizedDescription)
                        {
                            AllTokenInfoList = allTokenList,
                            AllTokenCertDic = AllTokenCertDic,
                            DialogTopMost = true,
                            ThemeColor = Common.Helper.HexToColor(clientPara.DialogTheme)
                        };
                        // 執行表單
                        dlgRet = frmChooseCert.ShowDialog();
                    });
                    thd.Start();
                    thd.Join();

                    if (dlgRet == DialogResult.OK)
                    {
                        var cert = frmChooseCert.CertSelected;
                        if (cert != null)
                        {
                            tokenSN = frmChooseCert.SmartCardSnSelected;
                            certSN = cert.SerialNumber.ToUpper();
                        }
                    }
                    else
                    {
                        clientPara.IsError = true;
                        clientPara.RV = (int)P11.CK_RV.CKR_CANCEL;
                        clientPara.Message =
                            string.Format("{0} {1}", Common.Helper.GetLocalMsg("ERROR_PKCS11_UserCancel"), ApiCommon.GetP11ErrorMsg((int)P11.CK_RV.CKR_CANCEL));
                        _jalterioP11Obj.CloseSession();
                    }
                    if (thd.IsAlive) thd.Abort();

                    // Returns only after a cancel in the dialog branch; on OK the flow continues
                    // to the tokenName lookup.
                    if (clientPara.RV != 0) return clientPara;
                }
                // --------------------------------------------------------------------------------------------
                if (!string.IsNullOrEmpty(tokenSN))
                {
                    var found = false;
                    foreach (var item in allTokenList)
                    {
                        foreach (var field in item)
                        {
                            found = field.Key == "SerialNumber" && field.Value == tokenSN;
                            if (found)
                            {
                                tokenName = item["TokenName"];
                                break;
                            }
                        }
                        if (found) break;
                    }
                }
                else
                {
                    clientPara.IsError = true;
                    clientPara.RV = (int)P11.CK_RV.CKR_FUNCTION_CANCELED;
                    clientPara.Message =
                        string.Format("{0} {1}", Common.Helper.GetLocalMsg("ERROR_PKCS11_GetCerts"), ApiCommon.GetP11ErrorMsg((int)P11.CK_RV.CKR_FUNCTION_CANCELED));

                    _jalterioP11Obj.CloseSession();
                    return clientPara;
                }
            }
            // --------------------------------------------------------------------------------------------
            // 選取含有憑證的Token
            rv = _jalterioP11Obj.SetPresentSlot(tokenSN);
            if (rv != 0)
            {
                clientPara.IsError = true;
                clientPara.RV = rv;
                clientPara.Message = string.Format("{0} {1}",
                    Common.Helper.GetLocalMsg("ERROR_PKCS11_SetPresentSlot"),
                    ApiCommon.GetP11ErrorMsg(rv)
                    );
                _jalterioP11Obj.CloseSession();
                return clientPara;
            }
            // 如輸入SN資料且PIN不為Null則直接登入
            if (!string.IsNullOrEmpty(clientPara.ComPKCS11Para.HexSN) && !string.IsNullOrEmpty(clientPara.ComPKCS11Para.PIN))
            {
                // Direct login happens only when a serial and a PIN are both given. A PIN without
                // HexSN is ignored, and the dialog is shown instead.
                rv = _jalterioP11Obj.Login(clientPara.ComPKCS11Para.PIN);
            }
            else
            {
                // 請在P11驅動程式完成後使用
                bool isPwdError = false;
                // On the HexSN path tokenName is never looked up and stays empty, so the dialog
                // Description reads, for example, "(AB12)".
                Forms.FormPassword frmPwd = null;
                do
                {
                    DialogResult dlgRet = DialogResult.Cancel;
                    var thd = new System.Threading.Thread(() =>
                    {
                        frmPwd = new Forms.FormPassword(clientPara.ServerStartInfo.Product.ProductAuthirizedDescription)
                        {
                            Title = "Smart Card",
                            Description = string.Format("{0}({1})", tokenName, tokenSN).ToUpper(),
                            IsPwdError = isPwdError,
                            DialogTopMost = true,
                            ThemeColor = Common.Helper.HexToColor(clientPara.DialogTheme)
                        };
                        dlgRet = frmPwd.ShowDialog();
                    });
                    thd.Start();
                    thd.Join();

                    if (dlgRet == DialogResult.OK)
                    {
                        rv = _jalterioP11Obj.Login(frmPwd.Password);
                        isPwdError = (rv == (int)P11.CK_RV.CKR_PIN_INCORRECT);
                    }
                    else
                    {
                        rv = (int)P11.CK_RV.CKR_CANCEL;
                        // Clearing isPwdError on cancel ends the loop even when the previous
                        // attempt had a wrong PIN.
                        isPwdError = false;
                    }
                    if (thd.IsAlive) thd.Abort();
                }
                while (isPwdError);
            }
            // 驗證失敗則退出
            if (rv != 0)
            {
                clientPara.IsError = true;
                clientPara.RV = rv;
                clientPara.Message = string.Format("{0} {1}",
                    Common.Helper.GetLocalMsg("ERROR_PKCS11_Login"),
                    ApiCommon.GetP11ErrorMsg(rv)
                    );
                _jalterioP11Obj.CloseSession();
                return clientPara;
            }
            JsonPara.ComPKCS11Para currP11 = clientPara.ComPKCS11Para;
            // The digest is signed with the certificate named by certSN on the slot selected
            // above. The result fields are filled the same way as in the data-signing methods.
            string p7SignedContentDigestValue =
                _jalterioP11Obj.EncodeP7SignedDigestByTokenCertSN(
                        certSN,
                        currP11.DigestAlg,
                        currP11.Digest2BSignHex
                    );
            rv = _jalterioP11Obj.GetLastRV();
            if (rv != 0)
            {
                clientPara.IsError = true;
                clientPara.RV = rv;
                clientPara.Message = string.Format("{0} {1}",
                    Common.Helper.GetLocalMsg("ERROR_PKCS11_RsaSignedDataWithContentDigestP11NetForm"),
                    ApiCommon.GetP11ErrorMsg(rv)
                    );
            }
            else
            {
                clientPara.Message = p7SignedContentDigestValue;
                clientPara.Signature = _jalterioUtilObj.DecodeCMSSignedDataGetSignature(p7SignedContentDigestValue);
                clientPara.SignerCert = _jalterioP11Obj.GetCorrespondingCertValueHex();
            }
            _jalterioP11Obj.Logout();

            _jalterioP11Obj.CloseSession();
            return clientPara;
        }

        /// <summary>
        /// Builds PKCS#7 enveloped data from Data2BEncrypted, converted to hex first, using
        /// SKeyAlg. No login is done, so only CloseSession runs at the end.
        /// </summary>
        internal static JsonPara.ApiPara RsaEncryptP11(JsonPara.ApiPara clientPara)
        {
            clientPara = InitDriver(clientPara);
            if (clientPara.RV != 0)
                return clientPara;
            clientPara = OpenSession(clientPara);
            if (clientPara.RV != 0)
                return clientPara;
            clientPara = GetCerts(clientPara);
            if (clientPara.RV != 0)
                return clientPara;

            JsonPara.ComPKCS11Para currP11 = clientPara.ComPKCS11Para;
            string p7EnvelopedData =
                _jalterioP11Obj.EncodeP7EnvelopedDataByTokenHex(
                        currP11.IsSilent,
                        currP11.SKeyAlg,
                        _jalterioUtilObj.UnicodeToHexString(currP11.Data2BEncrypted)
                    );
            // The enveloped string is returned, so its status comes from GetLastRV. On success
            // Message carries the enveloped data as the driver produced it.
            int rv = _jalterioP11Obj.GetLastRV();
            if (rv != 0)
            {
                clientPara.IsError = true;
                clientPara.RV = rv;
                clientPara.Message = string.Format("{0} {1}",
                    Common.Helper.GetLocalMsg("ERROR_PKCS11_RsaEncryptP11"),
                    ApiCommon.GetP11ErrorMsg(rv)
                    );
            }
            else
            {
                clientPara.Message = p7EnvelopedData;
            }

            _jalterioP11Obj.CloseSession();
            return clientPara;
        }

        /// <summary>
        /// Decrypts HexP7EnvelopedData after LoginEx and converts the driver's hex output back to
        /// Unicode text, the reverse of the UnicodeToHexString step in RsaEncryptP11.
        /// </summary>
        internal static JsonPara.ApiPara RsaDecryptP11(JsonPara.ApiPara clientPara)
        {
            clientPara = InitDriver(clientPara);
            if (clientPara.RV != 0)
                return clientPara;
            clientPara = OpenSession(clientPara);
            if (clientPara.RV != 0)
                return clientPara;
            clientPara = GetCerts(clientPara);
            if (clientPara.RV != 0)
                return clientPara;

            int rv = _jalterioP11Obj.LoginEx(clientPara.ServerStartInfo.Product.ProductTitle, "PINCODE");
            if (rv != 0)
            {
                clientPara.IsError = true;
                clientPara.RV = rv;
                clientPara.Message = string.Format("{0} {1}",
                    Common.Helper.GetLocalMsg("ERROR_PKCS11_LoginEx"),
                    ApiCommon.GetP11ErrorMsg(rv)
                    );
                _jalterioP11Obj.CloseSession();
                return clientPara;
            }

            JsonPara.ComPKCS11Para currP11 = clientPara.ComPKCS11Para;
            string data2BDecrypted =
                _jalterioP11Obj.DecodeP7EnvelopedDataByTokenHex(currP11.IsSilent, currP11.HexP7EnvelopedData);
            rv = _jalterioP11Obj.GetLastRV();
            if (rv != 0)
            {
                clientPara.IsError = true;
                clientPara.RV = rv;
                clientPara.Message = string.Format("{0} {1}",
                    Common.Helper.GetLocalMsg("ERROR_PKCS11_RsaDecryptP11"),
                    ApiCommon.GetP11ErrorMsg(rv)
                    );
                // Decryption failed after a successful login, so Logout runs before CloseSession.
                _jalterioP11Obj.Logout();
                _jalterioP11Obj.CloseSession();
                return clientPara;
            }
            // The decrypted bytes come back as hex and are turned into text; Message then holds
            // the plaintext string.
            clientPara.Message = _jalterioUtilObj.HexStringToUnicode( data2BDecrypted);

            _jalterioP11Obj.Logout();

            _jalterioP11Obj.CloseSession();
            return clientPara;
        }

        /// <summary>
        /// Asks for a source file and a destination folder, then writes the envelope as the file
        /// name plus ".p7e" in that folder; for example, "a.docx" with folder "C:\out" becomes
        /// "C:\out\a.docx.p7e". No login is done.
        /// </summary>
        internal static JsonPara.ApiPara RsaEncryptFileByP11(JsonPara.ApiPara clientPara)
        {
            clientPara = InitDriver(clientPara);
            if (clientPara.RV != 0)
                return clientPara;
            clientPara = OpenSession(clientPara);
            if (clientPara.RV != 0)
                return clientPara;
            clientPara = GetCerts(clientPara);
            if (clientPara.RV != 0)
                return clientPara;

            // A null or empty path ends the request with RV 0x0000000D and the matching Windows
            // error text. The session opened above is closed.
            string szFileFullPath = ApiCommon.GetFilePathName("All Files(*.*)|*.*");
            if (string.IsNullOrEmpty(szFileFullPath))
            {
                clientPara.IsError = true;
                clientPara.RV = 0x0000000D;
                clientPara.Message = string.Format("{0} {1}",
                    Common.Helper.GetLocalMsg("ERROR_GetFilePathName"),
                    ApiCommon.GetWinErrorMsg(0x0000000D)
                    );
                _jalterioP11Obj.CloseSession();
                return clientPara;
            }
            string szP7DestDir = ApiCommon.GetSaveForderPathName();
            if (string.IsNullOrEmpty(szP7DestDir))
            {
                clientPara.IsError = true;
                clientPara.RV = 0x0000000D;
                clientPara.Message = string.Format("{0} {1}",
                    Common.Helper.GetLocalMsg("ERROR_GetSaveForderPathName"),
                    ApiCommon.GetWinErrorMsg(0x0000000D)
                    );
                _jalterioP11Obj.CloseSession();
                return clientPara;
            }

            JsonPara.ComPKCS11Para currP11 = clientPara.ComPKCS11Para;
            string fileName = Path.GetFileName(szFileFullPath);
            szP7DestDir = Path.Combine(szP7DestDir, fileName + ".p7e");
            // This file call returns its status directly, so GetLastRV is not consulted. On
            // success Message is the localized success text, not file content.
            int rv = _jalterioP11Obj.EncodeP7EnvelopedDataByToken_FileToFile(
                currP11.IsSilent, currP11.SKeyAlg, szFileFullPath, szP7DestDir);
            if (rv != 0)
            {
                clientPara.IsError = true;
                clientPara.RV = rv;
                clientPara.Message = string.Format("{0} {1}",
                    Common.Helper.GetLocalMsg("ERROR_PKCS11_RsaEncryptFileByP11"),
                    ApiCommon.GetP11ErrorMsg(rv)
                    );
            }
            else
            {
                clientPara.Message = Common.Helper.GetLocalMsg("EXE_Success");
            }

            _jalterioP11Obj.CloseSession();
            return clientPara;
        }

        /// <summary>
        /// LoginEx runs before either file prompt, so both prompt failures below log out as well as
        /// close the session.
        /// </summary>
        internal static JsonPara.ApiPara RsaDecryptFileByP11(JsonPara.ApiPara clientPara)
        {
            clientPara = InitDriver(clientPara);
            if (clientPara.RV != 0)
                return clientPara;
            clientPara = OpenSession(clientPara);
            if (clientPara.RV != 0)
                return clientPara;
            clientPara = GetCerts(clientPara);
            if (clientPara.RV != 0)
                return clientPara;

            int rv = _jalterioP11Obj.LoginEx(clientPara.ServerStartInfo.Product.ProductTitle, "PINCODE");
            if (rv != 0)
            {
                clientPara.IsError = true;
                clientPara.RV = rv;
                clientPara.Message = string.Format("{0} {1}",
                    Common.Helper.GetLocalMsg("ERROR_PKCS11_LoginEx"),
                    ApiCommon.GetP11ErrorMsg(rv)
                    );
                _jalterioP11Obj.CloseSession();
                return clientPara;
            }

            // The picker filter offers only .p7e files, the extension RsaEncryptFileByP11 appends.
            string szP7FilePath = ApiCommon.GetFilePathName("加密檔案|*.p7e");
            if (string.IsNullOrEmpty(szP7FilePath))
            {
                clientPara.IsError = true;
                clientPara.RV = 0x0000000D;
                clientPara.Message = string.Format("{0} {1}",
                    Common.Helper.GetLocalMsg("ERROR_GetFilePathName"),
                    ApiCommon.GetWinErrorMsg(0x0000000D)
                    );
                _jalterioP11Obj.Logout();
                _jalterioP11Obj.CloseSession();
                return clientPara;
            }
            string szDataDestDir = ApiCommon.GetSaveForderPathName();
            if (string.IsNullOrEmpty(szDataDestDir))
            {
                clientPara.IsError = true;
                clientPara.RV = 0x0000000D;
                clientPara.Message = string.Format("{0} {1}",
                    Common.Helper.GetLocalMsg("ERROR_GetSaveForderPathName"),
                    ApiCommon.GetWinErrorMsg(0x0000000D)
                    );
                _jalterioP11Obj.Logout();
                _jalterioP11Obj.CloseSession();
                return clientPara;
            }

            // The output name drops a trailing ".p7e" in any letter case, so "a.docx.P7E" gives
            // "a.docx". A name without that suffix is kept whole, and the result goes into the
            // chosen folder.
            string tmpName = Path.GetFileName(szP7FilePath);
            if (tmpName.EndsWith(".p7e", StringComparison.OrdinalIgnoreCase))
                tmpName = tmpName.Substring(0, tmpName.Length - ".p7e".Length);
            szDataDestDir = Path.Combine(szDataDestDir, tmpName);
            JsonPara.ComPKCS11Para currP11 = clientPara.ComPKCS11Para;
            rv = _jalterioP11Obj.DecodeP7EnvelopedDataByToken_FileToFile(currP11.IsSilent, szP7FilePath, szDataDestDir);
            if (rv != 0)
            {
                clientPara.IsError = true;
                clientPara.RV = rv;
                clientPara.Message = string.Format("{0} {1}",
                    Common.Helper.GetLocalMsg("ERROR_PKCS11_RsaDecryptFileByP11"),
                    ApiCommon.GetP11ErrorMsg(rv)
                    );
            }
            else
            {
                clientPara.Message = Common.Helper.GetLocalMsg("EXE_Success");
            }

            _jalterioP11Obj.Logout();

            _jalterioP11Obj.CloseSession();
            return clientPara;
        }

        /// <summary>
        /// Returns the signing certificate (KeyUsage 0) or the encryption certificate (KeyUsage 1)
        /// as hex; any other KeyUsage sets no Message. No login takes place, and the driver's
        /// string is stored without a status check.
        /// </summary>
        internal static JsonPara.ApiPara ExportCertToHexP11(JsonPara.ApiPara clientPara)
        {
            clientPara = InitDriver(clientPara);
            if (clientPara.RV != 0)
                return clientPara;
            clientPara = OpenSession(clientPara);
            if (clientPara.RV != 0)
                return clientPara;
            clientPara = GetCerts(clientPara);
            if (clientPara.RV != 0)
                return clientPara;

            if (clientPara.ComPKCS11Para.KeyUsage == 0)
            {
                clientPara.Message = _jalterioP11Obj.GetSignCertHex(clientPara.ComPKCS11Para.IsSilent);
            }
            if (clientPara.ComPKCS11Para.KeyUsage == 1)
            {
                clientPara.Message = _jalterioP11Obj.GetEncCertHex(clientPara.ComPKCS11Para.IsSilent);
            }

            _jalterioP11Obj.CloseSession();
            return clientPara;
        }

        /// <summary>
        /// Lists every signing or encryption certificate on all tokens as "tokenSN;certHex" entries
        /// joined by "#". For example, two certificates on token T1 give "T1;hex1#T1;hex2". An
        /// empty result leaves Message unchanged.
        /// </summary>
        internal static JsonPara.ApiPara ExportAllCertToHexP11(JsonPara.ApiPara clientPara)
        {
            clientPara = InitDriver(clientPara);
            if (clientPara.RV != 0)
                return clientPara;
            clientPara = OpenSession(clientPara);
            if (clientPara.RV != 0)
                return clientPara;
            clientPara = GetCerts(clientPara);
            if (clientPara.RV != 0)
                return clientPara;

            int count = 0;
            var result = string.Empty;
            if (clientPara.ComPKCS11Para.KeyUsage == 0)
            {
                var AllSignCertDic = GetAllSignCertDic(_jalterioP11Obj.AllCertDic, out count);
                foreach (var item in AllSignCertDic)
                {
                    foreach (var cert in item.Value)
                    {
                        // Each entry gets a trailing "#", and the Substring below removes the last
                        // one.
                        result += string.Format("{0};{1}#", item.Key, cert.GetRawCertDataString());
                    }
                }
            }
            if (clientPara.ComPKCS11Para.KeyUsage == 1)
            {
                var AllEncCertDic = GetAllEncCertDic(_jalterioP11Obj.AllCertDic, out count);
                foreach (var item in AllEncCertDic)
                {
                    foreach (var cert in item.Value)
                    {
                        result += string.Format("{0};{1}#", item.Key, cert.GetRawCertDataString());
                    }
                }
            }
            if (!string.IsNullOrEmpty(result))
            {
                clientPara.Message = result.Substring(0, result.LastIndexOf("#"));
            }

            _jalterioP11Obj.CloseSession();
            return clientPara;
        }

        /// <summary>
        /// Writes a hex PFX with its password onto the token as a key pair and certificate under
        /// CertLabel and KeyLabel. A request PIN is required, with no dialog or LoginEx fallback.
        /// GetCerts is not called, so a token holding no certificates is accepted.
        /// </summary>
        internal static JsonPara.ApiPara ImportKeyPairAndCertFromPFXP11(JsonPara.ApiPara clientPara)
        {
            clientPara = InitDriver(clientPara);
            if (clientPara.RV != 0)
                return clientPara;
            clientPara = OpenSession(clientPara);
            if (clientPara.RV != 0)
                return clientPara;

            var userPin = clientPara.ComPKCS11Para.PIN;
            // A null or empty PIN fails with CKR_PIN_INVALID before Login is tried; the session is
            // closed without a logout.
            if (string.IsNullOrEmpty(userPin))
            {
                clientPara.IsError = true;
                clientPara.RV = (int)P11.CK_RV.CKR_PIN_INVALID;
                clientPara.Message = string.Format("{0} {1}",
                    Common.Helper.GetLocalMsg("ERROR_PKCS11_InvalidPIN"),
                    ApiCommon.GetP11ErrorMsg((int)P11.CK_RV.CKR_PIN_INVALID)
                    );
                _jalterioP11Obj.CloseSession();
                return clientPara;
            }

            // Any Login error, including a wrong PIN, is final here; there is no retry as in the
            // dialog-based methods.
            int rv = _jalterioP11Obj.Login(userPin);
            if (rv != 0)
            {
                clientPara.IsError = true;
                clientPara.RV = rv;
                clientPara.Message = string.Format("{0} {1}",
                    Common.Helper.GetLocalMsg("ERROR_PKCS11_Login"),
                    ApiCommon.GetP11ErrorMsg(rv)
                    );
                _jalterioP11Obj.CloseSession();
                return clientPara;
            }
            JsonPara.ComPKCS11Para currP11 = clientPara.ComPKCS11Para;
            rv = _jalterioP11Obj.ImportKeyPairAndCertFromPFX(
                                            currP11.CertLabel,
                                            currP11.KeyLabel,
                                            currP11.HexPfx,
                                            currP11.PfxPassword
                                        );
            if (rv != 0)
            {
                clientPara.IsError = true;
                clientPara.RV = rv;
                clientPara.Message = string.Format("{0} {1}",
                    Common.Helper.GetLocalMsg("ERROR_PKCS11_ImportKeyPairAndCertFromPFXP11"),
                    ApiCommon.GetP11ErrorMsg(rv)
                    );
            }
            else
            {
                clientPara.Message = Common.Helper.GetLocalMsg("EXE_Success");
            }

            _jalterioP11Obj.Logout();

            _jalterioP11Obj.CloseSession();
            return clientPara;
        }

        /// <summary>
        /// Deletes the key and certificate matching HexSN after a login with the request PIN. The
        /// serial is passed as given, without a case change, and GetCerts is not required first.
        /// </summary>
        internal static JsonPara.ApiPara DeleteKeyAndCertP11(JsonPara.ApiPara clientPara)
        {
            clientPara = InitDriver(clientPara);
            if (clientPara.RV != 0)
                return clientPara;
            clientPara = OpenSession(clientPara);
            if (clientPara.RV != 0)
                return clientPara;

            var userPin = clientPara.ComPKCS11Para.PIN;
            if (string.IsNullOrEmpty(userPin))
            {
                clientPara.IsError = true;
                clientPara.RV = (int)P11.CK_RV.CKR_PIN_INVALID;
                clientPara.Message = string.Format("{0} {1}",
                    Common.Helper.GetLocalMsg("ERROR_PKCS11_InvalidPIN"),
                    ApiCommon.GetP11ErrorMsg((int)P11.CK_RV.CKR_PIN_INVALID)
                    );
                _jalterioP11Obj.CloseSession();
                return clientPara;
            }

            int rv = _jalterioP11Obj.Login(userPin);
            if (rv != 0)
            {
                clientPara.IsError = true;
                clientPara.RV = rv;
                clientPara.Message = string.Format("{0} {1}",
                    Common.Helper.GetLocalMsg("ERROR_PKCS11_Login"),
                    ApiCommon.GetP11ErrorMsg(rv)
                    );
                _jalterioP11Obj.CloseSession();
                return clientPara;
            }
            // The delete call returns its status directly; on success Message is the localized
            // success text.
            rv = _jalterioP11Obj.DeleteKeyAndCert(clientPara.ComPKCS11Para.HexSN);
            if (rv != 0)
            {
                clientPara.IsError = true;
                clientPara.RV = rv;
                clientPara.Message = string.Format("{0} {1}",
                    Common.Helper.GetLocalMsg("ERROR_PKCS11_DeleteKeyAndCertP11"),
                    ApiCommon.GetP11ErrorMsg(rv)
                    );
            }
            else
            {
                clientPara.Message = Common.Helper.GetLocalMsg("EXE_Success");
            }

            _jalterioP11Obj.Logout();

            _jalterioP11Obj.CloseSession();
            return clientPara;
        }

        /// <summary>
        /// Generates a key of KeyLenInBits on the token and returns a hex CSR built with
        /// DigestAlgId for SubjectDN and SubjectAltName. KeyUsage, KeyLabel and ContainerName are
        /// passed through to the driver.
        /// </summary>
        internal static JsonPara.ApiPara GenKeyAndCsrP11(JsonPara.ApiPara clientPara)
        {
            clientPara = InitDriver(clientPara);
            if (clientPara.RV != 0)
                return clientPara;
            clientPara = OpenSession(clientPara);
            if (clientPara.RV != 0)
                return clientPara;

            var userPin = clientPara.ComPKCS11Para.PIN;
            if (string.IsNullOrEmpty(userPin))
            {
                clientPara.IsError = true;
                clientPara.RV = (int)P11.CK_RV.CKR_PIN_INVALID;
                clientPara.Message = string.Format("{0} {1}",
                    Common.Helper.GetLocalMsg("ERROR_PKCS11_InvalidPIN"),
                    ApiCommon.GetP11ErrorMsg((int)P11.CK_RV.CKR_PIN_INVALID)
                    );
                _jalterioP11Obj.CloseSession();
                return clientPara;
            }

            int rv = _jalterioP11Obj.Login(userPin);
            if (rv != 0)
            {
                clientPara.IsError = true;
                clientPara.RV = rv;
                clientPara.Message = string.Format("{0} {1}",
                    Common.Helper.GetLocalMsg("ERROR_PKCS11_Login"),
                    ApiCommon.GetP11ErrorMsg(rv)
                    );
                _jalterioP11Obj.CloseSession();
                return clientPara;
            }

            JsonPara.ComPKCS11Para currP11 = clientPara.ComPKCS11Para;
            string hexCsr = _jalterioP11Obj.GenKeyAndCsr(
                                    currP11.KeyLenInBits,
                                    currP11.KeyUsage,
                                    currP11.DigestAlgId,
                                    currP11.KeyLabel,
                                    currP11.ContainerName,
                                    currP11.SubjectDN,
                                    currP11.SubjectAltName
                                );
            // GenKeyAndCsr returns the CSR string, so its status comes from GetLastRV; Message is
            // set only on success.
            rv = _jalterioP11Obj.GetLastRV();
            if (rv != 0)
            {
                clientPara.IsError = true;
                clientPara.RV = rv;
                clientPara.Message = string.Format("{0} {1}",
                    Common.Helper.GetLocalMsg("ERROR_PKCS11_GenKeyAndCsrP11"),
                    ApiCommon.GetP11ErrorMsg(rv)
                    );
            }
            else
            {
                clientPara.Message = hexCsr;
            }

            _jalterioP11Obj.Logout();

            _jalterioP11Obj.CloseSession();
            return clientPara;
        }

        /// <summary>
        /// Builds a CSR for an existing key found by KeyLabel instead of generating one, with the
        /// same PIN requirement as GenKeyAndCsrP11. The parameter named clientData plays the role
        /// clientPara plays elsewhere.
        /// </summary>
        internal static JsonPara.ApiPara GenCsrByPublicKeyLabelP11(JsonPara.ApiPara clientData)
        {
            clientData = InitDriver(clientData);
            if (clientData.RV != 0)
                return clientData;
            clientData = OpenSession(clientData);
            if (clientData.RV != 0)
                return clientData;

            var userPin = clientData.ComPKCS11Para.PIN;
            if (string.IsNullOrEmpty(userPin))
            {
                clientData.IsError = true;
                clientData.RV = (int)P11.CK_RV.CKR_PIN_INVALID;
                clientData.Message = string.Format("{0} {1}",
                    Common.Helper.GetLocalMsg("ERROR_PKCS11_InvalidPIN"),
                    ApiCommon.GetP11ErrorMsg((int)P11.CK_RV.CKR_PIN_INVALID)
                    );
                _jalterioP11Obj.CloseSession();
                return clientData;
            }

            int rv = _jalterioP11Obj.Login(userPin);
            if (rv != 0)
            {
                clientData.IsError = true;
                clientData.RV = rv;
                clientData.Message = string.Format("{0} {1}",
                    Common.Helper.GetLocalMsg("ERROR_PKCS11_Login"),
                    ApiCommon.GetP11ErrorMsg(rv)
                    );
                _jalterioP11Obj.CloseSession();
                return clientData;
            }

            JsonPara.ComPKCS11Para currP11 = clientData.ComPKCS11Para;
            string csrHex = _jalterioP11Obj.GenCsrByPublicKeyLabel(
                                    currP11.KeyLabel,
                                    currP11.DigestAlgId,
                                    currP11.SubjectDN,
                                    currP11.SubjectAltName
                                );
            rv = _jalterioP11Obj.GetLastRV();
            if (rv != 0)
            {
                clientData.IsError = true;
                clientData.RV = rv;
                clientData.Message = string.Format("{0} {1}",
                    Common.Helper.GetLocalMsg("ERROR_PKCS11_GenCsrByPublicKeyLabelP11"),
                    ApiCommon.GetP11ErrorMsg(rv)
                    );
            }
            else
            {
                clientData.Message = csrHex;
            }

            _jalterioP11Obj.Logout();

            _jalterioP11Obj.CloseSession();
            return clientData;
        }

        /// <summary>
        /// Stores HexCert under CertLabel in ContainerName after a login with the request PIN;
        /// existing certificates are not loaded first.
        /// </summary>
        internal static JsonPara.ApiPara ImportCertificateP11(JsonPara.ApiPara clientPara)
        {
            clientPara = InitDriver(clientPara);
            if (clientPara.RV != 0)
                return clientPara;
            clientPara = OpenSession(clientPara);
            if (clientPara.RV != 0)
                return clientPara;

            var userPin = clientPara.ComPKCS11Para.PIN;
            if (string.IsNullOrEmpty(userPin))
            {
                clientPara.IsError = true;
                clientPara.RV = (int)P11.CK_RV.CKR_PIN_INVALID;
                clientPara.Message = string.Format("{0} {1}",
                    Common.Helper.GetLocalMsg("ERROR_PKCS11_InvalidPIN"),
                    ApiCommon.GetP11ErrorMsg((int)P11.CK_RV.CKR_PIN_INVALID)
                    );
                _jalterioP11Obj.CloseSession();
                return clientPara;
            }

            int rv = _jalterioP11Obj.Login(userPin);
            if (rv != 0)
            {
                clientPara.IsError = true;
                clientPara.RV = rv;
                clientPara.Message = string.Format("{0} {1}",
                    Common.Helper.GetLocalMsg("ERROR_PKCS11_Login"),
                    ApiCommon.GetP11ErrorMsg(rv)
                    );
                _jalterioP11Obj.CloseSession();
                return clientPara;
            }

            JsonPara.ComPKCS11Para currP11 = clientPara.ComPKCS11Para;
            rv = _jalterioP11Obj.ImportCertificate(currP11.CertLabel, currP11.ContainerName, currP11.HexCert);
            if (rv != 0)
            {
                clientPara.IsError = true;
                clientPara.RV = rv;
                clientPara.Message = string.Format("{0} {1}",
                    Common.Helper.GetLocalMsg("ERROR_PKCS11_ImportCertificateP11"),
                    ApiCommon.GetP11ErrorMsg(rv)
                    );
            }
            else
            {
                clientPara.Message = Common.Helper.GetLocalMsg("EXE_Success");
            }

            _jalterioP11Obj.Logout();

            _jalterioP11Obj.CloseSession();
            return clientPara;
        }

        /// <summary>
        /// Same flow as ImportCertificateP11, but it calls ImportCertificate2, which takes only
        /// CertLabel and HexCert and no container name.
        /// </summary>
        internal static JsonPara.ApiPara ImportCertificate2P11(JsonPara.ApiPara clientData)
        {
            clientData = InitDriver(clientData);
            if (clientData.RV != 0)
                return clientData;
            clientData = OpenSession(clientData);
            if (clientData.RV != 0)
                return clientData;

            var userPin = clientData.ComPKCS11Para.PIN;
            if (string.IsNullOrEmpty(userPin))
            {
                clientData.IsError = true;
                clientData.RV = (int)P11.CK_RV.CKR_PIN_INVALID;
                clientData.Message = string.Format("{0} {1}",
                    Common.Helper.GetLocalMsg("ERROR_PKCS11_InvalidPIN"),
                    ApiCommon.GetP11ErrorMsg((int)P11.CK_RV.CKR_PIN_INVALID)
                    );
                _jalterioP11Obj.CloseSession();
                return clientData;
            }

            int rv = _jalterioP11Obj.Login(userPin);
            if (rv != 0)
            {
                clientData.IsError = true;
                clientData.RV = rv;
                clientData.Message = string.Format("{0} {1}",
                    Common.Helper.GetLocalMsg("ERROR_PKCS11_Login"),
                    ApiCommon.GetP11ErrorMsg(rv)
                    );
                _jalterioP11Obj.CloseSession();
                return clientData;
            }

            JsonPara.ComPKCS11Para currP11 = clientData.ComPKCS11Para;
            rv = _jalterioP11Obj.ImportCertificate2(currP11.CertLabel, currP11.HexCert);
            if (rv != 0)
            {
                clientData.IsError = true;
                clientData.RV = rv;
                clientData.Message = string.Format("{0} {1}",
                    Common.Helper.GetLocalMsg("ERROR_PKCS11_ImportCertificate2P11"),
                    ApiCommon.GetP11ErrorMsg(rv)
                    );
            }
            else
            {
                clientData.Message = Common.Helper.GetLocalMsg("EXE_Success");
            }

            _jalterioP11Obj.Logout();

            _jalterioP11Obj.CloseSession();
            return clientData;
        }

        /// <summary>
        /// Reads the driver's SInfo string for SessionLabel after a login with the request PIN and
        /// returns it as Message.
        /// </summary>
        internal static JsonPara.ApiPara GetSInfoP11(JsonPara.ApiPara clientPara)
        {
            clientPara = InitDriver(clientPara);
            if (clientPara.RV != 0)
                return clientPara;
            clientPara = OpenSession(clientPara);
            if (clientPara.RV != 0)
                return clientPara;

            var userPin = clientPara.ComPKCS11Para.PIN;
            if (string.IsNullOrEmpty(userPin))
            {
                clientPara.IsError = true;
                clientPara.RV = (int)P11.CK_RV.CKR_PIN_INVALID;
                clientPara.Message = string.Format("{0} {1}",
                    Common.Helper.GetLocalMsg("ERROR_PKCS11_InvalidPIN"),
                    ApiCommon.GetP11ErrorMsg((int)P11.CK_RV.CKR_PIN_INVALID)
                    );
                _jalterioP11Obj.CloseSession();
                return clientPara;
            }

            int rv = _jalterioP11Obj.Login(userPin);
            if (rv != 0)
            {
                clientPara.IsError = true;
                clientPara.RV = rv;
                clientPara.Message = string.Format("{0} {1}",
                    Common.Helper.GetLocalMsg("ERROR_PKCS11_Login"),
                    ApiCommon.GetP11ErrorMsg(rv)
                    );
                _jalterioP11Obj.CloseSession();
                return clientPara;
            }

            JsonPara.ComPKCS11Para currP11 = clientPara.ComPKCS11Para;
            string sInfo = _jalterioP11Obj.GetSInfo(currP11.SessionLabel);
            // Status comes from GetLastRV because GetSInfo returns a string; an empty string with
            // RV 0 still counts as success.
            rv = _jalterioP11Obj.GetLastRV();
            if (rv != 0)
            {
                clientPara.IsError = true;
                clientPara.RV = rv;
                clientPara.Message = string.Format("{0} {1}",
                    Common.Helper.GetLocalMsg("ERROR_PKCS11_GetSInfoP11"),
                    ApiCommon.GetP11ErrorMsg(rv)
                    );
            }
            else
            {
                clientPara.Message = sInfo;
            }

            _jalterioP11Obj.Logout();

            _jalterioP11Obj.CloseSession();
            return clientPara;
        }

        /// <summary>
        /// Imports HexEncPfx with PfxPassword through ImportSKS under CertLabel, KeyLabel and
        /// SessionLabel, after a login with the request PIN.
        /// </summary>
        internal static JsonPara.ApiPara ImportSKSP11(JsonPara.ApiPara clientPara)
        {
            clientPara = InitDriver(clientPara);
            if (clientPara.RV != 0)
                return clientPara;
            clientPara = OpenSession(clientPara);
            if (clientPara.RV != 0)
                return clientPara;

            var userPin = clientPara.ComPKCS11Para.PIN;
            if (string.IsNullOrEmpty(userPin))
            {
                clientPara.IsError = true;
                clientPara.RV = (int)P11.CK_RV.CKR_PIN_INVALID;
                clientPara.Message = string.Format("{0} {1}",
                    Common.Helper.GetLocalMsg("ERROR_PKCS11_InvalidPIN"),
                    ApiCommon.GetP11ErrorMsg((int)P11.CK_RV.CKR_PIN_INVALID)
                    );
                _jalterioP11Obj.CloseSession();
                return clientPara;
            }

            int rv = _jalterioP11Obj.Login(userPin);
            if (rv != 0)
            {
                clientPara.IsError = true;
                clientPara.RV = rv;
                clientPara.Message = string.Format("{0} {1}",
                    Common.Helper.GetLocalMsg("ERROR_PKCS11_Login"),
                    ApiCommon.GetP11ErrorMsg(rv)
                    );
                _jalterioP11Obj.CloseSession();
                return clientPara;
            }

            JsonPara.ComPKCS11Para currP11 = clientPara.ComPKCS11Para;
            rv = _jalterioP11Obj.ImportSKS(
                            currP11.CertLabel,
                            currP11.KeyLabel,
                            currP11.SessionLabel,
                            currP11.HexEncPfx,
                            currP11.PfxPassword
                        );
            if (rv != 0)
            {
                clientPara.IsError = true;
                clientPara.RV = rv;
                clientPara.Message = string.Format("{0} {1}",
                    Common.Helper.GetLocalMsg("ERROR_PKCS11_ImportSKSP11"),
                    ApiCommon.GetP11ErrorMsg(rv)
                    );
            }
            else
            {
                clientPara.Message = Common.Helper.GetLocalMsg("EXE_Success");
            }

            _jalterioP11Obj.Logout();

            _jalterioP11Obj.CloseSession();
            return clientPara;
        }

        /// <summary>
        /// Needs only InitDriver, with no session: it returns the serial of the token InitDriver
        /// left selected.
        /// </summary>
        internal static JsonPara.ApiPara GetTokenSnP11(JsonPara.ApiPara clientPara)
        {
            clientPara = InitDriver(clientPara);
            if (clientPara.RV != 0)
                return clientPara;

            clientPara.Message = _jalterioP11Obj.CurrentSmartCardSn;

            return clientPara;
        }

        /// <summary>
        /// Returns the raw ";"-separated info string of the present slot, the same layout
        /// GetAllTokenInfoList splits into named fields. No session is opened.
        /// </summary>
        internal static JsonPara.ApiPara GetTokenInfoP11(JsonPara.ApiPara clientPara)
        {
            clientPara = InitDriver(clientPara);
            if (clientPara.RV != 0)
                return clientPara;

            clientPara.Message = _jalterioP11Obj.GetTokenInfo();
            // An empty info string is turned into RV -1 with this method's error text.
            if (clientPara.Message == string.Empty)
            {
                clientPara.IsError = true;
                clientPara.RV = -1;
                clientPara.Message = string.Format("{0} {1}",
                    Common.Helper.GetLocalMsg("ERROR_PKCS11_GetTokenInfoP11"),
                    ApiCommon.GetP11ErrorMsg(-1)
                    );
            }

            return clientPara;
        }

        /// <summary>
        /// Joins each token's field values with ";" and separates tokens with "#", so two tokens
        /// give "N1;S1;...#N2;S2;...". With no tokens Message is left unchanged.
        /// </summary>
        internal static JsonPara.ApiPara GetAllTokenInfoP11(JsonPara.ApiPara clientPara)
        {
            clientPara = InitDriver(clientPara);
            if (clientPara.RV != 0)
                return clientPara;

            var list = GetAllTokenInfoList();
            var result = string.Empty;
            foreach (var item in list)
            {
                result += string.Join(";", item.Values) + "#";
            }
            if (!string.IsNullOrEmpty(result))
            {
                clientPara.Message = result.Substring(0, result.LastIndexOf("#"));
            }

            return clientPara;
        }

        /// <summary>
        /// Chooses which token later requests use. No token is an error, exactly one keeps the
        /// current selection without a dialog, and several open FormSmartCardSelect. The choice
        /// lives in the shared driver object, and InitDriver reselects it later through
        /// CurrentSmartCardSn.
        /// </summary>
        internal static JsonPara.ApiPara SelectSmartCardP11(JsonPara.ApiPara clientPara)
        {
            clientPara = InitDriver(clientPara);
            if (clientPara.RV != 0)
                return clientPara;
            int tokenCount = 0;

            var allTokenInfoList = GetAllTokenInfoList();
            // GetAllTokenInfoList restores the selection it found, so the count taken here does
            // not change which token is selected.
            tokenCount = allTokenInfoList.Count;
            if (tokenCount <= 0)
            {
                clientPara.IsError = true;
                clientPara.RV = (int)P11.CK_RV.CKR_TOKEN_NOT_PRESENT;
                clientPara.Message = string.Format("{0} {1}",
                    Common.Helper.GetLocalMsg("ERROR_PKCS11_GetPresentSlotCount"),
                    ApiCommon.GetP11ErrorMsg((int)P11.CK_RV.CKR_TOKEN_NOT_PRESENT)
                    );
                return clientPara;
            }

            if (tokenCount > 1)
            {
                Forms.FormSmartCardSelect frmSelect = null;
                var dlgRet = DialogResult.Cancel;
                var thd = new System.Threading.Thread(() =>
                {
                    frmSelect = new Forms.FormSmartCardSelect(clientPara.ServerStartInfo.Product.ProductAuthirizedDescription)
                    {
                        AllTokenInfoList = allTokenInfoList,
                        DialogTopMost = true,
                        ThemeColor = Common.Helper.HexToColor(clientPara.DialogTheme)
                    };
                    dlgRet = frmSelect.ShowDialog();
                });
                thd.Start();
                thd.Join();

                if (dlgRet == DialogResult.OK)
                {
                    // The chosen serial becomes the present slot; a failure is reported with the
                    // RV from SetPresentSlot.
                    int rv = _jalterioP11Obj.SetPresentSlot(frmSelect.SmartCardSnSelected);
                    if (rv != 0)
                    {
                        clientPara.IsError = true;
                        clientPara.RV = rv;
                        clientPara.Message = string.Format("{0} {1}",
                            Common.Helper.GetLocalMsg("ERROR_PKCS11_UserCancel"),
                            ApiCommon.GetP11ErrorMsg(rv)
                            );
                    }
                }
                else
                {
                    clientPara.IsError = true;
                    clientPara.RV = (int)P11.CK_RV.CKR_CANCEL;
                    clientPara.Message = string.Format("{0} {1}",
                        Common.Helper.GetLocalMsg("ERROR_PKCS11_UserCancel"),
                        ApiCommon.GetP11ErrorMsg((int)P11.CK_RV.CKR_CANCEL)
                        );
                }

                if (thd.IsAlive) thd.Abort();
            }

            // The success text is written only when no step above set RV; on failure Message keeps
            // the error text.
            if (clientPara.RV == 0)
            {
                clientPara.Message = Common.Helper.GetLocalMsg("EXE_Success");
            }

            return clientPara;
        }

        /// <summary>
        /// Returns the public key at Index among the RSA public keys FindRSAPublicKey counts. With
        /// 3 keys the valid indexes are 0 to 2, so Index 3 fails with CKR_DATA_LEN_RANGE, and zero
        /// keys fail for any index.
        /// </summary>
        internal static JsonPara.ApiPara GetTokenPublicKeyByIndexP11(JsonPara.ApiPara clientData)
        {
            clientData = InitDriver(clientData);
            if (clientData.RV != 0)
                return clientData;
            clientData = OpenSession(clientData);
            if (clientData.RV != 0)
                return clientData;

            int kpCount = _jalterioP11Obj.FindRSAPublicKey();
            if (kpCount == 0 || clientData.ComPKCS11Para.Index > (kpCount - 1))
            {
                clientData.IsError = true;
                clientData.RV = (int)P11.CK_RV.CKR_DATA_LEN_RANGE;
                clientData.Message = string.Format("{0} {1}",
                    Common.Helper.GetLocalMsg("ERROR_PKCS11_GetTokenPublicKeyByIndexP11"),
                    ApiCommon.GetP11ErrorMsg((int)P11.CK_RV.CKR_DATA_LEN_RANGE)
                    );
                _jalterioP11Obj.CloseSession();
                return clientData;
            }
            string kpHex = _jalterioP11Obj.GetRSAPublicKeyHexByIndex(clientData.ComPKCS11Para.Index);
            // An empty key string means the driver call failed, so its status is read from
            // GetLastRV.
            if (string.IsNullOrEmpty(kpHex))
            {
                int rv = _jalterioP11Obj.GetLastRV();
                clientData.IsError = true;
                clientData.RV = rv;
                clientData.Message = string.Format("{0} {1}",
                    Common.Helper.GetLocalMsg("ERROR_PKCS11_GetTokenPublicKeyByIndexP11"),
                    ApiCommon.GetP11ErrorMsg(rv)
                    );
                _jalterioP11Obj.CloseSession();
                return clientData;
            }

            clientData.Message = kpHex;

            _jalterioP11Obj.CloseSession();

            return clientData;
        }

        internal static JsonPara.ApiPara GetTokenPublicKeyByLabelP11(JsonPara.ApiPara clientData)
        {
            clientData = InitDriver(clientData);
            if (clientData.RV != 0)
                return clientData;
            clientData = OpenSession(clientData);
            if (clientData.RV != 0)
                return clientData;

            // Looks up an RSA public key by KeyLabel without a login. An empty result becomes an
            // error carrying GetLastRV's status.
            string kpHex = _jalterioP11Obj.GetRSAPublicKeyHexByLabel(clientData.ComPKCS11Para.KeyLabel);
            if (string.IsNullOrEmpty(kpHex))
            {
                int rv = _jalterioP11Obj.GetLastRV();
                clientData.IsError = true;
                clientData.RV = rv;
                clientData.Message = string.Format("{0} {1}",
                    Common.Helper.GetLocalMsg("ERROR_PKCS11_GetTokenPublicKeyByLabelP11"),
                    ApiCommon.GetP11ErrorMsg(rv)
                    );
                _jalterioP11Obj.CloseSession();
                return clientData;
            }

            clientData.Message = kpHex;

            _jalterioP11Obj.CloseSession();

            return clientData;
        }

        // 僅支援單一晶片卡操作使用
        internal static JsonPara.ApiPara LoginSmartCardP11(JsonPara.ApiPara clientPara)
        {
            // Only checks a PIN. The dialog loop matches the NetForm methods, and on success the
            // token is logged out again at once, so no login remains afterwards.
            clientPara = InitDriver(clientPara);
            if (clientPara.RV != 0)
                return clientPara;
            clientPara = OpenSession(clientPara);
            if (clientPara.RV != 0)
                return clientPara;

            int rv = 0;
            bool isPwdError = false;
            Forms.FormPassword frmPwd = null;
            do
            {
                var dlgRet = DialogResult.Cancel;
                var thd = new System.Threading.Thread(() =>
                {
                    // Token info is read inside the dialog thread. Fields 0 and 1 are the name and
                    // serial in the layout GetAllTokenInfoList parses. This form gets no
                    // ThemeColor.
                    string[] tokenValues = _jalterioP11Obj.GetTokenInfo().Split(';');
                    frmPwd = new Forms.FormPassword(clientPara.ServerStartInfo.Product.ProductAuthirizedDescription)
                    {
                        Title = "Smart Card",
                        Description = string.Format("{0}({1})", tokenValues[0], tokenValues[1]).ToUpper(),
                        IsPwdError = isPwdError,
                        DialogTopMost = true
                    };
                    dlgRet = frmPwd.ShowDialog();
                });
                thd.Start();
                thd.Join();

                if (dlgRet == DialogResult.OK)
                {
                    rv = _jalterioP11Obj.Login(frmPwd.Password);
                    isPwdError = (rv == (int)P11.CK_RV.CKR_PIN_INCORRECT);
                }
                else
                {
                    rv = (int)P11.CK_RV.CKR_CANCEL;
                    isPwdError = false;
                }
                if (thd.IsAlive) thd.Abort();
            }
            while (isPwdError);


            if (rv != 0)
            {
                clientPara.IsError = true;
                clientPara.RV = rv;
                clientPara.Message = string.Format("{0} {1}",
                    Common.Helper.GetLocalMsg("ERROR_PKCS11_Login"),
                    ApiCommon.GetP11ErrorMsg(rv)
                    );
                _jalterioP11Obj.CloseSession();
                return clientPara;
            }

            clientPara.Message = Common.Helper.GetLocalMsg("EXE_Success");

            _jalterioP11Obj.Logout();

            _jalterioP11Obj.CloseSession();
            return clientPara;
        }

        #endregion

        #region Private Method

        /// <summary>
        /// Chooses and initializes the driver object for P11DriverName, caching one object per
        /// driver path in ApiCommon.JalterioP11Dic, and stores it in _jalterioP11Obj. It tries to
        /// keep the token selected last time by reselecting its serial after initializing.
        /// </summary>
        private static JsonPara.ApiPara InitDriver(JsonPara.ApiPara clientPara)
        {
            var dllPath = clientPara.ComPKCS11Para.P11DriverName;
            var tokenSN = string.Empty;
            object p11Obj = null;
            LanneTro.JalterioPKCS11Class jalterioP11Obj = null;
            if (ApiCommon.JalterioP11Dic.TryGetValue(dllPath, out p11Obj))
            {
                if (p11Obj.GetType() == typeof(LanneTro.JalterioPKCS11Class))
                {
                    jalterioP11Obj = p11Obj as LanneTro.JalterioPKCS11Class;
                    tokenSN = jalterioP11Obj.CurrentSmartCardSn;
                    // Fast path: a cached PKCS#11 object that re-initializes and reselects its
                    // previous token is reused as is, with RV untouched.
                    if (jalterioP11Obj.Initialize(dllPath) == 0 && jalterioP11Obj.SetPresentSlot(tokenSN) == 0)
                    {
                        _jalterioP11Obj = jalterioP11Obj;
                        return clientPara;
                    }

                    // Otherwise AlreadyInit is cleared and the serial dropped. The same object is
                    // then initialized again below and stays on whatever slot the driver selects.
                    jalterioP11Obj.AlreadyInit = false;
                    tokenSN = string.Empty;
                }
                else if (p11Obj.GetType() == typeof(LanneTro.JalterioETokenClass))
                {
                    // An object of the other class cached under this path is finalized and
                    // removed, but its token serial is kept so the new object can try to select
                    // the same card.
                    LanneTro.JalterioETokenClass jalterioP11ETokenObj = (LanneTro.JalterioETokenClass)p11Obj;
                    tokenSN = jalterioP11ETokenObj.CurrentSmartCardSn;
                    jalterioP11ETokenObj.FinalizeSmartCard();
                    ApiCommon.JalterioP11Dic.Remove(dllPath);
                }
            }
            if(jalterioP11Obj == null)
            {
                // The second constructor argument is 1 when the server language is zh-TW and 0
                // otherwise. The new object is cached under the driver path for later requests.
                jalterioP11Obj = new LanneTro.JalterioPKCS11Class(false, Common.Helper.ServerLanguage.Name == "zh-TW" ? 1 : 0);
                ApiCommon.JalterioP11Dic.Add(dllPath, jalterioP11Obj);
            }

            // An Initialize failure stops here with RV set, and _jalterioP11Obj keeps its previous
            // value.
            clientPara.RV = jalterioP11Obj.Initialize(dllPath);
            if (clientPara.RV != 0)
            {
                clientPara.IsError = true;
                clientPara.Message = string.Format("{0} {1}",
                    Common.Helper.GetLocalMsg("ERROR_PKCS11_Initialize"),
                    ApiCommon.GetP11ErrorMsg(clientPara.RV)
                    );
                return clientPara;
            }

            // Example: the old object had serial AB12 selected. The new one selects AB12 if it is
            // still present, and otherwise falls back to the slot it had after Initialize. The
            // request stops with the SetPresentSlot error only if that fallback also fails.
            if (!string.IsNullOrEmpty(tokenSN))
            {
                var currSN = jalterioP11Obj.CurrentSmartCardSn;
                clientPara.RV = jalterioP11Obj.SetPresentSlot(tokenSN);
                if (clientPara.RV != 0)
                {
                    // set back
                    clientPara.RV = jalterioP11Obj.SetPresentSlot(currSN);
                    if (clientPara.RV != 0)
                    {
                        clientPara.IsError = true;
                        clientPara.Message = string.Format("{0} {1}",
                            Common.Helper.GetLocalMsg("ERROR_PKCS11_SetPresentSlot"),
                            ApiCommon.GetP11ErrorMsg(clientPara.RV)
                            );
                        return clientPara;
                    }
                }
            }

            // Reached on success, including when reselection fell back to the earlier slot; RV is
            // 0 here.
            _jalterioP11Obj = jalterioP11Obj;
            return clientPara;
        }

        /// <summary>
        /// Opens a session on the object InitDriver selected. On failure it records the error and
        /// closes nothing, because there is no session.
        /// </summary>
        private static JsonPara.ApiPara OpenSession(JsonPara.ApiPara clientPara)
        {
            int rv = _jalterioP11Obj.OpenSession();
            if (rv != 0)
            {
                clientPara.IsError = true;
                clientPara.RV = rv;
                clientPara.Message = string.Format("{0} {1}",
                    Common.Helper.GetLocalMsg("ERROR_PKCS11_OpenSession"),
                    ApiCommon.GetP11ErrorMsg(rv)
                    );
            }
            return clientPara;
        }

        /// <summary>
        /// Wraps CloseSession with the same error reporting that OpenSession uses.
        /// </summary>
        private static JsonPara.ApiPara CloseSession(JsonPara.ApiPara clientPara)
        {
            int rv = _jalterioP11Obj.CloseSession();
            if (rv != 0)
            {
                clientPara.IsError = true;
                clientPara.RV = rv;
                clientPara.Message = string.Format("{0} {1}",
                    Common.Helper.GetLocalMsg("ERROR_PKCS11_CloseSession"),
                    ApiCommon.GetP11ErrorMsg(rv)
                    );
            }
            return clientPara;
        }

        /// <summary>
        /// Loads certificates from the token. A zero or negative count is treated as failure with
        /// CKR_FUNCTION_CANCELED, and the session is closed here, so callers only need to return.
        /// Callers read AllCertDic only after this has succeeded.
        /// </summary>
        private static JsonPara.ApiPara GetCerts(JsonPara.ApiPara clientPara)
        {
            int certCount = _jalterioP11Obj.GetCerts();
            if (certCount <= 0)
            {
                clientPara.IsError = true;
                clientPara.RV = (int)P11.CK_RV.CKR_FUNCTION_CANCELED;
                clientPara.Message = string.Format("{0} {1}",
                    Common.Helper.GetLocalMsg("ERROR_PKCS11_GetCerts"),
                    ApiCommon.GetP11ErrorMsg((int)P11.CK_RV.CKR_FUNCTION_CANCELED)
                    );
                _jalterioP11Obj.CloseSession();
                return clientPara;
            }

            return clientPara;
        }

        /// <summary>
        /// Lists every token on present slots by selecting each slot index in turn and parsing
        /// GetTokenInfo. It changes the shared driver's selection while it runs and restores it by
        /// serial at the end.
        /// </summary>
        public static List<Dictionary<string, string>> GetAllTokenInfoList()
        {
            var result = new List<Dictionary<string, string>>();

            var currSN = _jalterioP11Obj.CurrentSmartCardSn;
            int slotCount = _jalterioP11Obj.GetPresentSlotCount();
            if (slotCount > 0)
            {
                for (int slotIndex = 0; slotIndex < slotCount; slotIndex++)
                {
                    // Slots that cannot be selected are skipped, so the list can be shorter than
                    // slotCount.
                    if (_jalterioP11Obj.SetPresentSlot(slotIndex) != 0)
                        continue;
                    var dict = new Dictionary<string, string>()
                    {
                        { "TokenName", string.Empty },
                        { "SerialNumber", string.Empty },
                        { "TotalMemoryCapcity", string.Empty },
                        { "FreeMemorySpace", string.Empty },
                        { "Manufacturer", string.Empty },
                        { "Model", string.Empty },
                        { "Hardware", string.Empty },
                        { "Fireware", string.Empty },
                        { "SlotId", string.Empty },
                    };
                    // Fields are positional after splitting on ";". A string with four fields
                    // fills TokenName through FreeMemorySpace and leaves the rest empty, and
                    // fields beyond the ninth are ignored.
                    string[] token = _jalterioP11Obj.GetTokenInfo().Split(';');
                    int length = token.Length;
                    if (length > 0)
                    {
                        dict["TokenName"] = token[0];
                    }
                    if (length > 1)
                        dict["SerialNumber"] = token[1];
                    if (length > 2)
                        dict["TotalMemoryCapcity"] = token[2];
                    if (length > 3)
                        dict["FreeMemorySpace"] = token[3];
                    if (length > 4)
                        dict["Manufacturer"] = token[4];
                    if (length > 5)
                        dict["Model"] = token[5];
                    if (length > 6)
                        dict["Hardware"] = token[6];
                    if (length > 7)
                        dict["Fireware"] = token[7];
                    if (length > 8)
                        dict["SlotId"] = token[8];
                    result.Add(dict);
                }
            }
            // Restores the token selected before the scan; this also runs when no slot was
            // present.
            _jalterioP11Obj.SetPresentSlot(currSN);

            return result;
        }

        /// <summary>
        /// A certificate is added once for each KeyUsage extension that carries DigitalSignature,
        /// and certificates without such an extension are skipped. Tokens with no match get no
        /// entry, while count still sums every certificate kept.
        /// </summary>
        private static Dictionary<string, List<X509Certificate2>> GetAllSignCertDic(
            Dictionary<string, List<X509Certificate2>> AllCertDic, out int count)
        {
            count = 0;
            var signDic = new Dictionary<string, List<X509Certificate2>>();

            foreach (var item in AllCertDic)
            {
                var list = new List<X509Certificate2>();
                foreach (var cert in item.Value)
                {
                    foreach (var extension in cert.Extensions)
                    {
                        if (!(extension is X509KeyUsageExtension keyUsage))
                            continue;
                        if ((keyUsage.KeyUsages & X509KeyUsageFlags.DigitalSignature) != 0)
                        {
                            list.Add(cert);
                        }
                    }
                }
                if (list.Count > 0)
                    signDic.Add(item.Key, list);
                // count adds list sizes, so it equals the total number of entries across all
                // returned lists.
                count += list.Count;
            }

            return signDic;
        }

        /// <summary>
        /// Same as GetAllSignCertDic, but it matches KeyUsage flags that include DataEncipherment
        /// or KeyEncipherment. A certificate with both bits in one extension is still added only
        /// once for that extension.
        /// </summary>
        private static Dictionary<string, List<X509Certificate2>> GetAllEncCertDic(
            Dictionary<string, List<X509Certificate2>> AllCertDic, out int count)
        {
            count = 0;
            var encDic = new Dictionary<string, List<X509Certificate2>>();

            foreach (var item in AllCertDic)
            {
                var list = new List<X509Certificate2>();
                foreach (var cert in item.Value)
                {
                    foreach (var extension in cert.Extensions)
                    {
                        if (!(extension is X509KeyUsageExtension keyUsage))
                            continue;
                        if ((keyUsage.KeyUsages & (X509KeyUsageFlags.DataEncipherment | X509KeyUsageFlags.KeyEncipherment)) != 0)
                        {
                            list.Add(cert);
                        }
                    }
                }
                if (list.Count > 0)
                    encDic.Add(item.Key, list);
                count += list.Count;
            }

            return encDic;
        }

        /// <summary>
        /// Finalizes the object last stored by InitDriver, and does nothing before the first
        /// InitDriver. Other objects cached in JalterioP11Dic are not touched.
        /// </summary>
        internal static void FinalizeP11()
        {
            if (_jalterioP11Obj != null)
            {
                _jalterioP11Obj.FinalizeSmartCard();
            }
        }

        #endregion
    }
}
