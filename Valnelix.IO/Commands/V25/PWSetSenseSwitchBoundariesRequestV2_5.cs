/*
 * Sets upper and lower sense switch boundaries with command "0104", built on
 * PWBaseSendableCommand. This class supplies the command code, a timeout and a delay from the
 * sender's settings, an IAckReply filter and the payload. SetExtraParameters must store the five
 * values before BuildData reads them. AckReceived maps the acknowledgement codes onto the shared
 * CommandState.
 */
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.Commands.Interfaces.Sendable;
using Valnelix.IO.DataTypes;
using Valnelix.IO.DataTypes.Sense;
using Valnelix.IO.Protocols.Base.ReceivedProto;
using Valnelix.IO.Protocols.Interfaces;
using System;

namespace Valnelix.IO.Commands.V25
{
  internal class PWSetSenseSwitchBoundariesRequestV2_5 : PWBaseSendableCommand, ISetSenseSwitchBoundariesRequest
  {
    private PWSenseBoundaryType _boundaryType;
    /// <summary>
    /// Kept as a double, but assigned only from a ushort and cast back to ushort in BuildData, so
    /// any value from 0 to 65535 comes back unchanged.
    /// </summary>
    private double _upperBoundary;
    private PWSenseBoundaryAction _upperAction;
    private double _lowerBoundary;
    private PWSenseBoundaryAction _lowerAction;

    #region Overrides
    public override int SendTimeout
    {
      get
      {
        return RequestProtocol.Sender.Settings.SendSetSenseBoundariesTimeout;
      }
    }

    public override int PostSendDelay
    {
      get
      {
        return RequestProtocol.Sender.Settings.SendSetSenseBoundariesDelay;
      }
    }

    public override PWSimpleVersion Version
    {
      get { return new PWSimpleVersion(2,5); }
    }

    protected override string Command
    {
      get { return "0104"; }
    }

    protected override IPWCommandFilterItem[] FilterItems
    {
      get { return new[] { new PWCommandFilterItem<IAckReply>(AckReceived) }; }
    }

    public override void SetExtraParameters(params object[] pvParameters)
    {
      // Expected order is boundary type, upper value, upper action, lower value, lower action. All
      // checks run before any field is assigned.
      if (pvParameters.Length != 5)
      {
        throw new ArgumentException("Invalid argument count. 5 arguments expected");
      }
      if (!(pvParameters[0] is PWSenseBoundaryType))
      {
        throw new ArgumentException("Invalid argument type. Argument should have type PWSenseBoundaryType");
      }
      // Boxed values must be exactly ushort. An int such as 300 is rejected, so callers pass
      // (ushort)300.
      if (!(pvParameters[1] is ushort))
      {
        throw new ArgumentException("Invalid argument type. Argument should have type UInt16");
      }
      if (!(pvParameters[2] is PWSenseBoundaryAction))
      {
        throw new ArgumentException("Invalid argument type. Argument should have type PWSenseBoundaryAction");
      }
      if (!(pvParameters[3] is ushort))
      {
        throw new ArgumentException("Invalid argument type. Argument should have type UInt16");
      }
      if (!(pvParameters[4] is PWSenseBoundaryAction))
      {
        throw new ArgumentException("Invalid argument type. Argument should have type PWSenseBoundaryAction");
      }

      _boundaryType = (PWSenseBoundaryType)pvParameters[0];
      _upperBoundary = (ushort)pvParameters[1];
      _upperAction = (PWSenseBoundaryAction)pvParameters[2];
      _lowerBoundary = (ushort)pvParameters[3];
      _lowerAction = (PWSenseBoundaryAction)pvParameters[4];
    }
    #endregion

    public override string BuildData()
    {
      // Payload order is MAC, type, upper value, upper action, lower value, lower action, with the
      // type and both actions sent as bytes.
      return RequestProtocol.BuildData(RequestProtocol.Sender.MacId, (byte)_boundaryType, (ushort)_upperBoundary, (byte)_upperAction, (ushort)_lowerBoundary, (byte)_lowerAction);
    }
    #region Concrete Extra Implementation for specific Command
    public void AckReceived(IAckReply pvCommand)
    {
      // HN_OK leaves CommandState and ErrorMessage unchanged. Within this class only the boundary
      // ACK marks success, while its NACK or any other code marks an error.
      if (pvCommand.Ack_Code == AckCode.HN_OK)
      {
        //nop
      }
      else if (pvCommand.Ack_Code == AckCode.HN_ACKSETSENSEBOUNDARIES_ACK)
      {
        RequestProtocol.CommandState = PWCommandState.Success;
      }
      else if (pvCommand.Ack_Code == AckCode.HN_ACKSETSENSEBOUNDARIES_NACK)
      {
        ErrorMessage = "Invalid ACK reply (HN_ACKSETSENSEBOUNDARIES_NACK)";
        RequestProtocol.CommandState = PWCommandState.Error;
      }
      else
      {
        ErrorMessage = "Invalid ACK reply";
        RequestProtocol.CommandState = PWCommandState.Error;
      }
    }
    #endregion
  }
}
