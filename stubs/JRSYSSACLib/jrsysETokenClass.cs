// Stand-in for the eToken class of the maker's COM library JRSYSSACLib (see README, stubs/): the
// token is the software token of JRSYSMSCRYPTOLib/SoftToken.cs. Unblocking answers a challenge
// with the hex HMAC-SHA256 of the challenge keyed by the SO PIN.
using System;
using System.Security.Cryptography;
using System.Text;
using JRSYSMSCRYPTOLib;

namespace JRSYSSACLib
{
    public class jrsysETokenClass : jrsysPKCS11Class
    {
        private bool _soLoggedIn;
        private string _challenge;

        public string GetVersionInfo() => "LanneTro software token 1.0";

        public int Init(string P11DriverName) => Init2(P11DriverName);

        public int LoginSO(string SOPIN)
        {
            var rv = CheckPin(SOPIN, false);
            _soLoggedIn = rv == 0;
            LoggedIn = false;
            return rv;
        }

        public new int Logout()
        {
            _soLoggedIn = false;
            return base.Logout();
        }

        public int SetTokenName(string Label) => Run(() => { Token.Label = Label; });

        public int InitToken(string TokenName, string SOPIN, int SORetryCnt, string UserPIN, int UserRetryCnt, bool ToBeChanged, int MinLen, int HistorySize, int MaxRepeat, string PINRule)
        {
            if (LoginSO(SOPIN) != 0)
                return GetLastRV();
            return Run(() =>
            {
                Token.Keys.Clear();
                Token.Certificates.Clear();
                Token.Label = TokenName;
                Token.UserPin = UserPIN;
            }, false);
        }

        public string UnlockGetChallenge()
        {
            var challenge = new byte[8];
            new RNGCryptoServiceProvider().GetBytes(challenge);
            return Run(() => _challenge = Crypto.ToHex(challenge), false);
        }

        /// <summary>
        /// Is is ignored in this stub: any accepted response only sets the user PIN, while the
        /// wrapper documents separate unlock types, including one that unlocks all token data.
        /// </summary>
        public int UnlockComplete(string Response, string NewPIN, int Is)
        {
            if (Token == null || _challenge == null)
                return SetRV(Token == null ? CKR_TOKEN_NOT_PRESENT : CKR_FUNCTION_FAILED);
            var expected = Crypto.ToHex(new HMACSHA256(Encoding.UTF8.GetBytes(Token.SoPin)).ComputeHash(Encoding.ASCII.GetBytes(_challenge)));
            _challenge = null;
            if (!expected.Equals(Response, StringComparison.OrdinalIgnoreCase))
                return SetRV(CKR_PIN_INCORRECT);
            Token.UserPin = NewPIN;
            return SetRV(0);
        }

        public int InitUserPIN(string PIN)
        {
            if (!_soLoggedIn)
                return SetRV(CKR_USER_NOT_LOGGED_IN);
            return Run(() => { Token.UserPin = PIN; }, false);
        }

        public int UpdateSOPIN(string PIN, string NewPIN)
        {
            if (CheckPin(PIN, false) != 0)
                return GetLastRV();
            Token.SoPin = NewPIN;
            return SetRV(0);
        }

        public int UpdateUserPIN(string PIN, string NewPIN)
        {
            if (CheckPin(PIN, true) != 0)
                return GetLastRV();
            Token.UserPin = NewPIN;
            return SetRV(0);
        }
    }
}
