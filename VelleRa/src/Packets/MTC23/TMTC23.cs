/*
 * Sends command 35 with a 2-byte payload. Byte 0 is 1 for Standard training mode, 2 for Pulsed and
 * 0 for any other mode, and byte 1 is the power level enum cast to byte.
 */
namespace VelleRa.Packets.MTC23
{
    class TMTC23
    {
        public TTrainingMode TrainingMode;
        public TBasePowerLevel PowerLevel;

        public TMTC23()
        {
            TrainingMode = TTrainingMode.methostOff;
        }

        public byte[] GetSendBytes()
        {
            byte[] fMTC23;

            using (TClick fTClick = new TClick())
            {
              fMTC23 = new byte[2];

              fMTC23[0] = 0x00;

              if (TrainingMode == TTrainingMode.Standard) fMTC23[0] += 0x01;
              if (TrainingMode == TTrainingMode.Pulsed) fMTC23[0] += 0x02;

              fMTC23[1] = (byte)PowerLevel;

              return fTClick.FormatSend(35, fMTC23, 2);
            }
        }
    }
}
