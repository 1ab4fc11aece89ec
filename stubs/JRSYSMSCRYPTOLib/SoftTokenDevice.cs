// Part of the stand-in for the maker's COM libraries (see README, stubs/): what the device classes
// share. Each call sets the code GetLastRV returns (0 on success); string results are "" on failure.
using System;
using System.Linq;
using BcCertificate = Org.BouncyCastle.X509.X509Certificate;

namespace JRSYSMSCRYPTOLib
{
    public abstract class SoftTokenDevice
    {
        private int _lastRV;
        protected bool LoggedIn;

        /// <summary>
        /// The devices answer with PKCS#11 CKR codes.
        /// </summary>
        protected const int CKR_SLOT_ID_INVALID = 0x03, CKR_FUNCTION_FAILED = 0x06, CKR_FUNCTION_NOT_SUPPORTED = 0x54,
            CKR_OBJECT_HANDLE_INVALID = 0x82, CKR_PIN_INCORRECT = 0xA0, CKR_TOKEN_NOT_PRESENT = 0xE0, CKR_USER_NOT_LOGGED_IN = 0x101;

        private protected SoftToken Token => SoftToken.Current;

        public int GetLastRV() => _lastRV;

        protected int SetRV(int rv)
        {
            _lastRV = rv;
            return rv;
        }

        public int Login(string PIN) => CheckPin(PIN, true);

        protected int CheckPin(string pin, bool asUser)
        {
            if (Token == null)
                return SetRV(CKR_TOKEN_NOT_PRESENT);
            LoggedIn = pin == (asUser ? Token.UserPin : Token.SoPin);
            return SetRV(LoggedIn ? 0 : CKR_PIN_INCORRECT);
        }

        /// <summary>
        /// The device's own PIN prompt: the person types LANNETRO_TOKEN_PIN.
        /// </summary>
        public int LoginEx(string Title, string Description) => CheckPin(SoftToken.EnvironmentPin, true);

        public int Logout()
        {
            LoggedIn = false;
            return SetRV(Token == null ? CKR_TOKEN_NOT_PRESENT : 0);
        }

        protected string Run(Func<string> operation, bool needsLogin = true)
        {
            if (Token == null)
            {
                SetRV(CKR_TOKEN_NOT_PRESENT);
                return "";
            }
            if (needsLogin && !LoggedIn)
            {
                SetRV(CKR_USER_NOT_LOGGED_IN);
                return "";
            }
            try
            {
                var result = operation();
                SetRV(0);
                return result;
            }
            catch (Exception)
            {
                SetRV(CKR_FUNCTION_FAILED);
                return "";
            }
        }

        protected int Run(Action operation, bool needsLogin = true)
        {
            Run(() => { operation(); return ""; }, needsLogin);
            return GetLastRV();
        }

        private protected BcCertificate SignerBySerial(string hexSerial) =>
            string.IsNullOrEmpty(hexSerial) ? Token.Certificate : Token.CertificateBySerial(hexSerial) ?? throw new ArgumentException("No certificate " + hexSerial);

        private protected string SignHex(BcCertificate signer, int digestAlgId, string hexData, string hexDigest, bool chain) => Run(() =>
            Crypto.ToHex(Crypto.Sign(Token.KeyOf(signer), signer, chain ? Token.Certificates.Select(c => c.Value) : new[] { signer }, digestAlgId,
                hexData == null ? null : Crypto.FromHex(hexData), hexDigest == null ? null : Crypto.FromHex(hexDigest), false)));

        protected string EnvelopeHex(int cipherNid, string hexData) =>
            Run(() => Crypto.ToHex(Crypto.Envelope(Token.Certificate, cipherNid, Crypto.FromHex(hexData))), false);

        protected string DecryptHex(string hexEnvelope) => Run(() => Crypto.ToHex(Decrypt(Crypto.FromHex(hexEnvelope))));

        protected byte[] Decrypt(byte[] envelope)
        {
            var recipient = Token.Certificates.Select(c => c.Value).First(c => Token.KeyOf(c) != null && Crypto.Recipients(envelope).Any(r => c.SerialNumber.Equals(r.RecipientID.SerialNumber)));
            return Crypto.Decrypt(envelope, recipient, Token.KeyOf(recipient));
        }

        protected string CertificateHex() => Run(() => Crypto.ToHex(Token.Certificate.GetEncoded()), false);
    }
}
