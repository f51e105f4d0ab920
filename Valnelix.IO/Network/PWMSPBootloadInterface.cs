/*
 * Exposes bootloader commands on a module: sending a program image, starting the bootload, and
 * requesting status information. Each command is created through the command factory for the
 * module and given the caller's tag, handler and priority. It is then enqueued on the module's
 * network interface, and its handle is returned for tracking. The file-based image overload parses
 * a hex text image: its first block is program code at a start address, and any later blocks are
 * vector tables read as big-endian 16-bit words. It then passes the result to the array overload.
 * Status reports reach subscribers through RaiseMSPBootloadStatusReport, and the persistence
 * overrides store nothing.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using Valnelix.IO.Results;
using Valnelix.IO.DataTypes;
using Valnelix.IO.DataTypes.MSPBootload;
using Valnelix.IO.Protocols;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.DataTypes.EventArguments;
using Valnelix.IO.Data;
using Valnelix.IO.Commands;
using Valnelix.IO.Commands.Interfaces.Sendable;
namespace Valnelix.IO.Network
{
  public class PWMSPBootloadInterface : PWAbstractSpecialized
  {
    /// <summary>
    /// Each match is an "@" line with four hex digits and CR LF, followed by one or more two-digit
    /// hex bytes. Each byte may be followed by whitespace and CR LF. ADDRESS holds the block
    /// address and DATA captures every byte of the block in order.
    /// </summary>
    private static Regex m_MSPImageFileRegex = new Regex(@"(?:@(?<ADDRESS>[a-fA-F0-9]{4})\r\n)(?:(?<DATA>[a-fA-F0-9]{2})\s?(?:\r\n)?)+");
    #region Events raise and implement

    public event EventHandler<PWMSPBootloadEventArgs> MSPBootloadStatusReport;
    internal void RaiseMSPBootloadStatusReport(PWMSPBootloadEventArgs e)
    {
      // The null check makes raising with no subscribers a no-op.
      if (MSPBootloadStatusReport != null)
        MSPBootloadStatusReport(this, e);
    }

    #endregion

    #region Class Constructors

    internal PWMSPBootloadInterface(PWModuleInterface pvModule)
      : base(pvModule)
    {
    }

    #endregion

    #region Abstract class implementation
    #region Save and load persistent data

    /// <summary>
    /// Nothing is saved or loaded for this interface; both overrides are empty.
    /// </summary>
    internal override void SaveData(PWModuleData pvModuleData)
    {
    }

    internal override void LoadData(PWModuleData pvModuleData)
    {
    }

    #endregion
    #endregion
    #region public commands

    /// <summary>
    /// Send image
    /// </summary>
    /// <param name="tag">User tag</param>
    /// <param name="resultHandler">Result handler</param>
    /// <param name="priority">Command priority</param>
    /// <param name="pvDeviceId">Target device</param>
    /// <param name="pvMSPFileInfo">Image fileinfo</param>
    /// <returns>Command handle</returns>
    public UInt64 SendImageRequest_V1(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority,
      MSPDevices pvDeviceId, FileInfo pvMSPFileInfo)
    {
      // A null or missing file skips everything and ends in the IOException at the bottom.
      if (pvMSPFileInfo != null &&
        pvMSPFileInfo.Exists)
      {
        string fileString = null;
        StreamReader fileStream = null;
        // The finally block closes the reader even when OpenText succeeded but ReadToEnd throws.
        try
        {
          fileStream = pvMSPFileInfo.OpenText();
          fileString = fileStream.ReadToEnd();
        }
        finally
        {
          if (fileStream != null)
            fileStream.Close();
        }

        // An empty file, or text with no "@address" block, falls through to the
        // InvalidDataException below.
        if (!string.IsNullOrEmpty(fileString))
        {
          MatchCollection matches = m_MSPImageFileRegex.Matches(fileString);
          if (matches.Count > 0)
          {
            UInt16 pvProgramAddress = 0;

            List<KeyValuePair<UInt16, UInt16>> loVectorList = new List<KeyValuePair<UInt16, UInt16>>();

            // Get first line (PROGRAM data)
            Match match = matches[0];
            // Parsed as hex, e.g. "@C000" gives a program address of 0xC000.
            pvProgramAddress = UInt16.Parse(match.Groups["ADDRESS"].Value, System.Globalization.NumberStyles.HexNumber);

            CaptureCollection captures = match.Groups["DATA"].Captures;
            // One byte per DATA capture, in the order they appear, e.g. "31 40 00" gives {0x31,
            // 0x40, 0x00}.
            byte[] loProgramData = new byte[captures.Count];
            for (int i = 0; i < captures.Count; i++)
              loProgramData[i] = byte.Parse(captures[i].Value, System.Globalization.NumberStyles.HexNumber);

            // Run true vector data (VECTOR data)
            for (int matchIndex = 1; matchIndex < matches.Count; matchIndex++)
            {
              // Get address
              UInt16 pvVectorAddress = UInt16.Parse(matches[matchIndex].Groups["ADDRESS"].Value, System.Globalization.NumberStyles.HexNumber);

              // Later blocks are vector data. A block with an odd byte count throws
              // InvalidDataException, since bytes are combined in pairs.
              captures = matches[matchIndex].Groups["DATA"].Captures;
              
              // Check even data count 
              if (0 != (captures.Count & 1))
                throw new InvalidDataException(string.Format("Vector data at position 0x{0} contains uneven data count ({1})", pvVectorAddress.ToString("X4"), captures.Count));

              for (int dataIndex = 0; dataIndex < captures.Count; dataIndex += 2)
              {
                // Pairs bytes high byte first. For example, "@FFE0" followed by "12 34 56 78" adds
                // (0xFFE0, 0x1234) and (0xFFE2, 0x5678).
                loVectorList.Add(new KeyValuePair<UInt16, UInt16>
                  (
                    pvVectorAddress,
                    (UInt16)((UInt16.Parse(captures[dataIndex].Value, System.Globalization.NumberStyles.HexNumber) << 8) + UInt16.Parse(captures[dataIndex + 1].Value, System.Globalization.NumberStyles.HexNumber))
                  ));
                // Each word advances the address by 2. In the default unchecked context, 0xFFFE
                // plus 2 wraps to 0x0000.
                pvVectorAddress += 2;
              }
            }

            // A file with only a program block passes an empty vector list.
            return SendImageRequest_V1(tag, resultHandler, priority, pvDeviceId, pvProgramAddress, loProgramData, loVectorList);
          }
        }

        // Reached when the file text is empty or the regex finds no block.
        throw new InvalidDataException("Unable to capture PROGRAM data.");
      }

      throw new System.IO.IOException("Invalid image file.");
    }

    /// <summary>
    /// Send image
    /// </summary>
    /// <param name="tag">User tag</param>
    /// <param name="resultHandler">Result handler</param>
    /// <param name="priority">Command priority</param>
    /// <param name="pvDeviceId">Target device</param>
    /// <param name="pvMemoryOffset">Program memory offset</param>
    /// <param name="pvProgramCode">Program data to load</param>
    /// <param name="pvVectorList">Vector addresses and data to set</param>
    /// <returns>Command handle</returns>
    public UInt64 SendImageRequest_V1(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority, MSPDevices pvDeviceId, UInt16 pvMemoryOffset, byte[] pvProgramCode, List<KeyValuePair<ushort, ushort>> pvVectorList)
    {
      // Module comes from the base class and ties the command to this module's network.
      ISendableCommand lo_Command = PWCommandFactory.Instance.CreateSendableCommand<IMSPSendImageRequest>(Module);
      lo_Command.RequestProtocol.SetDefaultParameters(tag, resultHandler, priority);
      // Passed positionally: a byte of 1, then device, memory offset, program bytes and vector
      // list.
      lo_Command.SetExtraParameters((byte)1, pvDeviceId, pvMemoryOffset, pvProgramCode, pvVectorList);
      // The handle is read after enqueuing and identifies the command in later result events.
      lo_Command.RequestProtocol.Enqueue(Module.NetworkInterface);
      return lo_Command.CommandHandle;
    }

    /// <summary>
    /// Start booting
    /// </summary>
    /// <param name="tag">User tag</param>
    /// <param name="resultHandler">Result handler</param>
    /// <param name="priority">Command priority</param>
    /// <returns>Command handle</returns>
    public UInt64 StartBootloadRequest_V1(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority)
    {
      // No extra parameters are set; only tag, handler and priority configure this request.
      ISendableCommand lo_Command = PWCommandFactory.Instance.CreateSendableCommand<IMSPStartBootloadRequest>(Module);
      lo_Command.RequestProtocol.SetDefaultParameters(tag, resultHandler, priority);
      lo_Command.RequestProtocol.Enqueue(Module.NetworkInterface);
      return lo_Command.CommandHandle;
    }

    /// <summary>
    /// Status information request
    /// </summary>
    /// <param name="tag">User tag</param>
    /// <param name="resultHandler">Result handler</param>
    /// <param name="priority">Command priority</param>
    /// <returns>Command handle</returns>
    public UInt64 StatusInformationRequest(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority)
    {
      // Same create, configure and enqueue sequence as the bootload start, with no extra
      // parameters.
      ISendableCommand lo_Command = PWCommandFactory.Instance.CreateSendableCommand<IMSPStatusInformationRequest>(Module);
      lo_Command.RequestProtocol.SetDefaultParameters(tag, resultHandler, priority);
      lo_Command.RequestProtocol.Enqueue(Module.NetworkInterface);
      return lo_Command.CommandHandle;
    }
    #endregion
  }
}
