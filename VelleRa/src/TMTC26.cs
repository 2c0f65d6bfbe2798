/*
 * Builds command 26H as a frame with no payload: STX, 26H, length 0 and checksum 26H.
 */
namespace VelleRa
{
  //   ---------------------------------
  //   MTC 26 Reset the active application
  //   ---------------------------------
  class TMTC26
  {
    public byte[] GetSendBytes()
    {
      using (TClick click = new TClick())
      {
        return click.FormatSend(0x26, null, 0);
      }
    }
  }
}
