using System;
using JRSYSSACLib;

namespace LanneTro
{
    /// <summary>
    /// Wraps the jrsysETokenClass COM object. The init flag, slot and SN are kept in this wrapper,
    /// so they reflect only calls made through this instance.
    /// </summary>
    public class JalterioETokenClass
    {
        public JalterioETokenClass()
        {
            // Each instance owns its own COM object. InitPara then starts it as not initialised
            // with no slot selected.
            _jrsysETokenObj = new jrsysETokenClass();
            InitPara();
        }

        ~JalterioETokenClass()
        {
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

        #endregion

        #region — 内部变量
        /// <summary>
        /// Resets only the wrapper's state (flag false, slot -1, empty SN and driver name). The COM
        /// object is not touched.
        /// </summary>
        private void InitPara()
        {
            AlreadyInit = false;                // 初始化为未初始化
            CurrentSlotId = -1;                 // 初始当前槽号为无Token连接
            CurrentSmartCardSn = string.Empty;  // 初始当前Token编号为Empty
            CurrentDriverName = string.Empty;   // 初始当前P11驱动目录为Empty
        }
        #endregion

        #region — Class Members that wrapped as com object
        private jrsysETokenClass _jrsysETokenObj;

        /// <summary>
        /// 获取飞天密码器的版本信息
        /// </summary>
        /// <returns></returns>
        public string GetVersionInfo()
        {
            return _jrsysETokenObj.GetVersionInfo();
        }

        /// <summary>
        /// 初始化飞天密码器
        /// </summary>
        /// <param name="P11DriverName">驱动文件名称，支持1024位与2048位。</param>
        /// <returns>
        /// 0- 成功
        /// 605- 驱动文件未找到
        /// 602- 驱动文件不正确
        /// </returns>
        public int Initialize(string P11DriverName)
        {
            try
            {
                // 第一步先初始化P11动态链接库，判断连接的Token的驱动是不是匹配
                int rv = 0;
                // The driver is loaded at most once per instance. When AlreadyInit is already
                // true, Init is skipped, P11DriverName is ignored and CurrentDriverName keeps the
                // earlier name. Only the slot and SN steps run again.
                if (!AlreadyInit)
                {
                    // The flag and name are set before Init and rolled back on a non-zero code, so
                    // a failed load leaves the instance as if it was never initialised.
                    AlreadyInit = true;
                    CurrentDriverName = P11DriverName;
                    rv = _jrsysETokenObj.Init(P11DriverName);
                    if (rv != 0)
                    {
                        CurrentDriverName = string.Empty;
                        AlreadyInit = false;
                        return rv;
                    }
                }
                // 第二步设置当前Token连接的槽号
                CurrentSlotId = 0;
                // CurrentSlotId was set to 0 just above. It falls back to -1 only when
                // GetPresentSlots fails.
                rv = _jrsysETokenObj.GetPresentSlots();
                if (rv != 0)
                {
                    CurrentSlotId = -1;
                    return rv;
                }
                // 第三步用本机连接的Token的编号
                CurrentSmartCardSn = _jrsysETokenObj.GetTokenSN();
                // The SN is trimmed and upper-cased so SetPresentSlot(string) can compare it with
                // Sn.ToUpper(). When the SN comes back empty, the result is whatever GetLastRV
                // reports, and CurrentSlotId stays 0.
                if (!string.IsNullOrEmpty(CurrentSmartCardSn))
                {
                    CurrentSmartCardSn = CurrentSmartCardSn.Trim().ToUpper();
                }
                else
                {
                    rv = _jrsysETokenObj.GetLastRV();
                }
                return rv;
            }
            catch (Exception ex)
            {
                // Any exception wipes all state, including AlreadyInit, so the next Initialize
                // calls Init again. The original exception is kept as InnerException.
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
            return _jrsysETokenObj.GetPresentSlotCount();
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
            int rv = _jrsysETokenObj.SetPresentSlot(SlotID);
            // On a non-zero code, CurrentSlotId and CurrentSmartCardSn keep their previous values.
            // On success with an empty SN, the slot still changes, the SN becomes empty, and the
            // GetLastRV code is returned.
            if (rv == 0)
            {
                CurrentSlotId = SlotID;
                CurrentSmartCardSn = _jrsysETokenObj.GetTokenSN();
                if (!string.IsNullOrEmpty(CurrentSmartCardSn))
                {
                    CurrentSmartCardSn = CurrentSmartCardSn.Trim().ToUpper();
                }
                else
                {
                    rv = _jrsysETokenObj.GetLastRV();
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
            // Requires a successful Initialize first. Sn must not be null, because Sn.ToUpper()
            // below would throw NullReferenceException.
            if (!AlreadyInit)
            {
                return 224;
            }
            // With no slot at all nothing matches, which is 3 as below.
            int rv = 3;
            int slotCount = GetPresentSlotCount();
            for (int i = 0; i < slotCount; i++)
            {
                // Each probe switches the current slot. The search stops at the first slot that
                // cannot be selected and returns that code. Without a match, the current slot is
                // left on the last slot tried.
                rv = SetPresentSlot(i);
                if (rv != 0)
                {
                    return rv;
                }
                // 如果找到和输入的UsbKey编号一致的SlotId
                if (CurrentSmartCardSn == Sn.ToUpper())
                {
                    return rv;
                }
                // Marks that the slot just probed did not match, so the loop returns 3 when no
                // later slot matches.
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
            return _jrsysETokenObj.OpenSession();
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
            return _jrsysETokenObj.CloseSession();
        }

        /// <summary>
        /// 飞天智能卡校验用户PIN码（用于保护非公开信息）
        /// </summary>
        /// <param name="PIN">用户PIN码</param>
        /// <returns>
        /// 0- 成功
        /// 其他非0值表示调用相应的底层方法失败
        /// </returns>
        public int Login(string PIN)
        {
            return _jrsysETokenObj.Login(PIN);
        }

        /// <summary>
        /// 飞天智能卡校验SO PIN（Security Officer Key）
        /// </summary>
        /// <param name="SOPIN">SOPIN</param>
        /// <returns>
        /// 0- 成功
        /// 其他非0值表示调用相应的底层方法失败
        /// </returns>
        public int LoginSO(string SOPIN)
        {
            return _jrsysETokenObj.LoginSO(SOPIN);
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
            return _jrsysETokenObj.Logout();
        }
        /// <summary>
        /// 反初始化飞天密码器
        /// </summary>
        public void FinalizeSmartCard()
        {
            _jrsysETokenObj.Finalize();
            // Runs after Finalize on the COM object. Clearing AlreadyInit here makes the next
            // Initialize load the driver again.
            InitPara();
        }

        /// <summary>
        /// 设置飞天智能卡的名称（比如声明该卡的用途），最大不得超过50字节
        /// </summary>
        /// <param name="Label">飞天智能卡的名称</param>
        /// <returns>
        /// 0- 成功
        /// 其他非0值表示调用相应的底层方法失败
        /// </returns>
        public int SetTokenName(string Label)
        {
            return _jrsysETokenObj.SetTokenName(Label);
        }
        /// <summary>
        /// 初始化飞天智能卡的安全属性（包括写入Token名称，设置SOPIN，设置用户PIN码）
        /// </summary>
        /// <remarks>
        /// 相关API函数：
        /// C_Init2
        /// C_InitToken
        /// C_OpenSession
        /// C_LoginEx
        /// C_Finalize
        /// </remarks>
        public virtual int InitToken(string TokenName, string SOPIN, int SORetryCnt, string UserPIN, int UserRetryCnt, bool ToBeChanged, int MinLen, int HistorySize, int MaxRepeat, string PINRule)
        {
            int rv = _jrsysETokenObj.InitToken(TokenName, SOPIN, SORetryCnt, UserPIN, UserRetryCnt, ToBeChanged, MinLen, HistorySize, MaxRepeat, PINRule);
            if (rv == 0)
            {
                // After a successful InitToken, the flag is cleared so the next Initialize calls
                // Init again. CurrentSlotId, SN and driver name are left as they were.
                AlreadyInit = false;
            }
            return rv;
        }
        /// <summary>
        /// 完成Token的解锁工作
        /// 注意，该过程需要调用2次先前的解锁函数
        /// </summary>
        /// <param name="Response">Token分配给调用进程的challenge</param>
        /// <param name="NewPIN">设置新的解锁密码</param>
        /// <param name="Is">解锁类型，可以取以下几个值：
        /// USER_PIN_LOCKED 解锁指定的解锁USER PIN码；
        /// USER_PIN_TO_BE_CHANGED 解锁指定的解锁USER PIN码并要求修改，这样当USER下次登录的时候就会自动弹出要求修改PIN的窗口
        /// JBLOCK_TYPE_APPLICATION_ROOT 解锁所有的Token数据，这时候预放的PIN是应用程序的根目录
        /// 以及当用户PIN码被特殊锁住的时候，UnlockPINCode、UnlockUserPIN、UnlockUserPINToBeChanged这3个函数全部无法解除锁定，且UnlockUserPIN、UnlockUserPINToBeChanged这2个函数通过服务器应答的解锁密码可以解除用户PIN码被锁，
        /// 但这时候CKR返回值是USER_PIN_SPECIALLOCKED，不过调用UnlockWithAppRootPIN解锁函数可以完全解除锁定
        /// </param>
        /// <returns>
        /// 0- 成功
        /// 其他非0值表示调用相应的底层方法失败
        /// </returns>
        public int UnlockComplete(string Response, string NewPIN, int Is)
        {
            return _jrsysETokenObj.UnlockComplete(Response, NewPIN, Is);
        }
        /// <summary>
        /// 获取Token的解锁挑战码
        /// </summary>
        /// <returns>返回解锁挑战码</returns>
        public string UnlockGetChallenge()
        {
            return _jrsysETokenObj.UnlockGetChallenge();
        }

        /// <summary>
        /// 飞天智能卡设置用户PIN码
        /// 注意：这里设置的PIN码则为一个永久性密码，Token的所有者可以通过该密码来登录和退出Token
        /// </summary>
        /// <param name="PIN">用户PIN码</param>
        /// <returns>
        /// 0- 成功
        /// 其他非0值表示调用相应底层方法失败
        /// </returns>
        public int InitUserPIN(string PIN)
        {
            return _jrsysETokenObj.InitUserPIN(PIN);
        }
        /// <summary>
        /// 用SO更改口令
        /// </summary>
        /// <param name="PIN">旧的SOPIN码</param>
        /// <param name="NewPIN">新的SOPIN码</param>
        /// <returns>
        /// 0- 成功
        /// 其他值与调用的底层函数有关
        /// </returns>
        public int UpdateSOPIN(string PIN, string NewPIN)
        {
            return _jrsysETokenObj.UpdateSOPIN(PIN, NewPIN);
        }

        /// <summary>
        /// 用用户修改PIN(旧口令，新口令)
        /// </summary>
        /// <param name="PIN">旧的口令</param>
        /// <param name="NewPIN">新的口令</param>
        /// <returns>
        /// 0- 成功
        /// 其他值与调用的底层函数有关
        /// </returns>
        public int UpdateUserPIN(string PIN, string NewPIN)
        {
            return _jrsysETokenObj.UpdateUserPIN(PIN, NewPIN);
        }
        #endregion
    }
}
