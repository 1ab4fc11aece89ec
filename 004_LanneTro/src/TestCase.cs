using System;

namespace LanneTro
{
    public class TestCase
    {
        public void RsaSignedDataMircoSD()
        {
            JalterioSecureMicroSDClass j = new JalterioSecureMicroSDClass();
            JalterioUtilsClass util = new JalterioUtilsClass();
            int x = 0;

            // init 
            for (int i = 0; i <= 5; i++)
            {
                x = j.Init();
                if (x == 0)
                {
                    break;
                }
            }

            // Failures here and below are only printed; the following steps still run.
            if (x != 0)
            {
                Console.WriteLine("Failed to init");
            }

            x = j.IsjrsysMicroSDPresent();

            if (x != 0)
            {
                Console.WriteLine("No more mirco sd card");
            }

            // Login 
            x = j.LoginEx("test", "PINCODE");

            if (x != 0)
            {
                Console.WriteLine("Failed to login");

            }

            //sign data and get result in Hex format.
            string p7SingedDataHexP12Cert =
                j.EncodeP7SignedDataByTokenHex(
                    util.UnicodeToHexString("AVRGERGREG123214"),
                    7);

            // Both decode results are discarded; GetLastRV is read after them, so it reflects the
            // token's last call, not the signing itself.
            util.DecodeCMSSignedDataGetCert(p7SingedDataHexP12Cert);
            util.DecodeCMSSignedDataGetSignature(p7SingedDataHexP12Cert);
            x = j.GetLastRV();
          
            if (x != 0)
            {
                Console.WriteLine("Failed to sign data");
            }

            // Logout comes before FinalizeSmartCard and runs even if earlier steps failed.
            j.Logout();
            j.FinalizeSmartCard();
        }
    }
}
