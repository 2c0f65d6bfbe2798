/*
 * Builds the MTC5 request for the base's saved properties: an empty payload passed to
 * TClick.FormatSend.
 */
namespace VelleRa
{
  //   ------------------------------
  //   MTC 5 Get Base Properties Saved
  //   ------------------------------
  class TMTC5
  {
    public byte[] GetSendBytes()
    {
      using (TClick click = new TClick())
      {
        return click.FormatSend((byte)TMTC.MTC5_GET_BASE_PROPERTIES_SAVED, null, 0);
      }
    }
  }
}
