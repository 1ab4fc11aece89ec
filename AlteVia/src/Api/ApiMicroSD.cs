/*
 * Runs signing, enveloping, decrypting, PIN change, key-and-CSR generation and certificate import
 * against a microSD token, all through one shared library object. Every outcome is written into
 * the ApiPara passed in, and that same object is returned. Each operation follows one sequence:
 * Init, a presence check, a login, the token call, then Logout and FinalizeSmartCard. A failure
 * before the token call sets IsError, RV and a localized message built from that step's message
 * key plus ApiCommon.GetP11ErrorMsg, then calls FinalizeSmartCard without Logout and returns at
 * once. Both library objects are static, so every call in the process shares the same instances.
 */
using System;
using System.Windows.Forms;

using LanneTro;
using DorriTo;

using AlteVia.Common;
using AlteVia.JsonPara;


namespace AlteVia.Api
{
    public class ApiMicroSD
    {
        /// <summary>
        /// Every method calls Init on this one instance and calls FinalizeSmartCard on each exit
        /// path, including early failures, so each call leaves it finalized.
        /// </summary>
        private static JalterioSecureMicroSDClass _jalterioSDObj = new JalterioSecureMicroSDClass();
        /// <summary>
        /// Conversion helper: it turns text into hex before token calls, turns hex back into text
        /// after decryption, and pulls the signature and signer certificate out of a signed-data
        /// string.
        /// </summary>
        private static JalterioUtilsClass _jalterioUtilObj = new JalterioUtilsClass();

        /// <summary>
        /// Produces a signed-data string over Data2BSigned with the token key. On success, Message
        /// holds that string, and Signature and SignerCert are pulled from it. IsError and RV are
        /// only written on failure, so on success they keep whatever the caller set.
        /// </summary>
        internal static ApiPara RsaSignedDataSD(ApiPara clientPara)
        {
            int rv = _jalterioSDObj.Init();
            if (rv != 0)
            {
                clientPara.IsError = true;
                clientPara.RV = rv;
                clientPara.Message = string.Format("{0} {1}", Helper.GetLocalMsg("ERROR_MicroSD_Init"), ApiCommon.GetP11ErrorMsg(rv));

                _jalterioSDObj.FinalizeSmartCard();

                return clientPara;
            }

            rv = _jalterioSDObj.IsjrsysMicroSDPresent();
            if (rv != 0)
            {
                clientPara.IsError = true;
                clientPara.RV = rv;
                clientPara.Message = string.Format("{0} {1}", Helper.GetLocalMsg("ERROR_MicroSD_IsjrsysMicroSDPresent"), ApiCommon.GetP11ErrorMsg(rv));
                _jalterioSDObj.FinalizeSmartCard();
                return clientPara;
            }


            string pin = clientPara.ComMicroSDPara.PIN;

            // A null or empty PIN selects Login2, which takes no PIN argument; any other value
            // goes through Login with that PIN.
            if (string.IsNullOrEmpty(pin))
            {
                rv = _jalterioSDObj.Login2();
                if (rv != 0)
                {
                    clientPara.IsError = true;
                    clientPara.RV = rv;
                    clientPara.Message = string.Format("{0} {1}", Helper.GetLocalMsg("ERROR_MicroSD_Login"), ApiCommon.GetP11ErrorMsg(rv));
                    _jalterioSDObj.FinalizeSmartCard();
                    return clientPara;
                }
            }
            else
            {
                rv = _jalterioSDObj.Login(pin);
                if (rv != 0)
                {
                    clientPara.IsError = true;
                    clientPara.RV = rv;
                    clientPara.Message = string.Format("{0} {1}", Helper.GetLocalMsg("ERROR_MicroSD_Login"), ApiCommon.GetP11ErrorMsg(rv));
                    _jalterioSDObj.FinalizeSmartCard();
                    return clientPara;
                }
            }

            ComMicroSDPara microSDPara = clientPara.ComMicroSDPara;

            // The text is converted to a hex string before signing. EncAlgId is passed through
            // unchanged here, whereas RsaEncryptSD maps it to a library code first.
            string cmsSignedData = _jalterioSDObj.EncodeP7SignedDataByTokenHex(_jalterioUtilObj.UnicodeToHexString(microSDPara.Data2BSigned), microSDPara.EncAlgId);

            // The encode call returns a string rather than a status, so the status is read from
            // GetLastRV right after it and before Logout.
            rv = _jalterioSDObj.GetLastRV();

            if (rv != 0)
            {
                clientPara.IsError = true;
                clientPara.RV = rv;
                clientPara.Message = string.Format("{0} {1}", Helper.GetLocalMsg("ERROR_MicroSD_RsaSignedDataSD"), ApiCommon.GetP11ErrorMsg(rv));
            }
            else
            {
                clientPara.Message = cmsSignedData;
                // Signature and SignerCert are both decoded from the same string that was just
                // placed in Message.
                clientPara.Signature = _jalterioUtilObj.DecodeCMSSignedDataGetSignature(cmsSignedData);
                clientPara.SignerCert = _jalterioUtilObj.DecodeCMSSignedDataGetCert(cmsSignedData);
            }

            // Logout is reached only after a successful login and is followed by
            // FinalizeSmartCard; both run whether signing succeeded or failed.
            _jalterioSDObj.Logout();

            _jalterioSDObj.FinalizeSmartCard();

            return clientPara;
        }

        /// <summary>
        /// Forwards unchanged to RsaSignedDataSD, so it makes the same choice between PIN login and
        /// Login2.
        /// </summary>
        [Obsolete("Use 'RsaSignedDataSD' instead")]
        internal static ApiPara RsaSignedDataP11UserPinSD(ApiPara clientPara)
        {
            return RsaSignedDataSD(clientPara);
        }

        /// <summary>
        /// Builds an enveloped-data string from Data2BEncrypted and returns it in Message. This
        /// method always logs in through Login2 and never reads PIN. On success only Message is
        /// set.
        /// </summary>
        internal static ApiPara RsaEncryptSD(ApiPara clientPara)
        {
            int rv = _jalterioSDObj.Init();
            if (rv != 0)
            {
                clientPara.IsError = true;
                clientPara.RV = rv;
                clientPara.Message = string.Format("{0} {1}", Helper.GetLocalMsg("ERROR_MicroSD_Init"), ApiCommon.GetP11ErrorMsg(rv));

                _jalterioSDObj.FinalizeSmartCard();

                return clientPara;
            }

            rv = _jalterioSDObj.IsjrsysMicroSDPresent();
            if (rv != 0)
            {
                clientPara.IsError = true;
                clientPara.RV = rv;
                clientPara.Message = string.Format("{0} {1}", Helper.GetLocalMsg("ERROR_MicroSD_IsjrsysMicroSDPresent"), ApiCommon.GetP11ErrorMsg(rv));
                _jalterioSDObj.FinalizeSmartCard();
                return clientPara;
            }

            rv = _jalterioSDObj.Login2();
            if (rv != 0)
            {
                clientPara.IsError = true;
                clientPara.RV = rv;
                clientPara.Message = string.Format("{0} {1}", Helper.GetLocalMsg("ERROR_MicroSD_Login"), ApiCommon.GetP11ErrorMsg(rv));
                _jalterioSDObj.FinalizeSmartCard();
                return clientPara;
            }

            ComMicroSDPara microSDPara = clientPara.ComMicroSDPara;
            // Maps EncAlgId values 0 to 3 onto the codes the library takes, and any other value
            // keeps this default. Example: EncAlgId 2 passes 0x1a7, while EncAlgId 7 matches no
            // case and passes 0x1a3, the same as EncAlgId 1.
            int encAlgId = 0x1a3; //419
            switch (microSDPara.EncAlgId)
            {
                case 0: encAlgId = 0x2c; break; //44
                case 1: encAlgId = 0x1a3; break; //419
                case 2: encAlgId = 0x1a7; break; //423
                case 3: encAlgId = 0x1ab; break; //427
            }
            // As in RsaSignedDataSD, the input text is turned into hex before enveloping.
            string cmsEnvelopedData = _jalterioSDObj.EncodeP7EnvelopedDataByTokenHex(_jalterioUtilObj.UnicodeToHexString(microSDPara.Data2BEncrypted), encAlgId);

            // The status comes from GetLastRV, for the same reason as in RsaSignedDataSD.
            rv = _jalterioSDObj.GetLastRV();

            if (rv != 0)
            {
                clientPara.IsError = true;
                clientPara.RV = rv;
                clientPara.Message = string.Format("{0} {1}", Helper.GetLocalMsg("ERROR_MicroSD_RsaEncryptSD"), ApiCommon.GetP11ErrorMsg(rv));
            }
            else
            {
                clientPara.Message = cmsEnvelopedData;
            }

            _jalterioSDObj.Logout();

            _jalterioSDObj.FinalizeSmartCard();

            return clientPara;
        }

        /// <summary>
        /// Decrypts HexEnvData, which is handed to the token as given with no conversion. Login
        /// always goes through Login2, and PIN is never read.
        /// </summary>
        internal static ApiPara RsaDecryptSD(ApiPara clientPara)
        {
            int rv = _jalterioSDObj.Init();
            if (rv != 0)
            {
                clientPara.IsError = true;
                clientPara.RV = rv;
                clientPara.Message = string.Format("{0} {1}", Helper.GetLocalMsg("ERROR_MicroSD_Init"), ApiCommon.GetP11ErrorMsg(rv));

                _jalterioSDObj.FinalizeSmartCard();

                return clientPara;
            }

            rv = _jalterioSDObj.IsjrsysMicroSDPresent();
            if (rv != 0)
            {
                clientPara.IsError = true;
                clientPara.RV = rv;
                clientPara.Message = string.Format("{0} {1}", Helper.GetLocalMsg("ERROR_MicroSD_IsjrsysMicroSDPresent"), ApiCommon.GetP11ErrorMsg(rv));
                _jalterioSDObj.FinalizeSmartCard();
                return clientPara;
            }

            rv = _jalterioSDObj.Login2();
            if (rv != 0)
            {
                clientPara.IsError = true;
                clientPara.RV = rv;
                clientPara.Message = string.Format("{0} {1}", Helper.GetLocalMsg("ERROR_MicroSD_Login"), ApiCommon.GetP11ErrorMsg(rv));
                _jalterioSDObj.FinalizeSmartCard();
                return clientPara;
            }


            string hexData = _jalterioSDObj.DecodeP7EnvelopedDataByTokenHex(clientPara.ComMicroSDPara.HexEnvData);

            rv = _jalterioSDObj.GetLastRV();

            if (rv != 0)
            {
                clientPara.IsError = true;
                clientPara.RV = rv;
                clientPara.Message = string.Format("{0} {1}", Helper.GetLocalMsg("ERROR_MicroSD_RsaDecryptSD"), ApiCommon.GetP11ErrorMsg(rv));
            }
            else
            {
                // The token returns hex, which HexStringToASCII turns into the text returned in
                // Message.
                clientPara.Message = _jalterioUtilObj.HexStringToASCII(hexData);
            }

            _jalterioSDObj.Logout();

            _jalterioSDObj.FinalizeSmartCard();

            return clientPara;
        }

        /// <summary>
        /// Changes the user PIN and requires both PIN and NewPIN. The current PIN is used to log
        /// in, then ChangePIN receives both values. On success, Message is set to the localized
        /// EXE_Success text.
        /// </summary>
        internal static ApiPara ChangeUserPinSD(ApiPara clientPara)
        {
            int rv = _jalterioSDObj.Init();
            if (rv != 0)
            {
                clientPara.IsError = true;
                clientPara.RV = rv;
                clientPara.Message = string.Format("{0} {1}", Helper.GetLocalMsg("ERROR_MicroSD_Init"), ApiCommon.GetP11ErrorMsg(rv));

                _jalterioSDObj.FinalizeSmartCard();

                return clientPara;
            }

            rv = _jalterioSDObj.IsjrsysMicroSDPresent();
            if (rv != 0)
            {
                clientPara.IsError = true;
                clientPara.RV = rv;
                clientPara.Message = string.Format("{0} {1}", Helper.GetLocalMsg("ERROR_MicroSD_IsjrsysMicroSDPresent"), ApiCommon.GetP11ErrorMsg(rv));
                _jalterioSDObj.FinalizeSmartCard();
                return clientPara;
            }

            string pin = clientPara.ComMicroSDPara.PIN;
            string newPin = clientPara.ComMicroSDPara.NewPIN;

            // This check runs after Init and the presence check, so an absent device is reported
            // ahead of a missing PIN.
            if (string.IsNullOrEmpty(pin) || string.IsNullOrEmpty(newPin))
            {
                clientPara.IsError = true;
                // A fixed CKR_PIN_INVALID is reported for a missing PIN, so callers see the same RV
                // shape as a device error.
                clientPara.RV = (int)P11.CK_RV.CKR_PIN_INVALID;
                clientPara.Message = string.Format("{0} {1}", Helper.GetLocalMsg("ERROR_MicroSD_InvalidPIN"), ApiCommon.GetP11ErrorMsg((int)P11.CK_RV.CKR_PIN_INVALID));
                _jalterioSDObj.FinalizeSmartCard();
                return clientPara;
            }

            // Because login uses the current PIN first, a wrong old PIN fails here with the login
            // message and ChangePIN is never called.
            rv = _jalterioSDObj.Login(pin);
            if (rv != 0)
            {
                clientPara.IsError = true;
                clientPara.RV = rv;
                clientPara.Message = string.Format("{0} {1}", Helper.GetLocalMsg("ERROR_MicroSD_Login"), ApiCommon.GetP11ErrorMsg(rv));
                _jalterioSDObj.FinalizeSmartCard();
                return clientPara;
            }

            rv = _jalterioSDObj.ChangePIN(pin, newPin);
            if (rv != 0)
            {
                clientPara.IsError = true;
                clientPara.RV = rv;
                clientPara.Message = string.Format("{0} {1}", Helper.GetLocalMsg("ERROR_MicroSD_ChangeUserPinSD"), ApiCommon.GetP11ErrorMsg(rv));
            }
            else
            {
                clientPara.Message = Helper.GetLocalMsg("EXE_Success");
            }

            _jalterioSDObj.Logout();

            _jalterioSDObj.FinalizeSmartCard();

            return clientPara;
        }

        /// <summary>
        /// Generates a key on the token and returns a CSR string in Message, built from KeySize,
        /// DigestAlgId, SubjectDN and SubjectAltName. Unlike signing, this requires a PIN, and
        /// Login2 is never tried.
        /// </summary>
        internal static ApiPara GenKeyAndCsrSD(ApiPara clientPara)
        {
            int rv = _jalterioSDObj.Init();
            if (rv != 0)
            {
                clientPara.IsError = true;
                clientPara.RV = rv;
                clientPara.Message = string.Format("{0} {1}", Helper.GetLocalMsg("ERROR_MicroSD_Init"), ApiCommon.GetP11ErrorMsg(rv));

                _jalterioSDObj.FinalizeSmartCard();

                return clientPara;
            }

            rv = _jalterioSDObj.IsjrsysMicroSDPresent();
            if (rv != 0)
            {
                clientPara.IsError = true;
                clientPara.RV = rv;
                clientPara.Message = string.Format("{0} {1}", Helper.GetLocalMsg("ERROR_MicroSD_IsjrsysMicroSDPresent"), ApiCommon.GetP11ErrorMsg(rv));
                _jalterioSDObj.FinalizeSmartCard();
                return clientPara;
            }

            string pin = clientPara.ComMicroSDPara.PIN;
            // Same rule as ChangeUserPinSD: a null or empty PIN returns CKR_PIN_INVALID without
            // attempting a login.
            if (string.IsNullOrEmpty(pin))
            {
                clientPara.IsError = true;
                clientPara.RV = (int)P11.CK_RV.CKR_PIN_INVALID;
                clientPara.Message = string.Format("{0} {1}", Helper.GetLocalMsg("ERROR_MicroSD_InvalidPIN"), ApiCommon.GetP11ErrorMsg((int)P11.CK_RV.CKR_PIN_INVALID));
                _jalterioSDObj.FinalizeSmartCard();
                return clientPara;
            }

            rv = _jalterioSDObj.Login(pin);
            if (rv != 0)
            {
                clientPara.IsError = true;
                clientPara.RV = rv;
                clientPara.Message = string.Format("{0} {1}", Helper.GetLocalMsg("ERROR_MicroSD_Login"), ApiCommon.GetP11ErrorMsg(rv));
                _jalterioSDObj.FinalizeSmartCard();
                return clientPara;
            }

            ComMicroSDPara microSDPara = clientPara.ComMicroSDPara;
            string csr = _jalterioSDObj.GenKeyAndCsr(microSDPara.KeySize, microSDPara.DigestAlgId, microSDPara.SubjectDN, microSDPara.SubjectAltName);

            // GenKeyAndCsr returns the CSR string rather than a status, so its status comes from
            // GetLastRV.
            rv = _jalterioSDObj.GetLastRV();

            if (rv != 0)
            {
                clientPara.IsError = true;
                clientPara.RV = rv;
                clientPara.Message = string.Format("{0} {1}", Helper.GetLocalMsg("ERROR_MicroSD_GenKeyAndCsrSD"), ApiCommon.GetP11ErrorMsg(rv));
            }
            else
            {
                clientPara.Message = csr;
            }

            _jalterioSDObj.Logout();

            _jalterioSDObj.FinalizeSmartCard();

            return clientPara;
        }

        /// <summary>
        /// Writes CertHex to the token after a PIN login, and a PIN is required as in
        /// GenKeyAndCsrSD. On success, Message is set to the localized EXE_Success text.
        /// </summary>
        internal static ApiPara ImportCertificateSD(ApiPara clientPara)
        {
            int rv = _jalterioSDObj.Init();
            if (rv != 0)
            {
                clientPara.IsError = true;
                clientPara.RV = rv;
                clientPara.Message = string.Format("{0} {1}", Helper.GetLocalMsg("ERROR_MicroSD_Init"), ApiCommon.GetP11ErrorMsg(rv));

                _jalterioSDObj.FinalizeSmartCard();

                return clientPara;
            }

            rv = _jalterioSDObj.IsjrsysMicroSDPresent();
            if (rv != 0)
            {
                clientPara.IsError = true;
                clientPara.RV = rv;
                clientPara.Message = string.Format("{0} {1}", Helper.GetLocalMsg("ERROR_MicroSD_IsjrsysMicroSDPresent"), ApiCommon.GetP11ErrorMsg(rv));
                _jalterioSDObj.FinalizeSmartCard();
                return clientPara;
            }

            string pin = clientPara.ComMicroSDPara.PIN;
            if (string.IsNullOrEmpty(pin))
            {
                clientPara.IsError = true;
                clientPara.RV = (int)P11.CK_RV.CKR_PIN_INVALID;
                clientPara.Message = string.Format("{0} {1}", Helper.GetLocalMsg("ERROR_MicroSD_InvalidPIN"), ApiCommon.GetP11ErrorMsg((int)P11.CK_RV.CKR_PIN_INVALID));
                _jalterioSDObj.FinalizeSmartCard();
                return clientPara;
            }

            rv = _jalterioSDObj.Login(pin);
            if (rv != 0)
            {
                clientPara.IsError = true;
                clientPara.RV = rv;
                clientPara.Message = string.Format("{0} {1}", Helper.GetLocalMsg("ERROR_MicroSD_Login"), ApiCommon.GetP11ErrorMsg(rv));
                _jalterioSDObj.FinalizeSmartCard();
                return clientPara;
            }

            // ImportCert returns its status directly, so GetLastRV is not consulted here.
            rv = _jalterioSDObj.ImportCert(clientPara.ComMicroSDPara.CertHex);

            if (rv != 0)
            {
                clientPara.IsError = true;
                clientPara.RV = rv;
                clientPara.Message = string.Format("{0} {1}", Helper.GetLocalMsg("ERROR_MicroSD_ImportCertificateSD"), ApiCommon.GetP11ErrorMsg(rv));
            }
            else
            {
                clientPara.Message = Helper.GetLocalMsg("EXE_Success");
            }

            // Logout and FinalizeSmartCard run whether the import succeeded or failed.
            _jalterioSDObj.Logout();

            _jalterioSDObj.FinalizeSmartCard();

            return clientPara;
        }
    }
}
