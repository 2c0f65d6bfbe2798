/*
 * Sends BaseName as the MTC4_SET_BASE_NAME payload, one byte per character.
 */
namespace VelleRa
{
  //   --------------------
  //   MTC 4 ASCII Send
  //   --------------------
  class TMTC4
  {
    public string BaseName;

    public byte[] GetSendBytes()
    {
      int i;

      // An empty name returns null without building a frame, so callers must handle null.
      if (this.BaseName.Length < 1)
      {
        return null;
      }

      using (TClick click = new TClick())
      {
        byte[] sendData = new byte[this.BaseName.Length];

        for (i = 0; i < this.BaseName.Length; i++)
        {
          sendData[i] = (byte)this.BaseName[i];
        }
        return click.FormatSend((byte)TMTC.MTC4_SET_BASE_NAME, sendData, this.BaseName.Length);
      }
    }
  }
}
