// Stand-in for the digest class of the maker's COM library JRSYSMSCRYPTOLib (see README, stubs/).
using System;
using System.IO;

namespace JRSYSMSCRYPTOLib
{
    public class jalterioCryptoClass
    {
        public string DigestData(string HexData, int DigestAlgId)
        {
            try
            {
                return Crypto.ToHex(Crypto.Digest(DigestAlgId, Crypto.FromHex(HexData)));
            }
            catch (Exception)
            {
                return "";
            }
        }

        public string DigestFile(string FilePath, int DigestAlgId)
        {
            try
            {
                return Crypto.ToHex(Crypto.Digest(DigestAlgId, File.ReadAllBytes(FilePath)));
            }
            catch (Exception)
            {
                return "";
            }
        }
    }
}
