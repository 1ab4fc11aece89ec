/*
 * Wraps one jrsysPKCS11Class COM object and mirrors its token state in properties: whether the
 * library is initialised, the current slot, the normalised serial of the token in that slot, the
 * driver name, and a cache of parsed certificates grouped by token serial. Initialize must succeed
 * first. It loads the driver once and makes slot 0 current, and SetPresentSlot then moves between
 * slots, rewriting CurrentSlotId and CurrentSmartCardSn together. GetCerts walks every certificate
 * index the library reports and switches to each certificate's slot to learn its token serial. It
 * groups the certificates under that serial, then tries to make the earlier token current again.
 * Most other members pass their arguments to the COM object unchanged and return its result code
 * or hex string, with GetLastRV giving the reason for a failure, and FinalizeSmartCard shuts the
 * library down and resets all state.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using JRSYSMSCRYPTOLib;

namespace LanneTro
{
    /// <summary>
    /// Wraps the jrsysPKCS11Class COM object. It keeps the same init, slot and SN state as
    /// JalterioETokenClass, and adds AllCertDic, a per-token cache of certificates keyed by normalised
    /// SN.
    /// </summary>
    public class JalterioPKCS11Class
    {
        /// <summary>
        /// Creates the COM object before InitPara so every member has an object to forward to;
        /// unlike the two-argument constructor, no language is set.
        /// </summary>
        public JalterioPKCS11Class()
        {
            _jrsysP11Obj = new jrsysPKCS11Class();
            InitPara();
        }

        /// <summary>
        /// The finalizer body is empty, so garbage collection neither finalizes the library nor
        /// resets state; FinalizeSmartCard is the only member that calls the COM Finalize.
        /// </summary>
        ~JalterioPKCS11Class()
        {
        }

        /// <summary>
        /// Starts like the default constructor, then may pick the interface language: with
        /// IsDefaultLanguage true, Language is ignored and SetLangID is not called; otherwise 1
        /// selects Windows locale 1028 and every other value, 0 and negatives included, selects
        /// 1033.
        /// </summary>
        public JalterioPKCS11Class(bool IsDefaultLanguage, int Language)
        {
            _jrsysP11Obj = new jrsysPKCS11Class();
            InitPara();
            if (!IsDefaultLanguage)
            {
                switch (Language)
                {
                    case 0:   //en-us
                        _jrsysP11Obj.SetLangID(1033);
                        break;
                    case 1:   //zh-tw
                        _jrsysP11Obj.SetLangID(1028);
                        break;
                    default:   //default en-us
                        _jrsysP11Obj.SetLangID(1033);
                        break;
                }
            }
        }

        #region — 公共属性
        /// <summary>
        /// 当前连接的Token的槽号
        /// -1表示当前没有任何Token连接
        /// 0或者正整数表示当前槽号
        /// 值默认为-1
        /// </summary>
        public int CurrentSlotId { get; private set; }
        /// <summary>
        /// 当前连接的Token编号
        /// string.empty表示当前没有任何Token连接
        /// 值默认为Empty
        /// </summary>
        public string CurrentSmartCardSn { get; private set; }
        /// <summary>
        /// 当前初始化所使用的Token驱动文件的名称
        /// </summary>
        public string CurrentDriverName { get; private set; }
        /// <summary>
        /// DJ密码器是否已被成功初始化，只有成功初始化后才可以调用其他控件函数
        /// 值默认为false
        /// </summary>
        public bool AlreadyInit { get; set; }
        /// <summary>
        /// 所有相关的证书，字典的键为SN，值为具体的证书
        /// **************************************************
        /// 调用GetCerts后进行更新
        /// </summary>
        public Dictionary<string, List<X509Certificate2>> AllCertDic { get; private set; }

        #endregion

        #region — 内部变量
        /// <summary>
        /// Runs at construction, when Initialize throws, and in FinalizeSmartCard. AllCertDic
        /// becomes null rather than empty, so readers must check for null until GetCerts has filled
        /// it.
        /// </summary>
        private void InitPara()
        {
            AlreadyInit = false;                // 初始化为未初始化
            CurrentSlotId = -1;                 // 初始当前槽号为无Token连接
            CurrentSmartCardSn = string.Empty;  // 初始当前Token编号为Empty
            CurrentDriverName = string.Empty;   // 初始当前P11驱动目录为Empty
            AllCertDic = null;                  // 初始全部证书列表为Null
        }
        #endregion

        #region — Class Members that wrapped as com object
        /// <summary>
        /// The single COM object behind every member; it is assigned only in the constructors.
        /// </summary>
        private jrsysPKCS11Class _jrsysP11Obj;

        /// <summary>
        /// 初始化飞天密码器
        /// 注意：成功调用本方法后，则会自动更新CurrentSlotId和CurrentSmartCardSn
        /// </summary>
        /// <param name="P11DriverName">驱动文件名称，支持1024位与2048位。</param>
        /// <returns>
        /// 0- 成功
        /// 605- 驱动文件未找到
        /// 602- 驱动文件不正确
        /// 其他值表示调用相应的底层方法失败
        /// </returns>
        public int Initialize(string P11DriverName)
        {
            // An exception from any COM call resets all properties through InitPara, even when an
            // earlier call had already initialised the library. The exception is then rethrown as
            // a new Exception with the same message and the original as InnerException.
            try
            {
                // 第一步先初始化P11动态链接库，判断连接的Token的驱动是不是匹配
                int rv = 0;
                // The driver is loaded only until a call succeeds; later calls ignore
                // P11DriverName, keep the first CurrentDriverName and only refresh the slot and
                // serial number.
                if (!AlreadyInit)
                {
                    // Set before Init2 so that a throw inside it is undone by the catch block; a
                    // non-zero return code is undone just below, leaving the class as if never
                    // initialised.
                    AlreadyInit = true;
                    CurrentDriverName = P11DriverName;
                    rv = _jrsysP11Obj.Init2(P11DriverName);
                    if (rv != 0)
                    {
                        CurrentDriverName = string.Empty;
                        AlreadyInit = false;
                        return rv;
                    }
                }
                // 第二步设置当前Token连接的槽号
                CurrentSlotId = 0;
                // Slot 0 is taken as current before asking the library for present slots. If that
                // fails, the slot goes back to -1 but AlreadyInit stays true, so a later
                // Initialize skips the driver load and retries only the slot step.
                rv = _jrsysP11Obj.GetPresentSlots();
                if (rv != 0)
                {
                    CurrentSlotId = -1;
                    return rv;
                }
                // 第三步用本机连接的Token的编号
                CurrentSmartCardSn = _jrsysP11Obj.GetTokenSN();
                // An empty serial is not treated as an error by itself: the result then comes from
                // GetLastRV, while CurrentSlotId stays 0 and CurrentSmartCardSn keeps whatever
                // GetTokenSN returned.
                if (!string.IsNullOrEmpty(CurrentSmartCardSn))
                {
                    // Trimming and uppercasing give the form that SetPresentSlot(string) compares
                    // against and that GetCerts uses as dictionary key; for example " ab12 "
                    // becomes "AB12".
                    CurrentSmartCardSn = CurrentSmartCardSn.Trim().ToUpper();
                }
                else
                {
                    rv = _jrsysP11Obj.GetLastRV();
                }
                return rv;
            }
            catch (Exception ex)
            {
                InitPara();
                throw new Exception(ex.Message, ex);
            }
        }
        /// <summary>
        /// 当前加载的飞天密码器的slot槽数，当插入的token状态改变的时候，槽数会进行更新
        /// </summary>
        /// <returns></returns>
        public int GetPresentSlotCount()
        {
            // Serves as the exclusive upper bound of the scan in SetPresentSlot(string); no
            // initialisation check is made here.
            return _jrsysP11Obj.GetPresentSlotCount();
        }
        /// <summary>
        /// 设置本机当前正在操作的飞天智能卡的槽ID
        /// 注意：如果本操作执行成功了，则会自动更新CurrentSlotId和CurrentSmartCardSn
        /// </summary>
        /// <param name="SlotID">准备设置为当前值的SlotID</param>
        /// <returns>
        /// 0- 成功
        /// 224- 无指定的Token插入
        /// </returns>
        public int SetPresentSlot(int SlotID)
        {
            // When the library rejects the slot, CurrentSlotId and CurrentSmartCardSn keep their
            // previous values and the library's code is returned.
            int rv = _jrsysP11Obj.SetPresentSlot(SlotID);
            if (rv == 0)
            {
                // Set before the serial is read. If GetTokenSN then gives an empty serial, the
                // class points at SlotID with an empty CurrentSmartCardSn, and the result becomes
                // whatever GetLastRV reports.
                CurrentSlotId = SlotID;
                CurrentSmartCardSn = _jrsysP11Obj.GetTokenSN();
                if (!string.IsNullOrEmpty(CurrentSmartCardSn))
                {
                    CurrentSmartCardSn = CurrentSmartCardSn.Trim().ToUpper();
                }
                else
                {
                    rv = _jrsysP11Obj.GetLastRV();
                }
            }
            return rv;
        }
        /// <summary>
        /// 根据指定的Token编号，来设置本机当前正在操作的飞天智能卡的槽ID
        /// 注意：如果本操作执行成功了，则会自动更新CurrentSlotId和CurrentSmartCardSn
        /// </summary>
        /// <param name="Sn">客户端准备进行操作的指定的Token编号</param> 
        /// <returns>
        /// 0- 成功
        /// 224- 操作未初始化
        /// 其他值表示调用相应的底层方法失败
        /// </returns>
        public int SetPresentSlot(string Sn)
        {
            // Without a successful Initialize no slot is touched, and 224 is returned with all
            // state unchanged.
            if (!AlreadyInit)
            {
                return 224;
            }
            // With no slot at all nothing matches, which is 3 as below.
            int rv = 3;
            // Slots are tried in order from 0 to slotCount - 1, each through SetPresentSlot(int),
            // so the current slot and serial change as the scan goes. Example: with three slots
            // holding X, AB12 and CD34, Sn ab12 stops at slot 1 and returns 0; Sn ZZ tries all
            // three, returns 3 and leaves slot 2 current.
            int slotCount = GetPresentSlotCount();
            for (int i = 0; i < slotCount; i++)
            {
                rv = SetPresentSlot(i);
                // A slot that fails to switch ends the scan at once with its code, even when a
                // later slot holds the wanted token.
                if (rv != 0)
                {
                    return rv;
                }
                // 如果找到和输入的UsbKey编号一致的SlotId
                if (CurrentSmartCardSn == Sn.ToUpper())
                {
                    // A match returns 0 with the matching slot current. Sn is uppercased but not
                    // trimmed before the ordinal comparison with the normalised serial, so ab12
                    // matches AB12 while " AB12" never matches. A null Sn throws
                    // NullReferenceException once any slot has switched successfully.
                    return rv;
                }
                // Resetting to 3 after each non-matching slot makes a scan that finds nothing
                // report 3 instead of the 0 from the last successful switch.
                rv = 3;
            }
            return rv;
        }
        /// <summary>
        /// 和飞天智能卡建立起操作Session
        /// </summary>
        /// <returns>
        /// 0- 成功
        /// 其他非0值表示调用相应的底层方法失败
        /// </returns>
        public int OpenSession()
        {
            // Like the other session and login members, this reads and changes no state of the
            // class and returns the COM result code unchanged.
            return _jrsysP11Obj.OpenSession();
        }
        /// <summary>
        /// 关闭和飞天智能卡的操作Session
        /// </summary>
        /// <returns>
        /// 0- 成功
        /// 其他非0值表示调用相应的底层方法失败
        /// </returns>
        public int CloseSession()
        {
            return _jrsysP11Obj.CloseSession();
        }

        /// <summary>
        /// 弹出新的确认窗口等待用户进入PIN码
        /// </summary>
        /// <param name="Title">客户端程序自定义的标题，如果为null，则显示默认的标题</param>
        /// <param name="Description">客户端程序自定义的正文，如果为null，则显示默认的正文</param>
        /// <returns>
        /// 0- 成功
        /// 0x80028003- 用户取消输入
        /// 其他非0值表示调用相应底层方法失败
        /// </returns>
        public int LoginEx(string Title, string Description)
        {
            return _jrsysP11Obj.LoginEx(Title, Description);
        }
        /// <summary>
        /// 飞天智能卡检验UserPIN
        /// </summary>
        /// <param name="PIN">用户PIN码</param>
        /// <returns>
        /// 0- 成功
        /// 其他非0值表示调用相应的底层方法失败
        /// </returns>
        public int Login(string PIN)
        {
            return _jrsysP11Obj.Login(PIN);
        }

        /// <summary>
        /// 注销飞天智能卡的当前用户
        /// </summary>
        /// <returns>
        /// 0- 成功
        /// 其他非0值表示调用相应的底层方法失败
        /// </returns>
        public int Logout()
        {
            return _jrsysP11Obj.Logout();
        }
        /// <summary>
        /// 反初始化飞天密码器
        /// </summary>
        public void FinalizeSmartCard()
        {
            // The null check guards only the COM call; InitPara runs in both cases. Afterwards
            // AlreadyInit is false and AllCertDic is null, and Initialize must succeed again
            // before SetPresentSlot(string) does anything.
            if (_jrsysP11Obj != null)
            {
                _jrsysP11Obj.Finalize();
            }
            InitPara();
        }

        /// <summary>
        /// 获取当前Token 的TokenInfo信息
        /// </summary>
        /// <returns>当前Token 的TokenInfo信息，九个域之间用分号隔开，依次为：TokenName，SN，FreeSize，TotalSize，Manufacture，Model，FirmwareRevision，HardRevision，CurrentSlotId</returns>
        public string GetTokenInfo()
        {
            // 获取Token的状态信息
            string[] strings = _jrsysP11Obj.GetTokenInfo().Split(';');

            // 用于保存最终要返回的值
            string tokenName = strings.Length > 0 && !string.IsNullOrEmpty(strings[0]) ? strings[0].Trim() : string.Empty;
            // The serial comes from CurrentSmartCardSn rather than from the raw info, so it is
            // empty until Initialize or SetPresentSlot has read a token serial. Each raw field is
            // read only when the split array is long enough and the field is non-empty, so a short
            // or empty info string gives empty fields instead of an IndexOutOfRangeException.
            string sn = CurrentSmartCardSn;
            // Fields 11 and 12 go through Convert.ToInt64, which drops leading zeros; for example
            // " 0065536" becomes 65536. Text that is not a 64-bit integer throws FormatException
            // or OverflowException out of this method.
            string freeSize = strings.Length > 11 && !string.IsNullOrEmpty(strings[11]) ? Convert.ToInt64(strings[11].Trim()).ToString() : string.Empty;
            string totalSize = strings.Length > 12 && !string.IsNullOrEmpty(strings[12]) ? Convert.ToInt64(strings[12].Trim()).ToString() : string.Empty;
            string manufacture = strings.Length > 1 && !string.IsNullOrEmpty(strings[1]) ? strings[1].Trim() : string.Empty;
            string model = strings.Length > 2 && !string.IsNullOrEmpty(strings[2]) ? strings[2].Trim() : string.Empty;
            string firmwareHigh = strings.Length > 15 && !string.IsNullOrEmpty(strings[15]) ? strings[15].Trim() : string.Empty;
            string firmwareLow = strings.Length > 16 && !string.IsNullOrEmpty(strings[16]) ? strings[16].Trim() : string.Empty;
            // Joined as high.low: raw fields 15 and 16 of 2 and 10 give 2.10, and when both are
            // missing the result is a lone dot. The hardware revision below is built the same way
            // from fields 17 and 18.
            string firmwareRevision = string.Format("{0}.{1}", firmwareHigh, firmwareLow);
            string hardwareHigh = strings.Length > 17 && !string.IsNullOrEmpty(strings[17]) ? strings[17].Trim() : string.Empty;
            string hardwareLow = strings.Length > 18 && !string.IsNullOrEmpty(strings[18]) ? strings[18].Trim() : string.Empty;
            string hardRevision = string.Format("{0}.{1}", hardwareHigh, hardwareLow);
            string currentSlotId = CurrentSlotId.ToString();

            // The result always has nine fields in the documented order. With an empty raw string,
            // no serial and slot -1 it reads ;;;;;;.;.;-1.
            return string.Format("{0};{1};{2};{3};{4};{5};{6};{7};{8}", tokenName, sn, freeSize, totalSize, manufacture, model, firmwareRevision, hardRevision, currentSlotId);
        }
        /// <summary>
        /// 获取所有Token中的证书，并根据SN保存到一个字典中
        /// </summary>
        /// <returns>
        /// -1： 失败，可用GetLastRV判断失败原因
        /// 其他值表示获取到的证书数量
        /// </returns>
        public int GetCerts()
        {
            // A count of zero or less returns -1 at once and leaves AllCertDic as it was, which
            // may be null or the result of an earlier call.
            int certCount = _jrsysP11Obj.GetCerts();
            if (certCount <= 0)
            {
                return -1;
            }

            // 保存SetPresetSlot之前的Token编号
            string originalSn = CurrentSmartCardSn;

            // 获取AllCertDic
            AllCertDic = new Dictionary<string, List<X509Certificate2>>();
            // AllCertDic has just been replaced, so certificates from an earlier call are dropped.
            // The hex certificate is passed through this helper's HexStringToBinary, and
            // X509Certificate2 parses the result.
            JalterioUtilsClass jrsysUtilsObj = new JalterioUtilsClass();
            for (int i = 0; i < certCount; i++)
            {
                // Certificate indices run from 0 to certCount - 1, and an index whose slot lookup
                // gives -1 is skipped.
                int index = GetSlotIndexByCertIndex(i);
                if (index != -1)
                {
                    string certHex = GetCertByIndex(i);
                    if (!string.IsNullOrEmpty(certHex))
                    {
                        // If X509Certificate2 throws CryptographicException on bytes it cannot
                        // parse, the exception leaves this method with the dictionary partly
                        // filled and the earlier token not made current again.
                        X509Certificate2 cert = new X509Certificate2(jrsysUtilsObj.HexStringToBinary(certHex));
                        List<X509Certificate2> certs = null;
                        // Switching to the certificate's slot is how its token serial is found,
                        // since CurrentSmartCardSn after the switch becomes the key. If the switch
                        // fails, the parsed certificate is dropped. Example: certificates 0 and 1
                        // in slot 0 of token AB12 and certificate 2 in slot 1 of token CD34 give
                        // AB12 with two certificates and CD34 with one.
                        if (SetPresentSlot(index) == 0)
                        {
                            //根据CurrentSn获取相关证书字典，判断是否已经存储相关证书，如果存储则进行记录
                            if (AllCertDic.TryGetValue(CurrentSmartCardSn, out certs))
                            {
                                certs.Add(cert);
                            }
                            else
                            {
                                AllCertDic.Add(CurrentSmartCardSn, new List<X509Certificate2>() { cert });
                            }
                        }
                        else
                        {
                            continue;
                        }
                    }
                }
            }

            // 恢复SetPresetSlot之前的Token
            SetPresentSlot(originalSn);

            // The preceding SetPresentSlot(originalSn) result is ignored, so if the earlier token
            // is not found again, the current slot is whichever the scan left. The count returned
            // is the library's, not the number stored: of 3 reported certificates with one empty
            // hex string, AllCertDic holds 2.
            return certCount;
        }
        /// <summary>
        /// 通过证书的索引获取Token中的证书，编码方式为HEX
        /// </summary>
        /// <param name="index">证书的索引，从0开始</param>
        /// <returns>如果失败则返回空字符串，可通过GetLastRV判断失败原因</returns>
        public string GetCertByIndex(int index)
        {
            return _jrsysP11Obj.GetCertByIndex(index);
        }
        /// <summary>
        /// 通过证书序号获取证书所在的SlotID
        /// </summary>
        /// <param name="index">证书序号，从0开始计数</param>
        /// <returns>SlotID号，如果是-1则说明传入的参数有误</returns>
        public int GetSlotIndexByCertIndex(int index)
        {
            // The slot index is kept only when GetLastRV, read right after the call, reports 0,
            // and any other code maps to -1. For example, a last code of 0 with slot 2 gives 2.
            int slotIndex = _jrsysP11Obj.GetSlotIndexByCertIndex(index);
            if (GetLastRV() == 0)
            {
                return slotIndex;
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// 取得内部错误代质，查询最近一次操作失败的错误代码号
        /// </summary>
        /// <returns>错误代码表示的结果</returns>
        public int GetLastRV()
        {
            return _jrsysP11Obj.GetLastRV();
        }
        /// <summary>
        /// 用Token中的默认证书对Data2BSigned数据签名，编码格式要求为Hex编码
        /// 注意：以该编码生产的P7数据，先进行P7和P10解码，要到第三手数据后才能开始验签
        /// </summary>
        /// <param name="IsSilent">是否屏蔽底层弹出的输入PIN码的界面 0--不屏蔽 1--屏蔽</param>
        /// <param name="DigestAlg">摘要算法ID 1--MD5 2--SHA1</param>
        /// <param name="Data2BSigned">需要签名的原文数据</param>
        /// <returns>成功时返回签名后的数据，编码方式为Hex，失败时返回空字符串，可通过GetLastRV获取失败原因</returns>
        /// <remarks>即将废弃</remarks>
        [Obsolete("Use 'EncodeP7SignedDataByTokenHexWithCertChain' instead")]
        public string EncodeP7SignedDataByTokenHex(int IsSilent, int DigestAlg, string Data2BSigned)
        {
            // This and the other signing, enveloping and certificate members read and change no
            // state of the class. Which token they act on is left to the COM object, whose current
            // slot was last set through Initialize or SetPresentSlot.
            return _jrsysP11Obj.EncodeP7SignedDataByTokenHex(IsSilent, DigestAlg, Data2BSigned);
        }
        /// <summary>
        /// 用Token中的默认证书对Data2BSigned数据签名，编码格式要求为Hex编码
        /// 注意：以该编码生产的P7数据，先进行P7和P10解码，要到第三手数据后才能开始验签
        /// </summary>
        /// <param name="IsSilent">是否屏蔽底层弹出的输入PIN码的界面 0--不屏蔽 1--屏蔽</param>
        /// <param name="DigestAlg">摘要算法ID 1--MD5 2--SHA1</param>
        /// <param name="Data2BSigned">需要签名的原文数据</param>
        /// <param name="IsCertChainNeeded">是否需要获取证书链数据</param>
        /// <returns>成功时返回签名后的数据，编码方式为Hex，失败时返回空字符串，可通过GetLastRV获取失败原因</returns>
        public string EncodeP7SignedDataByTokenHexWithCertChain(int IsSilent, int DigestAlg, string Data2BSigned, int IsCertChainNeeded)
        {
            return _jrsysP11Obj.EncodeP7SignedDataByTokenHexWithCertChain(IsSilent, DigestAlg, Data2BSigned, IsCertChainNeeded);
        }
        /// <summary>
        /// 用Token中指定的证书对数据编码为P7SignedData
        /// </summary>
        /// <param name="CertHexSN">要用于对数据进行数字签名的证书的Hex。同时要求编码格式为Hex编码</param>
        /// <param name="DigestAlg">摘要算法ID 1--MD5 2--SHA1</param>
        /// <param name ="Data2BSigned">对该数据进行数进行P7Sign的数据</param>
        /// <returns>如果操作成功，则返回用P7编码的结果数据，编码格式是HEX，否则返回空字符串</returns>
        public string EncodeP7SignedDataByTokenCertSN(string CertHexSN, int DigestAlg, string Data2BSigned)
        {
            return _jrsysP11Obj.EncodeP7SignedDataByTokenCertSN(CertHexSN, DigestAlg, Data2BSigned);
        }
        /// <summary>
        /// 用Token中的默认证书对Digest摘要数据签名
        /// </summary>
        /// <param name="IsSilent">是否屏蔽底层弹出的输入PIN码的界面 0--不屏蔽 1--屏蔽</param>
        /// <param name="DigestAlg">摘要算法ID 1--MD5 2--SHA1</param>
        /// <param name="Digest2BSigned">需要签名的hash摘要数据</param>
        /// <returns>成功时返回签名后的数据</returns>
        public string EncodeP7SignedDigestByTokenHex(int IsSilent, int DigestAlg, string Digest2BSigned)
        {
            return _jrsysP11Obj.EncodeP7SignedDigestByTokenHex(IsSilent, DigestAlg, Digest2BSigned);
        }
        /// <summary>
        /// 用Token中指定的证书对电子摘要进行P7SignedData编码
        /// </summary>
        /// <param name="HexSN">要用于对数据进行P7Sign的证书的HEXSN</param>
        /// <param name="DigestAlg">摘要算法ID 1--MD5 2--SHA1</param>
        /// <param name="Digest2BSigned">需要签名的hash摘要数据</param>
        /// <returns>成功时返回签名后的数据，失败时返回空字符串，可通过GetLastRV获取失败原因</returns>
        public virtual string EncodeP7SignedDigestByTokenCertSN(string HexSN, int DigestAlg, string Digest2BSigned)
        {
            return _jrsysP11Obj.EncodeP7SignedDigestByTokenCertSN(HexSN, DigestAlg, Digest2BSigned);
        }
        /// <summary>
        /// 用Token中的默认证书对Hex数据进行信封
        /// </summary>
        /// <param name="IsSilent">是否屏蔽底层弹出的输入PIN码的界面 0--不屏蔽 1--屏蔽</param>
        /// <param name="SKeyAlg">对称密钥算法，1--DES 2--3DES 3--RC2 4--RC4 5--AES128 6--AES256</param>
        /// <param name="HexData">需要信封的HEX数据，表示元数据（要求hex编码）</param>
        /// <returns>
        /// 成功时返回信封后的数据
        /// 否则返回空字符串
        /// </returns>
        public string EncodeP7EnvelopedDataByTokenHex(int IsSilent, int SKeyAlg, string HexData)
        {
            return _jrsysP11Obj.EncodeP7EnvelopedDataByTokenHex(IsSilent, SKeyAlg, HexData);
        }
        /// <summary>
        /// 对信封数据用Token中的默认证书的私钥进行解信封
        /// </summary>
        /// <param name="IsSilent">是否屏蔽底层弹出的输入PIN码的界面 0--不屏蔽 1--屏蔽</param>
        /// <param name="HexP7EnvelopedData">要解密的信封数据（要求hex编码）</param>
        /// <returns>成功时返回解信封后的原数据</returns>
        public string DecodeP7EnvelopedDataByTokenHex(int IsSilent, string HexP7EnvelopedData)
        {
            return _jrsysP11Obj.DecodeP7EnvelopedDataByTokenHex(IsSilent, HexP7EnvelopedData);
        }
        /// <summary>
        /// 用Token中的信封证书安全加密文件，获取P7信封后数据
        /// </summary>
        /// <param name="IsSilent">是否屏蔽底层弹出的输入PIN码的界面 0--不屏蔽 1--屏蔽</param>
        /// <param name="SKeyAlg">对称密钥算法，1--DES 2--3DES 3--RC2 4--RC4 5--AES128 6--AES256</param>
        /// <param name="SourceDataFilePath">源文件的路径，完整路径，不支持相对路径</param>
        /// <param name="P7EnvelopedDataFilePath">信封后的数据保存路径，完整路径，不支持相对路径</param>
        /// <returns>成功时返回0</returns>
        public int EncodeP7EnvelopedDataByToken_FileToFile(int IsSilent, int SKeyAlg, string SourceDataFilePath, string P7EnvelopedDataFilePath)
        {
            return _jrsysP11Obj.EncodeP7EnvelopedDataByToken_FileToFile(IsSilent, SKeyAlg, SourceDataFilePath, P7EnvelopedDataFilePath);
        }
        /// <summary>
        /// 用Token中的信封证书安全解密文件，获取P7解密后的数据
        /// </summary>
        /// <param name="IsSilent">是否屏蔽底层弹出的输入PIN码的界面 0--不屏蔽 1--屏蔽</param>
        /// <param name="P7EnvelopedDataFilePath">信封后的数据源文件的路径，完整路径，不支持相对路径</param>
        /// <param name="DecryptedDataFilePath">解密后的数据保存路径，完整路径，不支持相对路径</param>
        /// <returns>成功时返回0</returns>
        public int DecodeP7EnvelopedDataByToken_FileToFile(int IsSilent, string P7EnvelopedDataFilePath, string DecryptedDataFilePath)
        {
            return _jrsysP11Obj.DecodeP7EnvelopedDataByToken_FileToFile(IsSilent, P7EnvelopedDataFilePath, DecryptedDataFilePath);
        }
        /// <summary>
        /// 获取当前Slot中公私钥
        /// </summary>
        /// <returns></returns>
        public string GetCorrespondingCertValueHex()
        {
            return _jrsysP11Obj.GetCorrespondingCertValueHex();
        }
        /// <summary>
        /// 获取当前Token中的默认证书（用于信封）
        /// </summary>
        /// <param name="IsSilent">是否屏蔽底层弹出的输入PIN码的界面 0--不屏蔽 1--屏蔽</param>
        /// <returns>默认证书（用于信封）编码的HEX字符串</returns>
        public string GetEncCertHex(int IsSilent)
        {
            return _jrsysP11Obj.GetEncCertHex(IsSilent);
        }
        /// <summary>
        /// 获取Token中的默认证书（用于签名）
        /// </summary>
        /// <param name="IsSilent">是否屏蔽底层弹出的输入PIN码的界面 0--不屏蔽 1--屏蔽</param>
        /// <returns>默认证书（用于签名）编码的HEX字符串</returns>
        public string GetSignCertHex(int IsSilent)
        {
            return _jrsysP11Obj.GetSignCertHex(IsSilent);
        }
        /// <summary>
        /// 从PFX中导入私钥和证书以支持单用用户的SSL
        /// </summary>
        /// <param name="CertLabel">证书标识，长度小于32</param>
        /// <param name="KeyLabel">私钥标识，长度小于32</param>
        /// <param name="HexPfx">HEX编码的PFX数据，要求Paded PKCS1编码</param>
        /// <param name="PfxPassword">对HEX编码的PFX数据进行BASE64编码，然后3DESECB解密</param>
        /// <returns>
        /// 0- 成功
        /// 0x8002801D - CKR_PIN_INCORRECT
        /// 其他非0值表示调用相应的底层方法失败
        /// </returns>
        public int ImportKeyPairAndCertFromPFX(string CertLabel, string KeyLabel, string HexPfx, string PfxPassword)
        {
            // Key and certificate changes made here, in DeleteKeyAndCert and in the certificate
            // imports do not show up in AllCertDic until GetCerts runs again.
            return _jrsysP11Obj.ImportKeyPairAndCertFromPFX(CertLabel, KeyLabel, HexPfx, PfxPassword);
        }
        /// <summary>
        /// 通过用户证书序列号在Token中删除相应的密钥对和证书的操作函数
        /// </summary>
        /// <param name="HexSN">用户证书序列号</param>
        /// <returns>成功时返回0，否则返回非0，可通过GetLastRV判断失败原因</returns>
        public int DeleteKeyAndCert(string HexSN)
        {
            return _jrsysP11Obj.DeleteKeyAndCert(HexSN);
        }
        /// <summary>
        /// 生成密钥对和P10证书请求
        /// </summary>
        /// <param name="KeyLenInBits">密钥对长度，支持1024和2048长度</param>
        /// <param name="KeyUsage">密钥用法，如果为空，则为0</param>
        /// <param name="DigestAlgId">摘要算法ID 1--MD5 2--SHA1</param>
        /// <param name="KeyLabel">密钥对标识字符串名称，长度应小于32字节</param>
        /// <param name="ContainerName">容器名称，如果为空，会根据系统时间产生容器名字，长度小于99字节</param>
        /// <param name="SubjectDN">证书使用者名称</param>
        /// <param name="SubjectAltName">证书主题复选名</param>
        /// <returns>成功生成时返回P10的Base64编码数据，否则返回空的string</returns>
        public string GenKeyAndCsr(int KeyLenInBits, int KeyUsage, int DigestAlgId, string KeyLabel, string ContainerName, string SubjectDN, string SubjectAltName)
        {
            return _jrsysP11Obj.GenKeyAndCsr(KeyLenInBits, KeyUsage, DigestAlgId, KeyLabel, ContainerName, SubjectDN, SubjectAltName);
        }
        /// <summary>
        /// 根据已生成密钥对的公钥索引生成P10证书请求
        /// 注意：本函数的参数除了公钥已经固定存在，其他参数和GenKeyAndCsr函数一模一样
        /// </summary>
        /// <param name="KeyLabel">密钥对标识字符串名称，长度应小于32字节</param>
        /// <param name="DigestAlgId">摘要算法ID 1--MD5 2--SHA1</param>
        /// <param name="SubjectDN">证书使用者名称</param>
        /// <param name="SubjectAltName">证书主题复选名</param>
        /// <returns>成功生成时返回P10的Base64编码数据，否则返回空的string</returns>
        public string GenCsrByPublicKeyLabel(string KeyLabel, int DigestAlgId, string SubjectDN, string SubjectAltName)
        {
            return _jrsysP11Obj.GenCsrByPublicKeyLabel(KeyLabel, DigestAlgId, SubjectDN, SubjectAltName);
        }
        /// <summary>
        /// 用户导入证书到Token中的证书对象
        /// </summary>
        /// <param name="CertLabel">证书标识字符串长度应小于32</param>
        /// <param name="ContainerName">容器名称，用于关联证书</param>
        /// <param name="HexCert">证书HEX编码字符串；CERT_USAGE_SIGN<1> 签名证书，CERT_USAGE_ENCRYPT<0> 加密证书</param>
        /// <returns>
        /// 0- 成功
        /// 其他值表示调用相应的底层方法失败
        /// </returns>
        public int ImportCertificate(string CertLabel, string ContainerName, string HexCert)
        {
            return _jrsysP11Obj.ImportCertificate(CertLabel, ContainerName, HexCert);
        }
        /// <summary>
        /// 用户导入证书到Token中的证书对象
        /// </summary>
        /// <param name="CertLabel">证书标识字符串长度应小于32</param>
        /// <param name="HexCert">证书HEX编码字符串</param>
        /// <returns>
        /// 0- 成功
        /// 其他值表示调用相应的底层方法失败
        /// </returns>
        public int ImportCertificate2(string CertLabel, string HexCert)
        {
            return _jrsysP11Obj.ImportCertificate2(CertLabel, HexCert);
        }
        /// <summary>
        /// 为了支持服务器端泛语会话，而导入的会话密钥（SKS）
        /// </summary>
        /// <param name="CertLabel">证书标签（32字节以内）</param>
        /// <param name="KeyLabel">私钥标签（32字节以内）</param>
        /// <param name="SessionLabel">会话密钥标签（32字节以内）</param>
        /// <param name="HexEncPfx">经EnvelopePadPKCS1Encode编码过且Base64编码过的服务器端Pfx数据</param>
        /// <param name="PfxPassword">HEX编码的字符串会话密码，服务器利用智能卡中的3DESECB加密密钥加密</param>
        /// <returns>
        /// 0- 成功
        /// 0x8002801D - CKR_PIN_INCORRECT
        /// 其他非0值表示调用相应的底层方法失败
        /// </returns>
        public int ImportSKS(string CertLabel, string KeyLabel, string SessionLabel, string HexEncPfx, string PfxPassword)
        {
            return _jrsysP11Obj.ImportSKS(CertLabel, KeyLabel, SessionLabel, HexEncPfx, PfxPassword);
        }
        /// <summary>
        /// 通过SessionLabel查询和SKS绑定的相应证书的信息
        /// </summary>
        /// <param name="SessionLabel">会话密钥标签（32字节以内）</param>
        /// <returns>成功时返回与SKS绑定的相应证书的内容</returns>
        public string GetSInfo(string SessionLabel)
        {
            return _jrsysP11Obj.GetSInfo(SessionLabel);
        }
        /// <summary>
        /// 查找Token中包含的RSA公钥的数量
        /// </summary>
        /// <returns>返回公钥数量，如果返回0则获取失败</returns>
        public int FindRSAPublicKey()
        {
            return _jrsysP11Obj.FindRSAPublicKey();
        }
        /// <summary>
        /// 通过RSA公钥的序号获取Token中RSA公钥对的模数和指数的HEX编码字符串，指数2字节，模数至少一直补充到512字节，通过详细分析USBKEY的固件的数据来看
        /// </summary>
        /// <param name="index">序号（从0开始）</param>
        /// <returns>返回Hex编码字符串，如果为空则获取失败</returns>
        public string GetRSAPublicKeyHexByIndex(int index)
        {
            // Valid indices start at 0 and go up to one less than the count FindRSAPublicKey
            // returns.
            return _jrsysP11Obj.GetRSAPublicKeyHexByIndex(index);
        }
        /// <summary>
        /// 通过RSA公钥的标识符来获取与之相关的Token中RSA公钥对的模数和指数的HEX编码字符串，指数2字节，模数至少一直补充到512字节，通过详细分析USBKEY的固件的数据来看
        /// </summary>
        /// <param name="KeyLabel">公钥标识符，长度少于32字节</param>
        /// <returns>返回Hex编码字符串，如果为空则获取失败</returns>
        public string GetRSAPublicKeyHexByLabel(string KeyLabel)
        {
            return _jrsysP11Obj.GetRSAPublicKeyHexByLabel(KeyLabel);
        }

        #endregion
    }

}
