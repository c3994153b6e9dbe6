/*
 * Builds the IMU control-flags command: sub-command 4 with a four-byte input (a count byte, the
 * setControlFlagsToOne byte and the 16-bit flag mask) and a reply decoded as INullResponse.
 */
using System;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.InertialMeasurementUnit;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.InertialMeasurementUnit;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.InertialMeasurementUnit
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.InertialMeasurementUnit.SetControlFlagsV1a instead.")]
    public class ImuSetControlFlagsCommandFactory : DeviceSubCommandFactory, IImuSetControlFlagsCommandFactory
    {
        public override byte CommandCode => 4;

        public override int CapabilityBitIndex => 4;

        protected override DeviceCommandType CommandType => DeviceCommandType.InertialMeasurementUnit;

        public IPiccoloCommand<INullResponse> CreateCommand(bool setControlFlagsToOne,
                                                            ImuControlFlags controlFlags)
        {
            controlFlags.Sanitize();
            // The mask goes out as two bytes, HighByte() before LowByte(); the ushort cast means
            // only 16 bits of the flags value are sent.
            var controlFlagsValue = (ushort) controlFlags;
            // The leading 3 equals the number of bytes after it; Convert.ToByte turns
            // setControlFlagsToOne into 1 for true and 0 for false.
            var inputBytes = new[]
                                 {
                                     (byte) 3,
                                     Convert.ToByte(setControlFlagsToOne),
                                     controlFlagsValue.HighByte(),
                                     controlFlagsValue.LowByte()
                                 };

            return new ExtendedPacketizationPiccoloCommandWithNullResponse(PiccoloServiceType.Programming,
                                                                           GetSubCommandBytes(inputBytes),
                                                                           true);
        }
    }
}
