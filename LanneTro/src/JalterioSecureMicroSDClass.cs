namespace LanneTro
{
    /// <summary>
    /// Wrapper over the COM SecureMicroSD object; Init and ChangePIN turn its bool results into
    /// numeric codes.
    /// </summary>
    public class JalterioSecureMicroSDClass
    {
        private JRSYSMSCRYPTOLib.jalterioSecureMicroSDClass _jalterioSDObj;

        public JalterioSecureMicroSDClass()
        {
            _jalterioSDObj = new JRSYSMSCRYPTOLib.jalterioSecureMicroSDClass();
        }

        #region 作業機功能

        /// <summary>
        /// 初始化 JalterioSecureMicroSD 讀取器，搜尋系統是否有插入 SecureMicroSD
        /// </summary>
        /// <returns>0: 函式呼叫成功
        ///          1168: 系統還未插入 SecureMicroSD</returns>
        public int Init()
        {
            // 故意讓此函式最多呼叫 11 次 (牽涉跟讀取器溝通)
            bool ret = false;
            // The bound is inclusive, so the loop makes up to 11 attempts in total and stops at
            // the first success.
            for (int i = 0; i <= 10; i++)
            {
                ret = _jalterioSDObj.Init();
                if (ret)
                    break;
            }

            // Every failure, whatever the cause, is reported as 1168 (card not found).
            if (ret)
                return 0;
            else
                return 1168; // = GCA_CARD_NOT_FOUND
        }

        /// <summary>
        /// 判斷是否有 SecureMicroSD 插入系統
        /// </summary>
        /// <returns>0: 函式呼叫成功
        ///          1168: 系統還未插入 SecureMicroSD</returns>
        public int IsjrsysMicroSDPresent()
        {
            // A false result is mapped to the same 1168 code that Init uses.
            if (_jalterioSDObj.IsjrsysMicroSDPresent())
                return 0;
            else
                return 1168; // = GCA_CARD_NOT_FOUND
        }

        /// <summary>
        /// 登入微型 SD 卡
        /// </summary>
        /// <param name="Title">設定請使用者輸入 PIN 畫面的標題 (UTF-8)</param>
        /// <param name="Description">設定請使用者輸入 PIN 畫面的說明 (UTF-8)</param>
        /// <returns>0: 函式呼叫成功
        ///          1024: 未找到內政部 MOICA 加解密模組 
        ///          1025: 記憶體不足 
        ///          1026: 輸入參數不合法
        ///          1112: 使用者佔存中的 SecureMicroSD 
        ///          1113: 選擇輸入晶片卡登入密碼(PIN)的動作被使用者取消 
        ///          1114: 輸入的晶片卡登入密碼(PIN)不正確 
        ///          1115: 輸入的晶片卡登入密碼(PIN)已超有效使用次數, 目前已被鎖住不能使用 
        ///          1116: 輸入晶片卡登入密碼(PIN)的逾時 (時間為 5 分鐘)</returns>
        public int LoginEx(string Title, string Description)
        {
            // Shows the PIN prompt with the given title and description; code 1116 is returned
            // after the 5-minute timeout.
            return _jalterioSDObj.LoginEx(Title, Description);
        }

        /// <summary>
        /// 登入微型 SD 卡
        /// </summary>
        /// <param name="PIN">指定 SecureMicroSD 晶片卡登入密碼(PIN)</param>
        /// <returns>0: 函式呼叫成功
        ///          1024: 未找到內政部 MOICA 加解密模組 
        ///          1025: 記憶體不足 
        ///          1026: 輸入參數不合法
        ///          1112: 使用者佔存中的 SecureMicroSD 
        ///          1113: 選擇輸入晶片卡登入密碼(PIN)的動作被使用者取消 
        ///          1114: 輸入的晶片卡登入密碼(PIN)不正確 
        ///          1115: 輸入的晶片卡登入密碼(PIN)已超有效使用次數, 目前已被鎖住不能使用 
        ///          1116: 輸入晶片卡登入密碼(PIN)的逾時 (時間為 5 分鐘)</returns>
        public int Login(string PIN)
        {
            // Logs in with the PIN without any prompt; repeated wrong PINs can lock the card (code
            // 1115).
            return _jalterioSDObj.Login(PIN);
        }

        /// <summary>
        /// 登入微型 SD 卡
        /// </summary>
        /// <returns>0: 函式呼叫成功
        ///          1024: 未找到內政部 MOICA 加解密模組 
        ///          1025: 記憶體不足 
        ///          1026: 輸入參數不合法
        ///          1112: 使用者佔存中的 SecureMicroSD 
        ///          1113: 選擇輸入晶片卡登入密碼(PIN)的動作被使用者取消 
        ///          1114: 輸入的晶片卡登入密碼(PIN)不正確 
        ///          1115: 輸入的晶片卡登入密碼(PIN)已超有效使用次數, 目前已被鎖住不能使用 
        ///          1116: 輸入晶片卡登入密碼(PIN)的逾時 (時間為 5 分鐘)</returns>
        public int Login2()
        {
            return _jalterioSDObj.Login2();
        }

        /// <summary>
        /// 登出微型 SD 卡
        /// </summary>
        /// <returns>0: 函式呼叫成功
        ///          1024: 未找到內政部 MOICA 加解密模組 
        ///          1025: 記憶體不足 
        ///          1026: 輸入參數不合法
        ///          1117: 系統還未插入 microSD Token
        ///          1118: 指定 microSD Token 未執行登入動作</returns>
        public int Logout()
        {
            return _jalterioSDObj.Logout();
        }

        /// <summary>
        /// 結束 SD 卡的相關工作
        /// </summary>
        public void FinalizeSmartCard()
        {
            // Named FinalizeSmartCard so it does not clash with Object.Finalize; call Init again
            // before using the card afterwards.
            _jalterioSDObj.Finalize();
        }

        /// <summary>
        /// 取得最後一次呼叫金鑰相關函式結束時的回傳值
        /// </summary>
        public int GetLastRV()
        {
            return _jalterioSDObj.GetLastRV();
        }

        #endregion

        #region 作業模式
        /// <summary>
        /// 建立嵌入 microSD Token 資料的 PKCS #7 Signed Data
        /// </summary>
        /// <param name="HexData">指定待簽章的資料 (必須在指定的 CSP 中使用數位憑證)</param>
        /// <param name="EncAlgId">指定簽名的演算法</param>
        /// <returns>PKCS #7 Sigend Data (hex)，若函式呼叫失敗或系統異常則傳回空字串</returns>
        public string EncodeP7SignedDataByTokenHex(string HexData, int EncAlgId)
        {
            // Requires an earlier successful login; the result is an empty string on failure.
            return _jalterioSDObj.EncodeP7SignedDataByTokenHex(HexData, EncAlgId);
        }

        /// <summary>
        /// 解 PKCS #7 Signed Data (hex)並驗證簽章資料內容
        /// </summary>
        /// <param name="HexP7SignedData">PKCS #7 Signed Data (hex)</param>
        /// <returns>成功：True
        ///          失敗：False，同時異常訊息傳遞 jalterioMicroSDGetErrorMessage</returns>
        public bool DecodeP7SignedDataAndVerify(string HexP7SignedData)
        {
            // On false, read the reason from GetLastRV.
            return _jalterioSDObj.DecodeP7SignedDataAndVerify(HexP7SignedData);
        }

        /// <summary>
        /// 建立嵌入 microSD Token 資料的 PKCS #7 Enveloped Data
        /// </summary>
        /// <param name="HexData">指定待加密的資料內容(hex)</param>
        /// <param name="EncAlgId">指定加密的演算法</param>
        /// <returns>PKCS #7 Enveloped Data，若函式呼叫失敗或系統異常則傳回空字串</returns>
        public string EncodeP7EnvelopedDataByTokenHex(string HexData, int EncAlgId)
        {
            return _jalterioSDObj.EncodeP7EnvelopedDataByTokenHex(HexData, EncAlgId);
        }

        /// <summary>
        /// 解密 PKCS #7 Enveloped Data (hex)
        /// </summary>
        /// <param name="HexEnvData">指定 PKCS #7 Enveloped Data</param>
        public string DecodeP7EnvelopedDataByTokenHex(string HexEnvData)
        {
            // An empty string result means decryption failed.
            return _jalterioSDObj.DecodeP7EnvelopedDataByTokenHex(HexEnvData);
        }

        /// <summary>
        /// 使用公開金鑰加密
        /// </summary>
        /// <param name="HexData">待加密資料 (hex)</param>
        /// <param name="EncAlgId">指定加密演算法</param>
        /// <returns>經過加密的資料，若函式呼叫失敗或系統異常則傳回空字串 </returns>
        public string EncryptByPublicKey(string HexData, int EncAlgId)
        {
            return _jalterioSDObj.EncryptByPublicKey(HexData, EncAlgId);
        }

        /// <summary>
        /// 使用私密金鑰解密
        /// </summary>
        /// <param name="HexEncryptedData">待解密的資料 (此資料是經過公開金鑰加密過的)</param>
        /// <param name="EncAlgId">指定解密演算法</param>
        /// <returns>經過解密的資料，若函式呼叫失敗或系統異常則傳回空字串</returns>
        public string DecryptByPrivateKey(string HexEncryptedData, int EncAlgId)
        {
            return _jalterioSDObj.DecryptByPrivateKey(HexEncryptedData, EncAlgId);
        }

        /// <summary>
        /// 轉出 microSD Token 中的數位憑證
        /// </summary>
        /// <returns>數位憑證(hex)，若函式呼叫失敗或系統異常則傳回空字串</returns>
        public string ExportCertificateHex()
        {
            return _jalterioSDObj.ExportCertificateHex();
        }

        /// <summary>
        /// 變更晶片卡登入密碼
        /// </summary>
        /// <param name="OldPIN">舊晶片卡登入密碼</param>
        /// <param name="NewPIN">新晶片卡登入密碼</param>
        /// <returns>0: 函式呼叫成功
        ///          86: 晶片卡登入密碼不正確</returns>
        public int ChangePIN(string OldPIN, string NewPIN)
        {
            // Any failure, not only a wrong old PIN, is reported as 86.
            if (_jalterioSDObj.ChangePIN(OldPIN, NewPIN))
                return 0;
            else
                return 86; // 晶片卡登入密碼不正確
        }

        /// <summary>
        /// 產生金鑰及憑證申請資料
        /// </summary>
        /// <param name="KeySize">指定金鑰長度</param>
        /// <param name="DigestAlgId">指定金鑰產生時使用之 Digest 演算法 </param>
        /// <param name="SubjectDN">指定 Subject DN</param>
        /// <param name="SubjectAltName">可輸入 subjectAltName，為 OPTIONAL。若無輸入請傳入空字串</param>
        /// <returns>Base64 编码之 ASN.1 DER 格式 (PKCS #10)</returns>
        public string GenKeyAndCsr(int KeySize, int DigestAlgId, string SubjectDN,
            string SubjectAltName)
        {
            // Pass an empty string, not null, for SubjectAltName when it is not used.
            return _jalterioSDObj.GenKeyAndCsr(KeySize, DigestAlgId, SubjectDN, SubjectAltName);
        }

        /// <summary>
        /// 憑證下載
        /// </summary>
        /// <param name="CertHex">十六進位之憑證資料</param>
        public int ImportCert(string CertHex)
        {
            return _jalterioSDObj.ImportCert(CertHex);
        }

        #endregion

    }
}
