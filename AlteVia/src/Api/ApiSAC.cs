/*
 * Runs PIN, label, unblock and initialization operations against a token through a shared
 * LanneTro.JalterioETokenClass, reporting each outcome in the ApiPara it was given. Each operation
 * except GetComVersionET first calls InitDriver, which picks or creates the token object for the
 * requested driver name in ApiCommon.JalterioP11Dic and stores it in _jalterioETokenObj, and then
 * calls OpenSession on that object. The operations then check their inputs, log in as user or SO
 * where needed, call one token function, and close the session on each return path after
 * OpenSession succeeds. Failures set IsError, put the PKCS#11 return code in RV and build Message
 * from a localized prefix plus ApiCommon.GetP11ErrorMsg text.
 */
using System;

namespace AlteVia.Api
{
    public static class ApiSAC
    {
        /// <summary>
        /// ET Című token eléréséhez szükséges funkciók
        /// </summary>
        public static class EToken
        {
            /// <summary>
            /// Holds the token object chosen by the most recent InitDriver call, and the
            /// operations, OpenSession, CloseSession and FinalizeEToken all act on it. It is null
            /// until an InitDriver call reaches its assignment. It keeps its previous value when
            /// InitDriver returns early on an Initialize or SetPresentSlot failure.
            /// </summary>
            private static LanneTro.JalterioETokenClass _jalterioETokenObj;
            private static LanneTro.JalterioUtilsClass _jalterioUtilObj = new LanneTro.JalterioUtilsClass();
            /// <summary>
            /// Uses a new JalterioETokenClass rather than _jalterioETokenObj, so no driver
            /// initialization or session is needed. The version text goes into Message, and a null
            /// or empty result is reported as an error with RV -1.
            /// </summary>
            public static JsonPara.ApiPara GetComVersionET(JsonPara.ApiPara clientPara)
            {
                string results = new LanneTro.JalterioETokenClass().GetVersionInfo();
                if (!string.IsNullOrEmpty(results))
                {
                    clientPara.Message = results;
                }
                else
                {
                    clientPara.IsError = true;
                    clientPara.RV = -1;
                    clientPara.Message = Common.Helper.GetLocalMsg("ERROR_EToken_GetComVersionET");
                }
                return clientPara;
            }
            //Changes the token name on ET token 
            internal static JsonPara.ApiPara ChangeTokenNameET(JsonPara.ApiPara clientPara)
            {
                clientPara = InitDriver(clientPara);
                // InitDriver reports failure only by setting RV, so this check assumes RV arrives
                // as 0, and a nonzero RV from the caller also returns here. No session exists yet,
                // so nothing is closed.
                if (clientPara.RV != 0) { return clientPara; }
                clientPara = OpenSession(clientPara);
                if (clientPara.RV != 0) { return clientPara; }

                // From here on a session is open, so every return path below closes it first.
                JsonPara.ComETokenPara etp = clientPara.ComETokenPara;

                // Both the PIN and the new label must be non-empty. Either one missing gives
                // CKR_PIN_INVALID with the invalid-PIN message, even when only Label is absent.
                if (string.IsNullOrEmpty(etp.PIN) || string.IsNullOrEmpty(etp.Label))
                {
                    clientPara.IsError = true;
                    clientPara.RV = (int)P11.CK_RV.CKR_PIN_INVALID;
                    clientPara.Message = string.Format(@"{0} {1}", Common.Helper.GetLocalMsg("ERROR_EToken_InvalidPIN"), ApiCommon.GetP11ErrorMsg((int)P11.CK_RV.CKR_PIN_INVALID));
                    _jalterioETokenObj.CloseSession();
                    return clientPara;
                }

                // On a failed login there is nothing to log out, so only CloseSession runs before
                // returning.
                int results = _jalterioETokenObj.Login(clientPara.ComETokenPara.PIN);
                if (results != (int)P11.CK_RV.CKR_OK)
                {
                    clientPara.IsError = true;
                    clientPara.RV = results;
                    clientPara.Message = string.Format(@"{0} {1}", Common.Helper.GetLocalMsg("ERROR_EToken_Login"), ApiCommon.GetP11ErrorMsg(results));
                    _jalterioETokenObj.CloseSession();
                    return clientPara;
                }

                // SetTokenName runs inside the user login made above. On failure its code becomes
                // RV; on success RV stays 0 and Message gets the localized success text.
                results = _jalterioETokenObj.SetTokenName(etp.Label);
                if (results != (int)P11.CK_RV.CKR_OK)
                {
                    clientPara.IsError = true;
                    clientPara.RV = results;
                    clientPara.Message = string.Format(@"{0} {1}", Common.Helper.GetLocalMsg("ERROR_EToken_ChangeTokenNameET"), ApiCommon.GetP11ErrorMsg(results));
                }
                else
                {
                    clientPara.Message = Common.Helper.GetLocalMsg("EXE_Success");
                }
                // Logout comes before CloseSession so the login is ended while its session is
                // still open. Both run whether SetTokenName succeeded or not, and their return
                // codes are ignored.
                _jalterioETokenObj.Logout();
                _jalterioETokenObj.CloseSession();
                return clientPara;
            }

            //Changes the userpin on ET token, using C_SetPIN() function 
            internal static JsonPara.ApiPara ChangeUserPinET(JsonPara.ApiPara clientPara)
            {
                clientPara = InitDriver(clientPara);
                if (clientPara.RV != 0) { return clientPara; }
                clientPara = OpenSession(clientPara);
                if (clientPara.RV != 0) { return clientPara; }

                JsonPara.ComETokenPara etp = clientPara.ComETokenPara;

                // The current PIN is needed for the login and NewPIN as the replacement; an empty
                // value of either gives CKR_PIN_INVALID.
                if (string.IsNullOrEmpty(etp.PIN) || string.IsNullOrEmpty(etp.NewPIN))
                {
                    clientPara.IsError = true;
                    clientPara.RV = (int)P11.CK_RV.CKR_PIN_INVALID;
                    clientPara.Message = string.Format(@"{0} {1}", Common.Helper.GetLocalMsg("ERROR_EToken_InvalidPIN"), ApiCommon.GetP11ErrorMsg((int)P11.CK_RV.CKR_PIN_INVALID));
                    _jalterioETokenObj.CloseSession();
                    return clientPara;
                }

                int results = _jalterioETokenObj.Login(clientPara.ComETokenPara.PIN);
                // Only a login code of 0 (CKR_OK) or CKR_PIN_EXPIRED leads to the PIN update;
                // every other code is reported as a login error.
                switch (results)
                {
                    case 0:
                    // An expired PIN is accepted like success, so the token can still reach
                    // UpdateUserPIN.
                    case (int)P11.CK_RV.CKR_PIN_EXPIRED:
                    {
                        // The old PIN is passed again together with the new one, inside the
                        // session the user just logged into.
                        results = _jalterioETokenObj.UpdateUserPIN(etp.PIN, etp.NewPIN);
                        if (results != (int)P11.CK_RV.CKR_OK)
                        {
                            clientPara.IsError = true;
                            clientPara.RV = results;
                            clientPara.Message = string.Format(@"{0} {1}", Common.Helper.GetLocalMsg("ERROR_EToken_ChangeUserPinET"), ApiCommon.GetP11ErrorMsg(results));
                        }
                        else
                        {
                            clientPara.Message = Common.Helper.GetLocalMsg("EXE_Success");
                        }
                        _jalterioETokenObj.Logout();
                        _jalterioETokenObj.CloseSession();
                        return clientPara;
                    }
                    // The login failed, so there is no Logout; only the session is closed.
                    default:
                    {
                        clientPara.IsError = true;
                        clientPara.RV = results;
                        clientPara.Message = string.Format(@"{0} {1}", Common.Helper.GetLocalMsg("ERROR_EToken_Login"), ApiCommon.GetP11ErrorMsg(results));
                        _jalterioETokenObj.CloseSession();
                        return clientPara;
                    }
                }
            }

            //Changes the sopin on ET token, using C_SetPIN() function 
            internal static JsonPara.ApiPara ChangeSoPinET(JsonPara.ApiPara clientPara)
            {
                clientPara = InitDriver(clientPara);
                if (clientPara.RV != 0) { return clientPara; }
                clientPara = OpenSession(clientPara);
                if (clientPara.RV != 0) { return clientPara; }

                JsonPara.ComETokenPara etp = clientPara.ComETokenPara;

                // Changing the SO PIN needs SOPIN to log in and NewPIN as the replacement; the
                // user PIN field is not consulted.
                if (string.IsNullOrEmpty(etp.SOPIN) || string.IsNullOrEmpty(etp.NewPIN))
                {
                    clientPara.IsError = true;
                    clientPara.RV = (int)P11.CK_RV.CKR_PIN_INVALID;
                    clientPara.Message = string.Format(@"{0} {1}", Common.Helper.GetLocalMsg("ERROR_EToken_InvalidPIN"), ApiCommon.GetP11ErrorMsg((int)P11.CK_RV.CKR_PIN_INVALID));
                    _jalterioETokenObj.CloseSession();
                    return clientPara;
                }
                
                // This is an SO login rather than a user login, and UpdateSOPIN below runs under
                // it.
                int results = _jalterioETokenObj.LoginSO(clientPara.ComETokenPara.SOPIN);
                if (results != (int)P11.CK_RV.CKR_OK)
                {
                    clientPara.IsError = true;
                    clientPara.RV = results;
                    clientPara.Message = string.Format(@"{0} {1}", Common.Helper.GetLocalMsg("ERROR_EToken_LoginSO"), ApiCommon.GetP11ErrorMsg(results));
                    _jalterioETokenObj.CloseSession();
                    return clientPara;
                }

                // The same NewPIN field that user PIN changes use becomes the new SO PIN here.
                results = _jalterioETokenObj.UpdateSOPIN(etp.SOPIN, etp.NewPIN);
                if (results != (int)P11.CK_RV.CKR_OK)
                {
                    clientPara.IsError = true;
                    clientPara.RV = results;
                    clientPara.Message = string.Format(@"{0} {1}", Common.Helper.GetLocalMsg("ERROR_EToken_ChangeSoPinET"), ApiCommon.GetP11ErrorMsg(results));
                }
                else
                {
                    clientPara.Message = Common.Helper.GetLocalMsg("EXE_Success");
                }
                _jalterioETokenObj.Logout();
                _jalterioETokenObj.CloseSession();
                return clientPara;
            }

            //Use to unblock blocked ET token using SOPIN. 
            internal static JsonPara.ApiPara InitUserPinET(JsonPara.ApiPara clientPara)
            {
                clientPara = InitDriver(clientPara);
                if (clientPara.RV != 0) { return clientPara; }
                clientPara = OpenSession(clientPara);
                if (clientPara.RV != 0) { return clientPara; }

                JsonPara.ComETokenPara etp = clientPara.ComETokenPara;

                // SOPIN is needed to authenticate and PIN is the user PIN to set; NewPIN is not
                // used by this operation.
                if (string.IsNullOrEmpty(etp.SOPIN) || string.IsNullOrEmpty(etp.PIN))
                {
                    clientPara.IsError = true;
                    clientPara.RV = (int)P11.CK_RV.CKR_PIN_INVALID;
                    clientPara.Message = string.Format(@"{0} {1}", Common.Helper.GetLocalMsg("ERROR_EToken_InvalidPIN"), ApiCommon.GetP11ErrorMsg((int)P11.CK_RV.CKR_PIN_INVALID));
                    _jalterioETokenObj.CloseSession();
                    return clientPara;
                }


                int results = _jalterioETokenObj.LoginSO(clientPara.ComETokenPara.SOPIN);
                if (results != (int)P11.CK_RV.CKR_OK)
                {
                    clientPara.IsError = true;
                    clientPara.RV = results;
                    clientPara.Message = string.Format(@"{0} {1}", Common.Helper.GetLocalMsg("ERROR_EToken_LoginSO"), ApiCommon.GetP11ErrorMsg(results));
                    _jalterioETokenObj.CloseSession();
                    return clientPara;
                }

                // Runs under the SO login made above and sets the user PIN to etp.PIN.
                results = _jalterioETokenObj.InitUserPIN(etp.PIN);
                if (results != (int)P11.CK_RV.CKR_OK)
                {
                    clientPara.IsError = true;
                    clientPara.RV = results;
                    clientPara.Message = string.Format(@"{0} {1}", Common.Helper.GetLocalMsg("ERROR_EToken_InitUserPinET"), ApiCommon.GetP11ErrorMsg(results));
                }
                else
                {
                    clientPara.Message = Common.Helper.GetLocalMsg("EXE_Success");
                }

                _jalterioETokenObj.Logout();
                _jalterioETokenObj.CloseSession();
                return clientPara;
            }

            //Use to unblock blocked ET token. 
            internal static JsonPara.ApiPara GetChallengeET(JsonPara.ApiPara clientPara)
            {
                clientPara = InitDriver(clientPara);
                if (clientPara.RV != 0) { return clientPara; }
                clientPara = OpenSession(clientPara);
                if (clientPara.RV != 0) { return clientPara; }

                // Any exception from UnlockGetChallenge becomes RV -1 with the challenge error
                // message. On success the returned string is placed in Message and RV stays 0. No
                // login is made, so only CloseSession follows.
                try
                {
                    clientPara.Message = _jalterioETokenObj.UnlockGetChallenge();
                }
                catch (Exception)
                {
                    clientPara.IsError = true;
                    clientPara.RV = -1;
                    clientPara.Message = string.Format(@"{0} {1}", Common.Helper.GetLocalMsg("ERROR_EToken_GetChallengeET"), ApiCommon.GetP11ErrorMsg(-1));
                }
                _jalterioETokenObj.CloseSession();
                return clientPara;
            }

            //Use to unblock blocked ET token. 
            internal static JsonPara.ApiPara UnblockTokenET(JsonPara.ApiPara clientPara)
            {
                clientPara = InitDriver(clientPara);
                if (clientPara.RV != 0) { return clientPara; }
                clientPara = OpenSession(clientPara);
                if (clientPara.RV != 0) { return clientPara; }

                JsonPara.ComETokenPara etp = clientPara.ComETokenPara;

                // Response, NewPIN and Is are passed straight through, without the emptiness check
                // the PIN operations make, so the result code of UnlockComplete alone decides
                // success. No login precedes it, so no Logout follows.
                int results = _jalterioETokenObj.UnlockComplete(etp.Response, etp.NewPIN, etp.Is);
                if (results != (int)P11.CK_RV.CKR_OK)
                {
                    clientPara.IsError = true;
                    clientPara.RV = results;
                    clientPara.Message = string.Format(@"{0} {1}", Common.Helper.GetLocalMsg("ERROR_EToken_UnblockTokenET"), ApiCommon.GetP11ErrorMsg(results));
                }
                else
                {
                    clientPara.Message = Common.Helper.GetLocalMsg("EXE_Success");
                }
                _jalterioETokenObj.CloseSession();
                return clientPara;
            }

            //Initializes the ET token. 
            internal static JsonPara.ApiPara InitTokenET(JsonPara.ApiPara clientPara)
            {
                // Finalizes the object from any earlier call before the driver is initialized
                // again. FinalizeEToken leaves the object in JalterioP11Dic, so for the same
                // driver name InitDriver finds that object and calls Initialize on it.
                FinalizeEToken();
                clientPara = InitDriver(clientPara);
                if (clientPara.RV != 0) { return clientPara; }
                clientPara = OpenSession(clientPara);
                if (clientPara.RV != 0) { return clientPara; }

                JsonPara.ComETokenPara etp = clientPara.ComETokenPara;

                // All names, PINs, retry counts and PIN-policy values go to InitToken unchanged,
                // with no emptiness or range checks here. No login precedes the call.
                int results = _jalterioETokenObj.InitToken(etp.TokenName, etp.SOPIN, etp.SORetryCnt,
                    etp.UserPIN, etp.UserRetryCnt, etp.ToBeChanged, etp.MinLen, etp.HistorySize, etp.MaxRepeat, etp.PINRule);

                if (results != (int)P11.CK_RV.CKR_OK)
                {
                    clientPara.IsError = true;
                    clientPara.RV = results;
                    clientPara.Message = string.Format(@"{0} {1}", Common.Helper.GetLocalMsg("ERROR_EToken_InitTokenET"), ApiCommon.GetP11ErrorMsg(results));
                }
                else
                {
                    clientPara.Message = Common.Helper.GetLocalMsg("EXE_Success");
                }
                _jalterioETokenObj.CloseSession();
                return clientPara;
            }
            /// <summary>
            /// Initialize the driver and set the pkcs11 object
            /// </summary>
            /// <param name="clientPara"></param>
            /// <returns></returns>
            private static JsonPara.ApiPara InitDriver(JsonPara.ApiPara clientPara)
            {
                string driverName = clientPara.ComETokenPara.P11DriverName;
                // Carries the card serial of a previously stored object so that the replacement
                // can be pointed at the same slot. It stays empty when there was no earlier entry.
                string serial = string.Empty;
                object p11Obj;
                LanneTro.JalterioETokenClass jalterioETokenObj = null;
                // JalterioP11Dic is keyed by driver name and shared with code outside this class.
                if (ApiCommon.JalterioP11Dic.TryGetValue(driverName, out p11Obj))
                {
                    // This is an exact type comparison, so a subclass of either LanneTro type
                    // matches neither branch.
                    if (p11Obj.GetType() == typeof(LanneTro.JalterioETokenClass))
                    {
                        jalterioETokenObj = (LanneTro.JalterioETokenClass)p11Obj;
                        serial = jalterioETokenObj.CurrentSmartCardSn;
                        // When re-initialization and selecting the remembered slot both return
                        // CKR_OK, the cached object becomes current and the method returns without
                        // touching the dictionary.
                        if (jalterioETokenObj.Initialize(driverName) == (int)P11.CK_RV.CKR_OK)
                        {
                            if (jalterioETokenObj.SetPresentSlot(serial) == (int)P11.CK_RV.CKR_OK)
                            {
                                //driver already initialized
                                _jalterioETokenObj = jalterioETokenObj;
                                return clientPara;
                            }
                        }
                        // One of the two steps failed. The object is kept, AlreadyInit is cleared
                        // and the serial is dropped, so the code below calls Initialize on the
                        // same object once more and skips SetPresentSlot.
                        jalterioETokenObj.AlreadyInit = false;
                        serial = string.Empty;
                    }
                    else if (p11Obj.GetType() == typeof(LanneTro.JalterioPKCS11Class))
                    {
                        // For example, if the entry for driver D holds a JalterioPKCS11Class on
                        // card S, S is saved, that object is finalized and removed, and then a new
                        // JalterioETokenClass is added under D, initialized and pointed at slot S.
                        LanneTro.JalterioPKCS11Class jalterioP11Obj = (LanneTro.JalterioPKCS11Class)p11Obj;
                        serial = jalterioP11Obj.CurrentSmartCardSn;
                        jalterioP11Obj.FinalizeSmartCard();
                        ApiCommon.JalterioP11Dic.Remove(driverName);
                    }
                }
                
                // Reached when there was no entry or when the entry was the PKCS#11 object just
                // removed. The new object is registered before Initialize, so it stays in the
                // dictionary even if Initialize fails.
                if (jalterioETokenObj == null)
                {
                    jalterioETokenObj = new LanneTro.JalterioETokenClass();
                    ApiCommon.JalterioP11Dic.Add(clientPara.ComETokenPara.P11DriverName, jalterioETokenObj);
                }
                int results = jalterioETokenObj.Initialize(driverName);
                if (results != (int)P11.CK_RV.CKR_OK)
                {
                    clientPara.IsError = true;
                    clientPara.RV = results;
                    clientPara.Message = string.Format(@"{0} {1}", Common.Helper.GetLocalMsg("ERROR_EToken_Initialize"), ApiCommon.GetP11ErrorMsg(results));
                    return clientPara;
                }

                // Only the replaced JalterioPKCS11Class path can leave serial non-empty here;
                // otherwise no slot is selected by this method.
                if (!string.IsNullOrEmpty(serial))
                {
                    results = jalterioETokenObj.SetPresentSlot(serial);
                    if (results != (int)P11.CK_RV.CKR_OK)
                    {
                        clientPara.IsError = true;
                        clientPara.RV = results;
                        clientPara.Message = string.Format(@"{0} {1}", Common.Helper.GetLocalMsg("ERROR_EToken_SetPresentSlot"), ApiCommon.GetP11ErrorMsg(results));
                        return clientPara;
                    }
                }
                // The new object becomes current only after Initialize and any slot selection have
                // succeeded.
                _jalterioETokenObj = jalterioETokenObj;
                return clientPara;
            }

            /// <summary>
            /// Opens a session on the token
            /// </summary>
            /// <param name="clientPara"></param>
            /// <returns></returns>
            private static JsonPara.ApiPara OpenSession(JsonPara.ApiPara clientPara)
            {
                // Works on _jalterioETokenObj, so InitDriver must have succeeded first. On success
                // clientPara is returned unchanged.
                int results = _jalterioETokenObj.OpenSession();
                if (results != (int)P11.CK_RV.CKR_OK)
                {
                    clientPara.IsError = true;
                    clientPara.RV = results;
                    clientPara.Message = string.Format(@"{0} {1}", Common.Helper.GetLocalMsg("ERROR_EToken_OpenSession"), ApiCommon.GetP11ErrorMsg(results));
                }

                return clientPara;
            }

            private static JsonPara.ApiPara CloseSession(JsonPara.ApiPara clientPara)
            {
                // A close failure is reported the same way OpenSession reports an open failure.
                int results = _jalterioETokenObj.CloseSession();
                if (results != (int)P11.CK_RV.CKR_OK)
                {
                    clientPara.IsError = true;
                    clientPara.RV = results;
                    clientPara.Message = string.Format(@"{0} {1}", Common.Helper.GetLocalMsg("ERROR_EToken_CloseSession"), ApiCommon.GetP11ErrorMsg(results));
                }
                return clientPara;
            }

            internal static void FinalizeEToken()
            {
                // Does nothing before the first successful InitDriver. After that it finalizes the
                // current object but leaves the field and the dictionary entry in place.
                if (_jalterioETokenObj != null)
                {
                    _jalterioETokenObj.FinalizeSmartCard();
                }
            }
        }
    }
}
