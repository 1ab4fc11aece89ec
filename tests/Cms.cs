using System;
using System.Linq;
using Org.BouncyCastle.Cms;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Hex as the API carries bytes, and CMS signatures checked against the certificates they carry.
    /// </summary>
    internal static class Cms
    {
        public static string Hex(byte[] data) => BitConverter.ToString(data).Replace("-", "");

        public static byte[] Bytes(string hex) => Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(2 * i, 2), 16)).ToArray();

        /// <summary>
        /// The SignedData, once each signature verifies; detached content is given beside it.
        /// </summary>
        public static CmsSignedData Verified(byte[] cms, byte[] detachedContent = null)
        {
            var signed = detachedContent == null ? new CmsSignedData(cms) : new CmsSignedData(new CmsProcessableByteArray(detachedContent), cms);
            foreach (SignerInformation signer in signed.GetSignerInfos().GetSigners())
                Assert.True(signer.Verify(signed.GetCertificates("Collection").GetMatches(signer.SignerID).Cast<Org.BouncyCastle.X509.X509Certificate>().Single()));
            return signed;
        }
    }
}
