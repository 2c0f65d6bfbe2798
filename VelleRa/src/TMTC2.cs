/*
 * Builds the MTC2 request for the base's immediate properties: an empty payload passed to
 * TClick.FormatSend.
 */
namespace VelleRa
{
  //   ------------------------------
  //   MTC 2 Get base Properties Immediate
  //   ------------------------------
  class TMTC2
  {
    public byte[] GetSendBytes()
    {
      using (TClick click = new TClick())
      {
        return click.FormatSend((byte)TMTC.MTC2_GET_BASE_PROPERTIES_IMMEDIATE, null, 0);
      }
    }
  }
}
