namespace PRINOZO.FCP.FirmwareServices.FirmwareLoad.Implementation.Steps
{
  using System;
  using System.Linq;
  using System.Threading.Tasks;
  using PRINOZO.Common.ComponentFramework;
  using PRINOZO.Common.ComponentFramework.Data;
  using PRINOZO.Common.Logging;
  using PRINOZO.FCP.Protocols.Piccolo.Commands;
  using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.RadioFrequency;
  using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.System;

  /// <summary>
  ///   Contains logic to check certain things about the device before executing the load.
  /// </summary>
  [Obsolete("FirmwareLoad is no longer maintained. Use Manufacturing Suite or Ignite instead.")]
  public class DevicePreparationStep : IFirmwareLoadStep
  {
    /// <summary>
    /// Filled in by dependency resolution, not by the constructor; it is null until resolution has
    /// run.
    /// </summary>
    [NeedsDependency]
    private readonly ICategorizedLogger _logger;

    /// <summary>
    ///   Contains logic to check certain things about the device before executing the load.
    /// </summary>
    public DevicePreparationStep(string description)
    {
      Description = description ?? string.Empty;
    }

    /// <inheritdoc />
    public FirmwareLoadAction Action => FirmwareLoadAction.DevicePreparation;

    /// <inheritdoc />
    public string Description { get; private set; }

    /// <inheritdoc />
    public async Task ExecuteAsync(IFirmwareLoadSharedData sharedData)
    {
      // All command components are looked up up front; the V1a programming mode command may be
      // absent, and the older command is used in its place.
      var readDeviceExceptionStatusCommand = sharedData.ActiveProtocolInstance.GetComponent<IReadDeviceExceptionStatusCommandV1>();
      var readDeviceStatusCommand = sharedData.ActiveProtocolInstance.GetComponent<IReadDeviceStatusCommand>();
      var requestProgrammingModeCommand = sharedData.ActiveProtocolInstance.GetComponent<IRequestProgrammingModeCommand>();
      var requestProgrammingModeCommandV1a = sharedData.ActiveProtocolInstance.GetComponent<IRequestProgrammingModeCommandV1a>();
      var readRfStatusCommand = sharedData.ActiveProtocolInstance.GetComponent<IRadioFrequencyReadStatusCommand>();
      var readMacAddressCommand = sharedData.ActiveProtocolInstance.GetComponent<IRadioFrequencyReadMacAddressCommand>();

      // The exception status is read and logged only; it never stops the load.
      var exceptionStatus = await readDeviceExceptionStatusCommand.ReadDeviceExceptionStatusAsync().ConfigureAwait(false);
      _logger.Debug($"Exception status is {exceptionStatus.ExceptionCode}.");

      // Set the device into the programming mode
      _logger.Debug("Reading device status...");
      var deviceStatus = await readDeviceStatusCommand.ReadDeviceStatusAsync().ConfigureAwait(false);
      // Programming mode is requested only when the device is not already in it.
      if (!deviceStatus.IsInProgrammingMode)
      {
        _logger.Debug("Requesting device programming mode...");
        bool success;

        if (requestProgrammingModeCommandV1a != null)
        {
            // V1a is preferred when the protocol provides it.
            success = await requestProgrammingModeCommandV1a.EnterProgrammingModeAsync(false, false).ConfigureAwait(false);
        }
        else
        {
            // Use the old command v1
            success = await requestProgrammingModeCommand.EnterProgrammingModeAsync(false).ConfigureAwait(false);
        }
        
        if (success)
        {
          _logger.Debug("Programming mode was given!");
        }
        else
        {
          var errorMessage = "Programming mode was not granted on the device.";
          _logger.Error(errorMessage);
          // The step throws if the device refuses, so no memory is written outside programming
          // mode.
          throw new InvalidOperationException(errorMessage);
        }
      }

      // Check what radio image is active
      _logger.Debug("Checking which radio image is active...");
      var radioStatus = await readRfStatusCommand.ReadRadioFrequencyStatusAsync().ConfigureAwait(false);
      // The recovery flag decides the active image: no flag means main. LoadImageStep uses this
      // value to choose radio image segments.
      sharedData.MainRadioImageActive = !radioStatus.HasFlag(RadioStatuses.RecoveryFirmwareImageActive);
      var imageString = sharedData.MainRadioImageActive == true ? "Main" : "Recovery";
      _logger.Debug($"{imageString} radio image is active.");

      // Get the device address
      if (sharedData.MainDeviceAddress is null)
      {
          // First check if this is wireless or wired -- if wireless, we need to assume that the 
          // IDeviceProgrammerConnection contains the recovery or backup address (won't be main)
          DeviceAddress deviceAddress;
          // Addresses already set in shared data are kept and never read again.
          if (sharedData.ProgrammableDevice.IsWireless)
          {
              // Wireless devices read the main MAC from the radio with false; the recovery MAC is
              // read below with true.
              deviceAddress = await readMacAddressCommand.ReadMacAddressAsync(false).ConfigureAwait(false);
          }
          else
          {
              // The device address already points to main device address -- just pass it on
              deviceAddress = sharedData.ProgrammableDevice.DeviceAddress;
          }
          // Normalised so a byte-reversed address is stored in the expected order.
          sharedData.MainDeviceAddress = ValidateDeviceAddressEndianness(deviceAddress);
          _logger.Debug($"Main address is {sharedData.MainDeviceAddress}");
      }

      // On wired devices both main and recovery end up with the same connection address.
      if (sharedData.RecoveryDeviceAddress is null)
      {
          // First check if this is wireless or wired -- if wireless, we need to assume that the 
          // IDeviceProgrammerConnection contains the recovery or backup address (won't be main)
          DeviceAddress deviceAddress;
          if (sharedData.ProgrammableDevice.IsWireless)
          {
              deviceAddress = await readMacAddressCommand.ReadMacAddressAsync(true).ConfigureAwait(false);
          }
          else
          {
              // The device address already points to main device address -- just pass it on
              deviceAddress = sharedData.ProgrammableDevice.DeviceAddress;
          }
          sharedData.RecoveryDeviceAddress = ValidateDeviceAddressEndianness(deviceAddress);
          _logger.Debug($"Recovery address is {sharedData.RecoveryDeviceAddress}");
      }
    }

    /// <summary>
    /// Only a 6-byte address starting 9C 9C 1D is taken as in order; one ending 1D 9C 9C is
    /// reversed whole.
    /// </summary>
    private DeviceAddress ValidateDeviceAddressEndianness(DeviceAddress addressToCheck)
    {
      // OKAY the device addresses are all byte swapped, since the Piccolo is little endian, this is converting from little to big endian.
      // The byte arrays are a bit finicky, get the byte address represented by the DeviceAddress.
      var bytes = addressToCheck.GetAddressBytes();

      // If the length isn't 6 just don't touch it at all
      if (bytes.Length == 6 &&

          // Start off by determining if the address has already been swapped.
          // The macs are expected to start with 9C 9C 1D.
          // Check if they are not the same and try to byte swap
          !bytes.Take(3).SequenceEqual(new[] {(byte) 0x9C, (byte) 0x9C, (byte) 0x1D}))
      {
        // Check if the last 3 bytes are equal, if so swap it around because we are sure this is the first case.
        var lastThreeBytes = new byte[3];
        // Example: 11 22 33 1D 9C 9C becomes 9C 9C 1D 33 22 11; an address matching neither
        // pattern is returned as it is.
        Array.Copy(bytes, 3, lastThreeBytes, 0, 3);

        if (lastThreeBytes.SequenceEqual(new[] {(byte) 0x1D, (byte) 0x9C, (byte) 0x9C}))
        {
          return new DeviceAddress(bytes.Reverse());
        }
      }
      return addressToCheck;
    }
  }
}
