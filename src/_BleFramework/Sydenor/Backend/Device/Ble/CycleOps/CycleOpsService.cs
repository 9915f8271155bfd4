/*
 * Drives a trainer through a single vendor control-point characteristic over BLE. When
 * characteristics are discovered it keeps the control point and subscribes to it. A successful
 * subscription adds power and slope commands, registers the notification handler and marks the
 * service ready. SendCommand answers the two calibration queries locally and turns the other
 * commands into opcode packets, written with response through ProcessBasicCommand. Device replies
 * arrive as notifications in CycleOpsControlPointCharacteristicRead, which takes the pending
 * command, records the target or gear the device confirmed and completes the command. The
 * confirmed power and slope targets are cached so that identical requests skip the write, and
 * write callbacks update calibrationStatus.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PeldaRia.Maths;
using PeldaRia.Utils;
using PeldaRia.Utils.Units;
using Sydenor.Backend.Device.Ble.Characteristic;
using Sydenor.Backend.Device.Ble.Csc;
using Sydenor.Backend.Device.Ble.Ftms;
using Sydenor.Backend.Device.Ble.HwInterface;
using Sydenor.Backend.Device.Ble.Service;
using Sydenor.Backend.Device.Calibration;
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Utils.IO;

namespace Sydenor.Backend.Device.Ble.CycleOps
{
  public class CycleOpsService : BleService
  {
    protected override TimeSpan PreventIdleTimeSpan
    {
      // Fixed 30-second value supplied to the base class.
      get { return TimeSpan.FromSeconds(30); }
    }

    public ProductType ProductType { get; }

    public bool SupportsGearing
    {
      // True only when the constructor added SetTargetGear, which happens for the Phantom product
      // type.
      get { return SupportsCommands(CommandType.SetTargetGear); }
    }

    /// <summary>
    /// Stays null until a gear-ratio reply has been handled in the notification handler.
    /// </summary>
    public double? CurrentGear { get; private set; }

    /// <summary>
    /// Subtracted from the settings' total weight when building slope parameters, and also used as
    /// the size of the byte buffer behind every packet writer in this class.
    /// </summary>
    private const int DefaultDeviceBikeWeight = 10;

    private BleCharacteristicInfo cycleOpsControlPointCharacteristic;
    private bool cycleOpsControlPointCharacteristicSubscribed;
    /// <summary>
    /// Last target the device confirmed; after a confirmed reply at most one of these two fields is
    /// non-null, because each confirmation clears the other one.
    /// </summary>
    private PowerParams targetPowerOnDevice;
    private SlopeParams targetSlopeOnDevice;

    /// <summary>
    /// Replaced only by the warm-up, start and stop write callbacks, and returned unchanged for
    /// GetRollDownCalibrationStatus.
    /// </summary>
    private KeepSpeedCalibrationStatus calibrationStatus = new KeepSpeedCalibrationStatus(RollDownCalibrationStatus.NotCalibrated);

    public CycleOpsService(BleServiceInfo serviceInfo, IDeviceEnvironment settings, IBleHwInterface hwInterface,
      ServiceStateChanged serviceStateChanged, ProductType productType = Ble.CycleOps.ProductType.Unknown) : base(serviceInfo, settings, hwInterface, serviceStateChanged)
    {
      ProductType = productType;

      // Phantom gains gear commands and PowerBeam or DirectDriveTrainer gain roll-down calibration
      // commands; power and slope are added only after the control point is subscribed.
      switch (productType)
      {
        case ProductType.Phantom:
          SupportedCommands |= CommandType.SetTargetGear;
          SupportedCommands |= CommandType.GetCurrentGear;
          break;
        case ProductType.PowerBeam:
        case ProductType.DirectDriveTrainer:
          SupportedCommands |= CommandType.GetRollDownCalibrationType;
          SupportedCommands |= CommandType.WarmupRollDownCalibration;
          SupportedCommands |= CommandType.StartRollDownCalibration;
          SupportedCommands |= CommandType.StopRollDownCalibration;
          SupportedCommands |= CommandType.GetRollDownCalibrationStatus;
          SupportedCommands |= CommandType.GetRollDownCalibrationParameters;
          SupportedCommands |= CommandType.GetRollDownCalibrationType;
          break;
      }
    }

    public override bool SendCommand(Command command)
    {
      // Answered without touching the device: a keep-speed window of 18 to 21 mph, about 8.05 to
      // 9.39 m/s, plus a 120-second duration.
      if (command.Type == CommandType.GetRollDownCalibrationParameters)
      {
        command.InvokeAction(CommandResponseCode.Success, new KeepSpeedCalibrationParameters(
          UnitConverter.ConvertSpeed(18, Unit.MilesPerHour, Unit.MetersPerSecond),
          UnitConverter.ConvertSpeed(21, Unit.MilesPerHour, Unit.MetersPerSecond),
          TimeSpan.FromSeconds(120)
        ));
        return true;
      }
      
      if (command.Type == CommandType.GetRollDownCalibrationType)
      {
        command.InvokeAction(CommandResponseCode.Success, RollDownCalibrationType.KeepSpeed);
        return true;
      }

      // A null characteristic means the command cannot go out now, and the caller gets false.
      var characteristic = CheckServiceCanSendCommand(command);
      if (characteristic == null)
      {
        return false;
      }

      switch (command.Type)
      {
        case CommandType.SetTargetPower: return ProcessBasicCommand<int, PowerParams>(command, characteristic, (int power) => new PowerParams(power), SendTargetPower);
        case CommandType.SetTargetSlope: return ProcessBasicCommand<double, SlopeParams>(command, characteristic, (double param) =>
        {
          // PowerBeam gets no negative grade, so -2.0 becomes 0.0. Rider weight is total weight
          // minus 10, so 85 becomes 75.
          if (param < 0.0 && ProductType == ProductType.PowerBeam)
            param = 0.0;
          return new SlopeParams(param, settings.TotalWeight - DefaultDeviceBikeWeight);
        }, SendTargetSlope);

        case CommandType.WarmupRollDownCalibration: return ProcessBasicCommand(command, characteristic, CalibrationWarmup);
        case CommandType.StartRollDownCalibration: return ProcessBasicCommand(command, characteristic, StartCalibration);
        case CommandType.StopRollDownCalibration: return ProcessBasicCommand(command, characteristic, StopCalibration);

        // If the parameter is not a GearData, the method returns false and nothing is written.
        case CommandType.SetTargetGear: return command.GetTypedParam(out GearData gear) && ProcessBasicCommand(command, characteristic, ch => SetTargetGear(ch, gear));
        case CommandType.GetCurrentGear: return ProcessBasicCommand(command, characteristic, GetCurrentGear);

        case CommandType.GetRollDownCalibrationStatus:
        {
          // The cached status is reported to the caller at once, before the device query is sent;
          // the query's reply is handled later by the notification handler.
          command.Action?.Invoke(new CommandResponseStatus(CommandType.GetRollDownCalibrationStatus, CommandResponseCode.Success), calibrationStatus);
          return ProcessBasicCommand(command, characteristic, GetCalibrationValue);
        }
      }

      // Command types not handled above are passed to the base implementation.
      return base.SendCommand(command);
    }

    protected override BleCharacteristicInfo GetCharacteristicForCommandType(CommandType type)
    {
      switch (type)
      {
        case CommandType.SetTargetPower:
        case CommandType.SetTargetSlope:
        case CommandType.WarmupRollDownCalibration:
        case CommandType.StartRollDownCalibration:
        case CommandType.StopRollDownCalibration:
        case CommandType.GetRollDownCalibrationStatus:
        case CommandType.SetTargetGear:
        case CommandType.GetCurrentGear:
          // Every device-bound command in this class shares the one control point, so replies must
          // be matched to commands in queue order.
          return cycleOpsControlPointCharacteristic;
      }

      return null;
    }

    protected override void CharacteristicsDiscovered(BleServiceInfo service, BleResponse<List<BleCharacteristicInfo>> response)
    {
      response.Data.ForEach(characteristic =>
      {
        // Only the control-point characteristic is kept; the rest of the service becomes usable
        // once its subscription callback reports success.
        if (characteristic.MatchGuid(BleApi.Characteristics.CycleOpsControlPoint))
        {
          cycleOpsControlPointCharacteristic = characteristic;
          hwInterface.SubscribeCharacteristic(cycleOpsControlPointCharacteristic, CycleOpsControlPointCharacteristicSubscribed);
        }
      });
    }

    protected override bool CheckState()
    {
      // The service counts as ready only after the control-point subscription has succeeded.
      return cycleOpsControlPointCharacteristicSubscribed;
    }

    private bool SendTargetPower(Command command, BleCharacteristicInfo characteristic, PowerParams powerParams)
    {
      // The packet is written only when NeedsSendResistance finds the new target differs from the
      // confirmed one. Otherwise the pending entry is removed and the command completes at once
      // with the cached power, because no notification would arrive to complete it.
      if (NeedsSendResistance(targetPowerOnDevice, powerParams))
      {
        return WriteControlResistance(characteristic, CycleOpsFactory.SetPowerPacket(powerParams), CycleOpsControlPointCharacteristicWrote);
      }

      GetAndRemoveCommand(characteristic, command.Type);
      command.InvokeSuccessAction(targetPowerOnDevice?.Power);
      return true;
    }

    private bool SendTargetSlope(Command command, BleCharacteristicInfo characteristic, SlopeParams slopeParams)
    {
      // Same skip-and-complete logic as for power, using the cached slope.
      if (NeedsSendResistance(targetSlopeOnDevice, slopeParams))
      {
        return WriteControlResistance(characteristic, CycleOpsFactory.SetSlopePacket(slopeParams), CycleOpsControlPointCharacteristicWrote);
      }

      GetAndRemoveCommand(characteristic, command.Type);
      command.InvokeSuccessAction(targetSlopeOnDevice?.Slope);
      return true;
    }

    private bool SetTargetGear(BleCharacteristicInfo characteristic, GearData gear)
    {
      double ratio = gear.Ratio;

      // Ratios outside 0.01 to 4.83 throw instead of being written. Inside the range the value is
      // scaled by 100 and truncated: 2.5 becomes 250 and 1.239 becomes 123.
      if (ratio < 0.01 || ratio > 4.83)
      {
        throw new ArgumentOutOfRangeException($"Unable to send such a gear: {gear}, gear ratio limits are <0.01;4.83>");
      }

      var gearValue = (ushort)(ratio * 100);

      var writer = new MemoryStreamWriter(new byte[DefaultDeviceBikeWeight]);
      // Packet layout is a 16-bit opcode followed by the 16-bit scaled ratio.
      writer.Write((Int16)ControlPointOpCode.SetGearRatio);
      writer.Write(gearValue);
      return hwInterface.WriteCharacteristic(characteristic, writer.GetBytes(), BleCharacteristicWriteType.WriteWithResponse, CycleOpsControlPointCharacteristicWrote);
    }
    
    private bool GetCurrentGear(BleCharacteristicInfo characteristic)
    {
      // Sends only the opcode; the gear value comes back in the notification.
      var writer = new MemoryStreamWriter(new byte[DefaultDeviceBikeWeight]);
      writer.Write((Int16)ControlPointOpCode.GetGearRatio);
      return hwInterface.WriteCharacteristic(characteristic, writer.GetBytes(), BleCharacteristicWriteType.WriteWithResponse, CycleOpsControlPointCharacteristicWrote);
    }

    private bool CalibrationWarmup(BleCharacteristicInfo characteristic)
    {
      var writer = new MemoryStreamWriter(new byte[DefaultDeviceBikeWeight]);
      writer.Write((Int16)ControlPointOpCode.SetControlAndTarget);
      // The status moves to WarmUp only when the write is acknowledged, not when the device later
      // reports progress.
      writer.Write((byte)ControlType.WarmUp);
      return hwInterface.WriteCharacteristic(characteristic, writer.GetBytes(), BleCharacteristicWriteType.WriteWithResponse,
        (characteristicInfo, response) =>
        {
          if(CheckCharacteristicWroteResponse(characteristicInfo, response))
            calibrationStatus = new KeepSpeedCalibrationStatus(RollDownCalibrationStatus.WarmUp);
        });
    }

    private bool StartCalibration(BleCharacteristicInfo characteristic)
    {
      var writer = new MemoryStreamWriter(new byte[DefaultDeviceBikeWeight]);
      writer.Write((Int16)ControlPointOpCode.SetControlAndTarget);
      // A successful write sets the status to Initializing.
      writer.Write((byte)ControlType.RollDownCalibration);
      return hwInterface.WriteCharacteristic(characteristic, writer.GetBytes(), BleCharacteristicWriteType.WriteWithResponse,
        (characteristicInfo, response) =>
        {
          if(CheckCharacteristicWroteResponse(characteristicInfo, response))
            calibrationStatus = new KeepSpeedCalibrationStatus(RollDownCalibrationStatus.Initializing);
        });
    }

    private bool StopCalibration(BleCharacteristicInfo characteristic)
    {
      var writer = new MemoryStreamWriter(new byte[DefaultDeviceBikeWeight]);
      writer.Write((Int16)ControlPointOpCode.SetControlAndTarget);
      // Stopping sends the HeadlessMode control type.
      writer.Write((byte)ControlType.HeadlessMode);
      return hwInterface.WriteCharacteristic(characteristic, writer.GetBytes(), BleCharacteristicWriteType.WriteWithResponse,
        (characteristicInfo, response) =>
        {
          // A finished Success or Failed outcome is kept; any other status returns to
          // NotCalibrated.
          if (CheckCharacteristicWroteResponse(characteristicInfo, response) && calibrationStatus.Status != RollDownCalibrationStatus.Success && calibrationStatus.Status != RollDownCalibrationStatus.Failed)
            calibrationStatus = new KeepSpeedCalibrationStatus(RollDownCalibrationStatus.NotCalibrated);
        });
    }

    private bool GetCalibrationValue(BleCharacteristicInfo characteristic)
    {
      var writer = new MemoryStreamWriter(new byte[DefaultDeviceBikeWeight]);
      // The reply goes through the notification handler, which passes it to characteristicChanged
      // listeners but has no switch case for this opcode.
      writer.Write((Int16)ControlPointOpCode.GetCalibrationValue);
      return hwInterface.WriteCharacteristic(characteristic, writer.GetBytes(), BleCharacteristicWriteType.WriteWithResponse, CycleOpsControlPointCharacteristicWrote);
    }

    private void CycleOpsControlPointCharacteristicWrote(BleCharacteristicInfo characteristic, BleResponse<BleCharacteristicWriteType> response)
    {
      // Only the write acknowledgement is checked here; the command completes later, when the
      // device's notification arrives.
      CheckCharacteristicWroteResponse(characteristic, response);
    }

    private void CycleOpsControlPointCharacteristicSubscribed(BleCharacteristicInfo characteristic, BleResponse response)
    {
      if (!CheckCharacteristicSubscribedResponse(characteristic, response))
      {
        // A failed subscription leaves the service Failed and no notification handler is
        // registered.
        State = ServiceState.Failed;
        return;
      }

      if (ProductType == ProductType.DirectDriveTrainer || ProductType == ProductType.PowerBeam || ProductType == ProductType.Phantom)
      {
        // Power and slope become available only after a successful subscription, and only for
        // these three product types.
        SupportedCommands |= CommandType.SetTargetPower | CommandType.SetTargetSlope;
      }

      hwInterface.RegisterCharacteristicUpdatedAction(characteristic, CycleOpsControlPointCharacteristicRead);
      // Set before CheckAndSetState so that CheckState already returns true.
      cycleOpsControlPointCharacteristicSubscribed = true;

      CheckAndSetState();
    }

    private void CycleOpsControlPointCharacteristicRead(BleCharacteristicInfo characteristic, BleResponse<byte[]> response)
    {
      var resultCode = CheckCharacteristicResponse(characteristic, response, (info, bleResponse) => new ControlPointValue(bleResponse.Data), out ControlPointValue controlPointValue);
      // Removes the oldest pending command for this characteristic whatever its type; a
      // notification with nothing pending is dropped.
      var currentCommandWrapper = GetAndRemoveCommand(characteristic);
      var currentCommand = currentCommandWrapper?.Command;

      if (currentCommand == null)
      {
        return;
      }

      if (resultCode != CommandResponseCode.Success)
      {
        // if device returned that command cannot be performed in current resistance mode
        // we should remove this command from queue, otherwise command queue will be locked until timeout 
        if (controlPointValue.RequestCommand == ControlPointOpCode.SetControlAndTarget 
          && (currentCommand.Type == CommandType.SetTargetPower || currentCommand.Type == CommandType.SetTargetSlope))
        {
          // Only rejected power or slope mode changes are failed here; other rejected commands
          // just return.
          InvokeError(currentCommandWrapper, resultCode);
        }

        return;
      }

      // Listeners receive every successful reply, including ones the switch below does not act on.
      characteristicChanged.Call(this, controlPointValue);

      switch (controlPointValue.RequestCommand)
      {
        case ControlPointOpCode.SetControlAndTarget:
          switch (controlPointValue.RequestControlType)
          {
            case ControlType.ManualPower:
            {
              // Completes only when the pending command matches the mode the device confirmed. The
              // other mode's cache is cleared because the device holds one mode at a time.
              if (currentCommand.Type == CommandType.SetTargetPower)
              {
                targetPowerOnDevice = controlPointValue.PowerParams;
                targetSlopeOnDevice = null;
                currentCommand.InvokeSuccessAction(controlPointValue.TargetPower);
                return;
              }
            }
              break;

            case ControlType.ManualSlope:
            {
              // Mirror of the power case, for a confirmed slope.
              if (currentCommand.Type == CommandType.SetTargetSlope)
              {
                targetPowerOnDevice = null;
                targetSlopeOnDevice = controlPointValue.SlopeParams;
                currentCommand.InvokeSuccessAction(controlPointValue.TargetSlope);
                return;
              }
            }
              break;
          }
          // if got incorrect power or slope mode, reset target power and slope
          targetSlopeOnDevice = null;
          targetPowerOnDevice = null;
          break;

        case ControlPointOpCode.SetGearRatio:
        case ControlPointOpCode.GetGearRatio:
          // Both setting and reading a gear update CurrentGear from the reply and complete the
          // pending command with it.
          CurrentGear = controlPointValue.GearRatio;
          currentCommand.InvokeSuccessAction(CurrentGear);
          break;
      }
    }
  }
}
