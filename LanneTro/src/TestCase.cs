/*
 * Runs one session against a secure micro SD card: initialise it, check it is present, log in,
 * sign a hex-encoded string, then log out and finalise. A zero return code means success at each
 * step. A failing step only prints a message and execution continues. The signed data is decoded
 * twice and both results are discarded.
 */
using System;

namespace LanneTro
{
    public class TestCase
    {
        public void RsaSignedDataMicroSD()
        {
            JalterioSecureMicroSDClass microSD = new JalterioSecureMicroSDClass();
            JalterioUtilsClass util = new JalterioUtilsClass();
            int rv = 0;

            // init 
            for (int i = 0; i <= 5; i++)
            {
                // Init is tried at most six times, for i from 0 to 5, and the loop stops at the
                // first zero return.
                rv = microSD.Init();
                if (rv == 0)
                {
                    break;
                }
            }

            // After six non-zero returns rv keeps the last failure code, which is only printed
            // here.
            if (rv != 0)
            {
                Console.WriteLine("Failed to init");
            }

            rv = microSD.IsjrsysMicroSDPresent();

            if (rv != 0)
            {
                Console.WriteLine("No more mirco sd card");
            }

            // Login 
            rv = microSD.LoginEx("test", "PINCODE");

            if (rv != 0)
            {
                Console.WriteLine("Failed to login");

            }

            //sign data and get result in Hex format.
            string p7SignedDataHexP12Cert =
                microSD.EncodeP7SignedDataByTokenHex(
                    util.UnicodeToHexString("AVRGERGREG123214"),
                    7);

            // The certificate and signature returned by these two calls are discarded.
            util.DecodeCMSSignedDataGetCert(p7SignedDataHexP12Cert);
            util.DecodeCMSSignedDataGetSignature(p7SignedDataHexP12Cert);
            // The return code is read after both decode calls, before it is used to report a
            // signing failure.
            rv = microSD.GetLastRV();
          
            if (rv != 0)
            {
                Console.WriteLine("Failed to sign data");
            }

            microSD.Logout();
            microSD.FinalizeSmartCard();
        }
    }
}
