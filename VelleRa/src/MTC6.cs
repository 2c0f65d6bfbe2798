/*
 * Defines several command builders for the base, each turning its public fields into a payload and
 * returning the result of TClick.FormatSend for its own MTC command code. TMTC6 packs saved base
 * properties into eight bytes, and TMTC7 builds a one-byte force-reset payload whose flag depends
 * on the base version string. TMTC0F copies three mesh-network parameters as they are, and TMTC10
 * sends a polling-group byte plus three mode bits. Each GetSendBytes creates its own TClick inside
 * a using block, so that object is disposed once the frame is built. TKeys holds one flag per
 * keypad key.
 */
using System;

namespace VelleRa
{
  //   -------------------------------
  //   MTC 6 SET BASE PROPERTIES SAVED
  //   -------------------------------
  class TMTC6
  {
    public TBasePowerLevel PowerLevel;      // 1mW - 100mW
    public TAddressMode Addressing;         // Static or Dynamic
    public TBand AvoidWifi;                 // none, avoid_1, avoid_6, avoid_11, 1_6, 1_11, 6_11, 1_6_11
    public TMenuAccess MenuAccessLevel;     // Base access to base menu from local keypad
    public bool ReceiveArrow;               // Flash arrow when info is sent or received from PC
    public bool ShowReceived;               // Show received packets
    public bool ShowSending;                // Show Send packets
    public bool AutoConnect;                // Auto Link to first keypad or Click
    public TPingTimer PingTimer;            // How often to ping Keypad/Click
    public TDynamicAddressTimeout DynamicAddressTimeout;    // 5, 15, 30, or No Await Timeout
    public bool HideBatteryIcon;            // Hide low battery icon
    public bool HideAntennaIcon;            // Hide Wifi Interference Antenna Icon

    /// <summary>
    /// With these defaults, byte 3 packs to 0x07 (arrow, received and sending on, and the 10 s ping
    /// adding nothing). The 5 s timeout adds nothing to byte 2, and TBand.NONE fills bytes 4–7 with
    /// its fixed pair.
    /// </summary>
    public TMTC6()
    {
      this.PowerLevel = TBasePowerLevel.DBM_03;
      this.Addressing = TAddressMode.DYNAMIC_STATIC;
      this.AvoidWifi = TBand.NONE;
      this.MenuAccessLevel = TMenuAccess.MENU_1;
      this.ReceiveArrow = true;
      this.ShowReceived = true;
      this.ShowSending = true;
      this.AutoConnect = false;
      this.PingTimer = TPingTimer.SEC_10;
      this.HideBatteryIcon = false;
      this.HideAntennaIcon = false;
      this.DynamicAddressTimeout = TDynamicAddressTimeout.SEC_5;
    }

    public byte[] GetSendBytes()
    {
      // Bytes 0–1 are the power-level and addressing enum values cast directly. Byte 2 is the menu
      // access level with the address timeout in bits 4–5, byte 3 holds the display and link flags
      // plus the ping timer, and bytes 4–7 are band values chosen by AvoidWifi.
      byte[] sendData = new byte[8];

      sendData[0] = (byte)this.PowerLevel;
      sendData[1] = (byte)this.Addressing;
      sendData[2] = (byte)this.MenuAccessLevel;

      // The timeout is ORed into bits 4–5 of the menu-access byte, so MenuAccessLevel must fit in
      // the low four bits or the two fields overlap. SEC_5 leaves the bits clear, SEC_15 sets
      // 0x10, SEC_30 sets 0x20 and SEC_00 sets 0x30.
      if (this.DynamicAddressTimeout == TDynamicAddressTimeout.SEC_15)
      {
        sendData[2] |= 0x10;
      }

      if (this.DynamicAddressTimeout == TDynamicAddressTimeout.SEC_30)
      {
        sendData[2] |= 0x20;
      }

      if (this.DynamicAddressTimeout == TDynamicAddressTimeout.SEC_00)
      {
        sendData[2] |= 0x30;
      }

      // Byte 3 layout: bit 0 is the arrow, bit 1 shows received packets, bit 2 shows sent packets
      // and bit 3 is auto-connect. Bits 4–5 are the ping timer, bit 6 hides the battery icon and
      // bit 7 hides the antenna icon. Example: every flag true with the SEC_00 ping gives 0xFF.
      sendData[3] = 0;

      if (this.ReceiveArrow == true)
      {
        sendData[3] = (byte)(sendData[3] + 0x01);
      }

      if (this.ShowReceived == true)
      {
        sendData[3] = (byte)(sendData[3] + 0x02);
      }

      if (this.ShowSending == true)
      {
        sendData[3] = (byte)(sendData[3] + 0x04);
      }

      if (this.AutoConnect == true)
      {
        sendData[3] = (byte)(sendData[3] + 0x08);
      }

      // The ping timer follows the same two-bit pattern as the timeouts: SEC_10 adds nothing,
      // SEC_15 adds 0x10, SEC_20 adds 0x20 and SEC_00 adds 0x30.
      if (this.PingTimer == TPingTimer.SEC_15)
      {
        sendData[3] = (byte)(sendData[3] + 0x10);
      }

      if (this.PingTimer == TPingTimer.SEC_20)
      {
        sendData[3] = (byte)(sendData[3] + 0x20);
      }

      if (this.PingTimer == TPingTimer.SEC_00)
      {
        sendData[3] = (byte)(sendData[3] + 0x30);
      }

      if (this.HideBatteryIcon == true)
      {
        sendData[3] = (byte)(sendData[3] + 0x40);
      }

      if (this.HideAntennaIcon == true)
      {
        sendData[3] = (byte)(sendData[3] + 0x80);
      }

      // Zeroing these first means a TBand value not listed in the switch sends all four bytes as
      // 0.
      sendData[4] = 0;
      sendData[5] = 0;
      sendData[6] = 0;
      sendData[7] = 0;

      // Each band option writes fixed values into bytes 4–7 as two pairs, 4–5 and 6–7, and in
      // every case the first byte of a pair is lower than the second. AVOID_1_AND_11 is the only
      // case whose two pairs differ; every other case repeats the same pair.
      switch (this.AvoidWifi)
      {
        case TBand.NONE: sendData[4] = 0x01; sendData[5] = 0x4B; sendData[6] = 0x01; sendData[7] = 0x4B; break;
        case TBand.AVOID_1: sendData[4] = 0x32; sendData[5] = 0x4B; sendData[6] = 0x32; sendData[7] = 0x4B; break;
        case TBand.AVOID_6: sendData[4] = 0x19; sendData[5] = 0x32; sendData[6] = 0x19; sendData[7] = 0x32; break;
        case TBand.AVOID_11: sendData[4] = 0x01; sendData[5] = 0x19; sendData[6] = 0x01; sendData[7] = 0x19; break;
        case TBand.AVOID_1_AND_6: sendData[4] = 0x19; sendData[5] = 0x4B; sendData[6] = 0x19; sendData[7] = 0x4B; break;
        case TBand.AVOID_1_AND_11: sendData[4] = 0x01; sendData[5] = 0x19; sendData[6] = 0x32; sendData[7] = 0x4B; break;
        case TBand.AVOID_6_AND_11: sendData[4] = 0x01; sendData[5] = 0x32; sendData[6] = 0x01; sendData[7] = 0x32; break;
        case TBand.AVOID_1_6_AND_11: sendData[4] = 0x01; sendData[5] = 0x4B; sendData[6] = 0x01; sendData[7] = 0x4B; break;
      }
      using (TClick click = new TClick())
      {
        return click.FormatSend((byte)TMTC.MTC6_SET_BASE_PROPERTIES_SAVED, sendData, 8);
      }
    }
  }

  //   ----------------------
  //   MTC 7 Base Force Reset
  //   ----------------------
  class TMTC7
  {
    public byte[] GetSendBytes(string baseVersion)
    {
      using (TClick click = new TClick())
      {
        byte[] sendData = new byte[1];
        double dlabaseVersion = Convert.ToDouble(baseVersion);

        if (dlabaseVersion >= 3)
        {
          sendData[0] = 0x01;
        }

        return click.FormatSend((byte)TMTC.MTC7_BASE_FORCE_RESET, sendData, 1);
      }
    }
  }

  //   -------------------------------------
  //   MTC 0F Mesh Network Packet Parameters
  //   -------------------------------------
  class TMTC0F : IDisposable
  {
    public byte SeqLinkPackets;
    public byte AnswerPeriod;
    public byte MessagePeriod;

    /// <summary>
    /// These defaults send the payload 08 03 03, and each field goes out unchanged as one byte, in
    /// declaration order.
    /// </summary>
    public TMTC0F()
    {
      // Initialize default settings
      this.SeqLinkPackets = 8;
      this.AnswerPeriod = 3;
      this.MessagePeriod = 3;
    }

    public byte[] GetSendBytes()
    {
      using (TClick click = new TClick())
      {
        byte[] sendData = new byte[3];

        sendData[0] = this.SeqLinkPackets;
        sendData[1] = this.AnswerPeriod;
        sendData[2] = this.MessagePeriod;

        return click.FormatSend((byte)TMTC.MTC0F_MESH_NETWORK_PACKET_PARAMETERS, sendData, 3);
      }
    }

    #region Construction and Destruction

    /// <summary>
    /// Nothing is released here. The IDisposable members only let the class sit in a using block.
    /// </summary>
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

  //   ---------------------------------
  //   MTC 10 Acquisition and Power Modes
  //   ---------------------------------
  class TMTC10
  {
    public byte PollingGroups;   // in 0x00 bit representation
    public bool KeypadsOn;
    public bool PowerKeyDisabled;
    public bool ScrollFaster;

    /// <summary>
    /// PollingGroups is not set here, so it stays 0 until a caller assigns it.
    /// </summary>
    public TMTC10()
    {
      this.KeypadsOn = false;
      this.PowerKeyDisabled = false;
      this.ScrollFaster = false;
    }

    /// <summary>
    /// Byte 0 is PollingGroups as given and byte 1 is always 0. In byte 2, bit 0 is KeypadsOn, bit
    /// 1 is PowerKeyDisabled and bit 2 is ScrollFaster, so all three true gives 0x07.
    /// </summary>
    public byte[] GetSendBytes()
    {
      using (TClick click = new TClick())
      {
        byte[] sendData = new byte[3];

        sendData[0] = this.PollingGroups;
        sendData[1] = 0;
        sendData[2] = 0;

        if (this.KeypadsOn == true)
        {
          sendData[2] = 0x01;
        }

        if (this.PowerKeyDisabled == true)
        {
          sendData[2] = (byte)(sendData[2] + 0x02);
        }

        if (this.ScrollFaster == true)
        {
          sendData[2] = (byte)(sendData[2] + 0x04);
        }
        return click.FormatSend((byte)TMTC.MTC10_ACQUISITION_AND_PWER_MODES, sendData, 3);
      }
    }
  }

  /// <summary>
  /// Each key flag starts false, because new bool() is false.
  /// </summary>
  class TKeys
  {
    public bool Key1 = new bool();
    public bool Key2 = new bool();
    public bool Key3 = new bool();
    public bool Key4 = new bool();
    public bool Key5 = new bool();
    public bool Key6 = new bool();
    public bool Key7 = new bool();
    public bool Key8 = new bool();
    public bool Key9 = new bool();
    public bool Key0 = new bool();
    public bool Sym = new bool();
    public bool Alert = new bool();
    public bool SoftLeft = new bool();
    public bool SoftMid = new bool();
    public bool SoftRight = new bool();
    public bool Scan = new bool();
    public bool Link = new bool();
  }
}
