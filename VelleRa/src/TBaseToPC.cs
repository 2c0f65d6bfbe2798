/*
 * Decodes frames received from the base into public record objects and sets flags that tell which
 * kind of message arrived. FormatData reads the packet type at byte 1 and the payload length at
 * byte 2. It clears every flag, sets the flag for that type, then fills the matching record from
 * the payload, which starts at byte 3. The records are created once and reused, so a field the
 * current packet does not carry keeps its earlier value. A caller must therefore read the flags
 * and records for one frame before passing the next. A 90H or 91H whose payload kind is 1 or 2 is
 * reported as JoinRequest or LoginRequest.
 */
using System;
using System.Text;
using System.Data;
using System.Windows.Forms;

namespace VelleRa
{
  //   -------------------------
  //   From Base to PC Messages
  //   -------------------------
  class TBaseToPC : IDisposable
  {
    #region Variables

    // Object to convert from byte array of chars to
    // string unicode
    private ASCIIEncoding Enc = new ASCIIEncoding();

    // Which message was received from the base
    public bool BaseAcknowledgement = false;
    public bool SavedBaseProperties = false;
    public bool BaseProperties = false;
    public bool KeypadResponse = false;
    public bool KeypadLongResponse = false;
    public bool JoinRequest = false;
    public bool ErrorResponse = false;
    public bool LoginRequest = false;
    public bool TrainingRequest = false;
    public bool KeypadTrainingAck = false;

    public TBasePropertiesSaved BasePropsSaved = new TBasePropertiesSaved();  // 81H
    public TBaseProperties BaseProps = new TBaseProperties();    // 82H
    public TKeypadData KeypadData = new TKeypadData();       // 90H
    public TBaseAcknowledge BaseAcknowledge = new TBaseAcknowledge(); // 80H
    public TTrainingData TrainingData = new TTrainingData(); // 92H
    public TTrainingAck TrainingAckData = new TTrainingAck(); // 93H
    public TError Error = new TError();       // FFH

    // Internal data
    public bool Ping = false;
    public bool Help = false;

    #endregion

    #region Routines and Functions

    /// <summary>
    /// Expects a whole frame with the type at index 1 and the payload length at index 2; the byte
    /// at index 0 and the trailing checksum are not read. An index past the end of the array throws
    /// IndexOutOfRangeException. An 82H reads up to byte 19 whatever its stated length.
    /// </summary>
    public void FormatData(byte[] dataPointer)
    {
      // Reset all flags
      this.BaseAcknowledgement = false;
      this.SavedBaseProperties = false;
      this.BaseProperties = false;
      this.KeypadResponse = false;
      this.JoinRequest = false;
      this.LoginRequest = false;
      this.ErrorResponse = false;
      this.KeypadLongResponse = false;
      this.TrainingRequest = false;
      this.KeypadTrainingAck = false;

      int i, dataEnd, index;

      // Identify the packet type
      byte PacketType = dataPointer[1];

      // An unknown type throws after the flags are cleared, so a caller that catches the exception
      // sees every flag false and the records untouched.
      switch (PacketType)
      {
        case 0x80: this.BaseAcknowledgement = true; break;
        case 0x81: this.SavedBaseProperties = true; break;
        case 0x82: this.BaseProperties = true; break;
        case 0x90: this.KeypadResponse = true; break;
        case 0x91: this.KeypadLongResponse = true; break;
        case 0x92: this.TrainingRequest = true; break;
        case 0x93: this.KeypadTrainingAck = true; break;
        case 0xFF: this.ErrorResponse = true; break;
        default:
          throw new Exception("Invalid directive received: " + PacketType);
      }

      // Counts payload bytes only, without STX, type, length and checksum.
      int DataLength = dataPointer[2];

      // Base Acknowledge
      if (this.BaseAcknowledgement)
      {
        this.BaseAcknowledge.lastMTC = dataPointer[3];
        this.BaseAcknowledge.acceptedMsgs = dataPointer[4];
      }

      // Click Base Properties (save and return)
      if (this.SavedBaseProperties)
      {
        this.BasePropsSaved.productID = dataPointer[3];
        // Three bytes as one big-endian number printed in hex and zero-padded to six digits: 0x01,
        // 0x02, 0x0A give 66058, printed "1020A" and padded to "01020A".
        this.BasePropsSaved.BaseSerial = ((((dataPointer[4] * 256) + dataPointer[5]) * 256) + dataPointer[6]).ToString("X").PadLeft(6, '0');

        this.BasePropsSaved.BaseName = string.Empty;
        // The name takes whatever follows the product byte and the three serial bytes. A payload
        // shorter than 4 gives a negative count, on which GetString throws
        // ArgumentOutOfRangeException.
        this.BasePropsSaved.BaseName = Enc.GetString(dataPointer, 7, DataLength - 4); // sizeof(BaseName)
      }

      // Click Base Properties (Immediate return)
      if (this.BaseProperties)
      {
        this.BaseProps.BaseID = dataPointer[3];
        this.BaseProps.BaseAddress = dataPointer[4];

        // The minor part is padded to two digits, so 1 and 5 give "1.05" and 1 and 20 give "1.20".
        this.BaseProps.FirmwareVersion = dataPointer[5].ToString() + "." + dataPointer[6].ToString().PadLeft(2, '0');

        this.BaseProps.PollingGroup = new bool[5] { false, false, false, false, false };

        for (i = 0; i < 5; i++)
        {
          this.BaseProps.PollingGroup[i] = false;
        }

        // Bits 0 to 4 of byte 7 map to groups 0 to 4, so 0x05 sets groups 0 and 2. Higher bits and
        // byte 8 are not read.
        if ((dataPointer[7] & 0x01) == 0x01)
        {
          this.BaseProps.PollingGroup[0] = true;
        }

        if ((dataPointer[7] & 0x02) == 0x02)
        {
          this.BaseProps.PollingGroup[1] = true;
        }

        if ((dataPointer[7] & 0x04) == 0x04)
        {
          this.BaseProps.PollingGroup[2] = true;
        }

        if ((dataPointer[7] & 0x08) == 0x08)
        {
          this.BaseProps.PollingGroup[3] = true;
        }

        if ((dataPointer[7] & 0x10) == 0x10)
        {
          this.BaseProps.PollingGroup[4] = true;
        }

        // NONE stays unless bytes 9 to 12 equal one of the six patterns below. The patterns all
        // differ, so at most one test matches and their order does not matter.
        this.BaseProps.AvoidWifi = TBand.NONE;

        // 1 in hex
        if ((dataPointer[9] == 0x32) && (dataPointer[10] == 0x4B) && (dataPointer[11] == 0x32) && (dataPointer[12] == 0x4B))
        {
          this.BaseProps.AvoidWifi = TBand.AVOID_1;
        }

        // 6 in hex
        if ((dataPointer[9] == 0x19) && (dataPointer[10] == 0x32) && (dataPointer[11] == 0x19) && (dataPointer[12] == 0x32))
        {
          this.BaseProps.AvoidWifi = TBand.AVOID_6;
        }

        // 11 in hex
        if ((dataPointer[9] == 0x01) && (dataPointer[10] == 0x19) && (dataPointer[11] == 0x01) && (dataPointer[12] == 0x19))
        {
          this.BaseProps.AvoidWifi = TBand.AVOID_11;
        }

        // 1 6 in hex
        if ((dataPointer[9] == 0x19) && (dataPointer[10] == 0x4B) && (dataPointer[11] == 0x19) && (dataPointer[12] == 0x4B))
        {
          this.BaseProps.AvoidWifi = TBand.AVOID_1_AND_6;
        }

        // 1 11 in hex
        if ((dataPointer[9] == 0x01) && (dataPointer[10] == 0x19) && (dataPointer[11] == 0x32) && (dataPointer[12] == 0x4B))
        {
          this.BaseProps.AvoidWifi = TBand.AVOID_1_AND_11;
        }

        // 6 11 in hex
        if (((byte)dataPointer[9] == 0x01) && (dataPointer[10] == 0x32) && (dataPointer[11] == 0x01) && (dataPointer[12] == 0x32))
        {
          this.BaseProps.AvoidWifi = TBand.AVOID_6_AND_11;
        }

        // Only the value 1 gives dynamic addressing; 0 or any other byte gives STATIC. Login below
        // follows the same rule.
        if (dataPointer[13] == 1)
        {
          this.BaseProps.AddrMode = TAddressMode.DYNAMIC_STATIC;
        }
        else
        {
          this.BaseProps.AddrMode = TAddressMode.STATIC;
        }

        if (dataPointer[14] == 1)
        {
          this.BaseProps.Login = true;
        }
        else
        {
          this.BaseProps.Login = false;
        }

        // Enum casts do not check the value, so these fields can hold numbers that have no name in
        // their enums.
        this.BaseProps.RFPowerLevel = (TBasePowerLevel)dataPointer[15];
        // Byte 16 carries two fields. For 0x21, the low four bits give menu level 1 and bits 4 and
        // 5 give timeout 2 (SEC_30); bits 6 and 7 are dropped.
        this.BaseProps.MenuAccessLevel = (TMenuAccess)(dataPointer[16] & 0x0F);
        this.BaseProps.DATimeout = (TDynamicAddressTimeout)((dataPointer[16] >> 4) & (0x03));

        // Byte 17: bit 0 is power, bits 1 and 2 the operation, bits 3 and 4 the on-timer. For
        // example, 0x0B gives power on, operation 1 (LIGHT_SENSOR) and timer 1 (SEC_15).
        if ((dataPointer[17] & 0x01) == 0x01)
        {
          this.BaseProps.BackLightPower = true;
        }
        else
        {
          this.BaseProps.BackLightPower = false;
        }
        this.BaseProps.BackLightOperation = (TOpMethod)((dataPointer[17] >> 1) & (0x03));
        this.BaseProps.BackLightOnTimer = (TOnTimer)((dataPointer[17] >> 3) & (0x03));

        // Byte 18 holds four option bits (0 to 3), then the pad power timer in bits 4 and 5; for
        // example, 0x20 gives SEC_30.
        if ((dataPointer[18] & 0x01) == 0x01)
        {
          this.BaseProps.MaskKey = true;
        }
        else
        {
          this.BaseProps.MaskKey = false;
        }

        if ((dataPointer[18] & 0x02) == 0x02)
        {
          this.BaseProps.SecureLogin = true;
        }
        else
        {
          this.BaseProps.SecureLogin = false;
        }

        if ((dataPointer[18] & 0x04) == 0x04)
        {
          this.BaseProps.KeypadOutOfRange = true;
        }
        else
        {
          this.BaseProps.KeypadOutOfRange = false;
        }

        if ((dataPointer[18] & 0x08) == 0x08)
        {
          this.BaseProps.KeylockFeedBack = true;
        }
        else
        {
          this.BaseProps.KeylockFeedBack = false;
        }

        this.BaseProps.PadPowerTimer = (TPowerTimer)((dataPointer[18] >> 4) & 0x03);


        // Byte 19 has the same layout as byte 18, with the ping timer in bits 4 and 5.
        if ((dataPointer[19] & 0x01) == 0x01)
        {
          this.BaseProps.ReceiveArrowFlash = true;
        }
        else
        {
          this.BaseProps.ReceiveArrowFlash = false;
        }

        if ((dataPointer[19] & 0x02) == 0x02)
        {
          this.BaseProps.ShowReceived = true;
        }
        else
        {
          this.BaseProps.ShowReceived = false;
        }

        if ((dataPointer[19] & 0x04) == 0x04)
        {
          this.BaseProps.ShowSending = true;
        }
        else
        {
          this.BaseProps.ShowSending = false;
        }

        if ((dataPointer[19] & 0x08) == 0x08)
        {
          this.BaseProps.AutoConnect = true;
        }
        else
        {
          this.BaseProps.AutoConnect = false;
        }

        this.BaseProps.PingTimer = (TPingTimer)((dataPointer[19] >> 4) & 0x03);

        // Group and session are read only when the payload is longer than 20 bytes. The session is
        // 8 ASCII bytes from index 21, so the frame must reach index 28. A shorter 82H leaves both
        // fields as they were.
        if (DataLength > 20)
        {
          this.BaseProps.BaseGroup = dataPointer[20];
          this.BaseProps.BaseSession = string.Empty;
          this.BaseProps.BaseSession = Enc.GetString(dataPointer, 21, 8);
        }
      }

      // Keypad/Click response
      if (this.KeypadResponse || this.KeypadLongResponse)
      {
        this.KeypadData.PacketType = dataPointer[3];
        switch (this.KeypadData.PacketType)
        {
          // Kinds 1 and 2 move a 90H from KeypadResponse to JoinRequest or LoginRequest. On a 91H,
          // KeypadLongResponse is not cleared, so both flags stay set. The rest of the record is
          // still filled either way.
          case 0x01:
            this.JoinRequest = true;
            this.KeypadResponse = false;
            break;

          case 0x02:
            this.LoginRequest = true;
            this.KeypadResponse = false;
            break;
        }

        // Kept as a number rather than hex text: 0x01, 0x02, 0x0A give 66058.
        this.KeypadData.SerialNumber = (uint)((((dataPointer[4] * 256) + dataPointer[5]) * 256) + dataPointer[6]);
        this.KeypadData.KeypadGroup = dataPointer[7];
        this.KeypadData.KeypadAddress = dataPointer[8];
        // Bytes 9 (high) and 10 (low) form a count that is then multiplied by 50: 0x01 and 0x02
        // give 258 × 50 = 12900.
        this.KeypadData.TimeStamp = dataPointer[10];
        this.KeypadData.TimeStamp = dataPointer[9] * 256 + this.KeypadData.TimeStamp;
        this.KeypadData.TimeStamp = this.KeypadData.TimeStamp * 50;

        this.KeypadData.BatteryLevel = dataPointer[11];
        this.KeypadData.FirmwareVersion = dataPointer[12].ToString() + "." + dataPointer[13].ToString().PadLeft(2, '0');

        this.KeypadData.Ping = false;
        this.KeypadData.MsgAck = false;

        // Status 2 is a ping and 3 is a message acknowledge; any other value leaves both false.
        if (dataPointer[14] == 2)
        {
          this.KeypadData.Ping = true;
        }
        if (dataPointer[14] == 3)
        {
          this.KeypadData.MsgAck = true;
        }

        // Marks where the header ends. Text starts at index + 2: frame byte 15 (payload byte 12)
        // for a 90H, frame byte 19 (payload byte 16) for a 91H.
        index = 13;

        if (this.KeypadLongResponse)
        {
          // Only long responses write these four fields, so after a 90H they still hold the last
          // 91H's values. Byte 16 packs the packet number in bits 0 to 6 and the last-packet flag
          // in bit 7, so 0x80 means packet 0, the last.
          this.KeypadData.QuestionNumber = dataPointer[15];
          this.KeypadData.PacketNumber = (byte)(dataPointer[16] & 0x7F);
          this.KeypadData.LastTransmission = false;

          if ((dataPointer[16] & 0x80) == 0x80)
          {
            this.KeypadData.LastTransmission = true;
          }
          this.KeypadData.KeypadType = dataPointer[17];
          index = 17;
        }

        this.KeypadData.UserData = string.Empty;
        // Skipped when the payload length is below index. Otherwise bytes are appended one at a
        // time, stopping at a zero byte or after the last payload byte (frame index DataLength +
        // 2), so the checksum is never read as text. A 91H of 18 payload bytes with "AB" in bytes
        // 16 and 17 gives "AB".
        if (dataPointer[2] - index >= 0)
        {
          i = index + 2;
          dataEnd = -2 - index;

          while (dataPointer[i] != 0x00)
          {
            this.KeypadData.UserData = this.KeypadData.UserData + Enc.GetString(dataPointer, i, 1);

            i += 1;
            if (dataEnd + i > (dataPointer[2] - index))
            {
              break;
            }
          }
        }
      }

      // Training Request
      if (this.TrainingRequest)
      {
        // Built with shifts but gives the same result as the multiply form for the base serial:
        // three bytes as six hex digits.
        this.TrainingData.SerialNumber = ((((dataPointer[3] << 8) | dataPointer[4]) << 8) | dataPointer[5]).ToString("X").PadLeft(6, '0');
        this.TrainingData.BatteryLevel = dataPointer[6];
        this.TrainingData.FirmwareVersion = dataPointer[7].ToString() + "." + dataPointer[8].ToString().PadLeft(2, '0');

        this.TrainingData.RequestedBaseID = dataPointer[9];
        this.TrainingData.CurrentBaseID = dataPointer[10];
        this.TrainingData.Group = dataPointer[11];
        this.TrainingData.Address = dataPointer[12];
      }

      // Training Acknowledement
      if (this.KeypadTrainingAck)
      {
        this.TrainingAckData.SerialNumber = ((((dataPointer[3] << 8) | dataPointer[4]) << 8) | dataPointer[5]).ToString("X").PadLeft(6, '0');
        this.TrainingAckData.BatteryLevel = dataPointer[6];
        this.TrainingAckData.FirmwareVersion = dataPointer[7].ToString() + "." + dataPointer[8].ToString().PadLeft(2, '0');
        this.TrainingAckData.BaseID = dataPointer[9];
        // Group byte × 100 + address byte: 2 and 5 give 205.
        this.TrainingAckData.KeypadID = (dataPointer[10] * 100) + dataPointer[11];
      }

      // Base error response
      if (this.ErrorResponse)
      {
        this.Error.LastMTC = dataPointer[3];
        this.Error.ErrorCode = dataPointer[4];

        // Codes with no text here leave ErrorDescription empty; ErrorCode still holds the raw
        // byte.
        switch (dataPointer[4])
        {
          case 0x10: this.Error.ErrorDescription = "Incomplete packet"; break;
          case 0x11: this.Error.ErrorDescription = "Invalid CRC"; break;
          case 0x12: this.Error.ErrorDescription = "Invalid STX"; break;
          case 0x13: this.Error.ErrorDescription = "Feature not supported"; break;
          case 0x14: this.Error.ErrorDescription = "UART Overrun"; break;
          case 0x20: this.Error.ErrorDescription = "Invalid Parameter"; break;
          default: this.Error.ErrorDescription = string.Empty; break;
        }
      }
    }

    #endregion

    #region Construction and Destruction

    /// <summary>
    /// Gives readers an empty UserData and five false polling groups before the first frame
    /// arrives.
    /// </summary>
    public TBaseToPC()
    {
      this.KeypadData.UserData = string.Empty;
      this.BaseProps.PollingGroup = new bool[5] { false, false, false, false, false };
    }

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
