/*
 * Sends command 33 with a 3-byte payload: a hundreds byte and a remainder byte split from the
 * keypad address, followed by a login flag of 1 or 0.
 */
namespace VelleRa.Packets.MTC21
{
    class TMTC21
    {
        public int Address;
        public bool LoggedIn;

        public TMTC21()
        {
            Address = 0;
            LoggedIn = false;
        }

        public byte[] GetSendBytes()
        {
            byte Base=0;
            byte[] fMTC21;
            int val;
            using (TClick fTClick = new TClick())
            {
              fMTC21 = new byte[3];

              val = Address;
              // The thresholds use greater-than, so address 100 gives bytes 0 and 100 while 101
              // gives 1 and 1. Every address above 400 uses base 4.
              if (val > 100) Base = 1;
              if (val > 200) Base = 2;
              if (val > 300) Base = 3;
              if (val > 400) Base = 4;

              fMTC21[0] = Base;    // hundreds

              fMTC21[1] = (byte)(Address - (Base * 100)); // ones and tens

              if (LoggedIn == true)
                fMTC21[2] = (byte)(1);
              else
                fMTC21[2] = 0;

              return fTClick.FormatSend(33, fMTC21, 3);
            }
        }
    }
}
