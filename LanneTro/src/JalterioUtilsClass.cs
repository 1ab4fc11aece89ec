/*
 * Wraps a JRSYSMSCRYPTOLib utility object, created once per instance and used by every forwarding
 * method, for CMS signed and enveloped data handling and for conversions between hex, Unicode,
 * Base64 and binary. Most methods pass their arguments straight through and return the library's
 * result unchanged. UnicodeToHexString, HexStringToBinary and HexStringToASCII add local handling
 * of empty input, result types or exceptions.
 */
using System;

namespace LanneTro
{
    public class JalterioUtilsClass
    {
        private JRSYSMSCRYPTOLib.jrsysUtilsClass _jrsysUtilObj;

        public JalterioUtilsClass()
        {
            _jrsysUtilObj = new JRSYSMSCRYPTOLib.jrsysUtilsClass();
        }

        #region For all clients      
        public string GetVersionInfo()
        {

            return _jrsysUtilObj.GetVersionInfo();
        }
        public int SetLicense(string LicenseId, string HexLicenseCode)
        {
            int lRet = -1;

            return lRet;
        }
        
        public string DecodeCMSSignedDataGetSignature(string HexCMSSignedData)
        {
            return _jrsysUtilObj.DecodeCMSSignedDataGetSignature(HexCMSSignedData);
        }
        public string DecodeCMSSignedDataGetCert(string HexCMSSignedData)
        {
            return _jrsysUtilObj.DecodeCMSSignedDataGetCert(HexCMSSignedData);
        }
        public int EncodeCMSEnvelopedDataByCert_FileToFile(int SKeyAlg,
            string SourceDataFilePath, string CMSEnvelopedDataFilePath, string HexCertValue)
        {
            return _jrsysUtilObj.EncodeCMSEnvelopedDataByCert_FileToFile(SKeyAlg,
                SourceDataFilePath, CMSEnvelopedDataFilePath, HexCertValue);
        }
        public string UnicodeToHexString(string UnicodeString)
        {
            // A null or empty input returns an empty string without calling the library.
            if (string.IsNullOrEmpty(UnicodeString))
            {
                return string.Empty;
            }

            return _jrsysUtilObj.UnicodeToHexString(UnicodeString);
        }
        public string HexStringToUnicode(string HexString)
        {
            return _jrsysUtilObj.HexStringToUnicode(HexString);
        }
        public string HexStringToBase64String(string HexString)
        {
            return _jrsysUtilObj.HexStringToBase64String(HexString);
        }

        public byte[] HexStringToBinary(string HexString)
        {
            // The library returns its bytes as a general object, so it is cast to an object array
            // before copying.
            object[] rawdata = (object[])_jrsysUtilObj.HexStringToBinary(HexString);
            byte[] binaryArray = new byte[rawdata.Length];
            // Array.CopyTo unboxes each element into the byte array, so every element must be a
            // boxed byte or the copy throws.
            rawdata.CopyTo(binaryArray, 0);

            return binaryArray;
        }

        public string HexStringToASCII(string hexAsciiString)
        {
            byte[] ascii = null;

            // Both null and empty input are rejected with the same exception type.
            if (hexAsciiString == null || hexAsciiString == "")
            {
                throw new ArgumentNullException("hexString");
            }
            try
            {

                ascii = HexStringToBinary(hexAsciiString);

                // ASCII decoding turns any byte above 0x7F into '?', so non-ASCII content is not
                // preserved.
                return ((ascii == null) ? null : System.Text.Encoding.ASCII.GetString(ascii));

            }
            catch (Exception e)
            {
                // Any failure is rethrown as a plain Exception that carries only the original
                // message, not the original exception object.
                throw new Exception("HexStringToASCII failed with reason : " + e.Message);
            }

        }


        public string Base64StringToHexString(string Base64String)
        {
            return _jrsysUtilObj.Base64StringToHexString(Base64String);
        }
        public bool SetCodePage(int CodePage)
        {
            return _jrsysUtilObj.SetCodePage(CodePage);
        }
        #endregion
    }
}
