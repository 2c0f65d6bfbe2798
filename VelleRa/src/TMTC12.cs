using System;

namespace VelleRa
{
  //   ---------------------------------------
  //   MTC 12 Keypad Scanning Range and Options
  //   ---------------------------------------
  //   Payload: [scanning range][flags]; flags bit 0 keypads out of range, bit 1 scroll faster,
  //   bit 2 power button held at least two seconds, bit 3 keypads power down.
  class TMTC12 : IDisposable
  {
    public bool KeypadsOutOfRange;
    public bool ScrollFaster;
    public TProducts SelectedScanningRange;
    private bool TwoSecondPowerButton;
    private bool KeypadsPowerDown;

    public void SetAtLeastTwoSecondPowerButtonOption(bool value)
    {
      this.TwoSecondPowerButton = value;
    }

    public void SetKeypadsPowerDownOption(bool value)
    {
      this.KeypadsPowerDown = value;
    }

    public byte[] GetSendBytes()
    {
      using (TClick click = new TClick())
      {
        byte[] sendData = new byte[2];

        sendData[0] = (byte)this.SelectedScanningRange;
        if (this.KeypadsOutOfRange) sendData[1] |= 0x01;
        if (this.ScrollFaster) sendData[1] |= 0x02;
        if (this.TwoSecondPowerButton) sendData[1] |= 0x04;
        if (this.KeypadsPowerDown) sendData[1] |= 0x08;

        return click.FormatSend(0x12, sendData, 2);
      }
    }

    public void Dispose()
    {
    }
  }
}
