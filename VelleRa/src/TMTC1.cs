using System;

namespace VelleRa
{
  //   --------------------
  //   MTC 1 Get Login Info
  //   --------------------
  class TMTC1 : IDisposable
  {
    public TMTC1()
    {
    }

    #region Routines and Functions

    public byte[] GetSendBytes()
    {
      using (TClick click = new TClick())
      {
        return click.FormatSend((byte)TMTC.MTC1_GET_LOGIN_INFO, null, 0);
      }
    }

    #endregion

    #region Construction and Destruction

    protected virtual void Dispose(bool disposing)
    {
    }

    public void Dispose()
    {
      // Do not change this code.  Put cleanup code in Dispose(bool disposing) above.
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    #endregion
  }
}
