/*
 * Holds keypad-base options, seeded with defaults by the constructor, and packs them into a
 * five-byte payload that GetSendBytes hands to TClick.FormatSend under the MTC3_SET_BASE_OPTIONS
 * code. Byte 0 is BaseID, byte 1 is the constant 0x01 and byte 2 carries Login. Byte 3 packs the
 * backlight settings, and byte 4 packs the keypad flags and the pad timer.
 */
using System;

namespace VelleRa
{
  /// <summary>
  /// Groups the three backlight settings that GetSendBytes folds into byte 3.
  /// </summary>
  class TBackLight
  {
    public bool PowerOn = new bool();
    public TOpMethod OpMethod = new TOpMethod();
    public TOnTimer OnTimer = new TOnTimer();
  }

  //   ----------------------
  //   MTC 3 set Base Options
  //   ----------------------
  class TMTC3
  {
    public TBackLight BackLight = new TBackLight();            // Backlight on/off options
    public byte BaseID = new byte();               // Configure a specific base
    public bool Login = new bool();                 // True = Enabled
    public bool DigitEcho = new bool();             // True Turns Masking off
    public bool KeypadOutOfRange = new bool();      // False - Ignore Keypad if out of range
                                                    // True - Display Keypad Warning If out of Range
    public bool SecureLogin = new bool();           // True = Two way security handshake with Keypad / Click
    public bool LockedKeyDisplay = new bool();
    public TPowerTimer PadTimer = new TPowerTimer();   // 10, 20 or 30 seconds

    /// <summary>
    /// With these defaults, byte 3 packs to 0x08: power off, keystroke method adding nothing, and
    /// the 15 s timer setting 0x08. Byte 4 packs to 0x00, because the 10 s pad timer adds no bits.
    /// </summary>
    public TMTC3()
    {
      this.BackLight.OpMethod = TOpMethod.KEYSTROKE;
      this.BackLight.OnTimer = TOnTimer.SEC_15;

      this.BackLight.PowerOn = false;
      this.Login = false;
      this.PadTimer = TPowerTimer.SEC_10;
      this.DigitEcho = false;
      this.SecureLogin = false;
      this.KeypadOutOfRange = false;
      this.LockedKeyDisplay = false;
      this.BaseID = 0;
    }

    public byte[] GetSendBytes()
    {
      byte[] sendData = new byte[5];

      sendData[0] = this.BaseID;
      sendData[1] = 0x01;
      sendData[2] = 0;

      if (Login == true)
      {
        sendData[2] = 0x01;
      }

      sendData[3] = 0;

      // Backlight Power
      if (this.BackLight.PowerOn == true)
      {
        sendData[3] = 0x01;
      }

      // Backlight Method
      if (this.BackLight.OpMethod == TOpMethod.LIGHT_SENSOR)
      {
        sendData[3] = (byte)(sendData[3] + 0x02);
      }

      if (this.BackLight.OpMethod == TOpMethod.EITHER)
      {
        sendData[3] = (byte)(sendData[3] + 0x04);
      }

      // On Timer
      if (this.BackLight.OnTimer == TOnTimer.SEC_15)
      {
        sendData[3] = (byte)(sendData[3] + 0x08);
      }

      if (this.BackLight.OnTimer == TOnTimer.SEC_30)
      {
        sendData[3] = (byte)(sendData[3] + 0x10);
      }

      if (this.BackLight.OnTimer == TOnTimer.SEC_00)
      {
        sendData[3] = (byte)(sendData[3] + 0x18);
      }

      // Keypad Flags
      sendData[4] = 0;

      // Digit Echo (Masking)
      if (this.DigitEcho == true)
      {
        sendData[4] = 0x01;
      }

      // Base Secure Login
      if (this.SecureLogin == true)
      {
        sendData[4] = (byte)(sendData[4] + 0x02);
      }

      if (this.KeypadOutOfRange == true)
      {
        sendData[4] = (byte)(sendData[4] + 0x04);
      }

      // Key Lock Feedback
      if (this.LockedKeyDisplay == true)
      {
        sendData[4] = (byte)(sendData[4] + 0x08);
      }

      // Power Timer
      if (this.PadTimer == TPowerTimer.SEC_20)
      {
        sendData[4] = (byte)(sendData[4] + 0x10);
      }

      if (this.PadTimer == TPowerTimer.SEC_30)
      {
        sendData[4] = (byte)(sendData[4] + 0x20);
      }

      if (this.PadTimer == TPowerTimer.SEC_00)
      {
        // SEC_00 adds both timer bits in two steps, so the field ends as 0x30.
        sendData[4] = (byte)(sendData[4] + 0x10);
        sendData[4] = (byte)(sendData[4] + 0x20);
      }

      // The using block disposes the TClick only after FormatSend has returned the frame.
      using (TClick click = new TClick())
      {
        return click.FormatSend((byte)TMTC.MTC3_SET_BASE_OPTIONS, sendData, 5);
      }
    }
  }
}
