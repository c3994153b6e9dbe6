/*
 * Builds the debug capabilities read request, sub-command 0x01, whose result is a set of integers
 * decoded by ExtendedPacketizationPiccoloCommandReturningSetOfInts. It is the only factory here
 * not marked obsolete. Besides the usual code, bit index and command type, it exposes a
 * CapabilityType of Debug.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.Debug
{
    using PRINOZO.FCP.Protocols.Piccolo.Capabilities;
    using PRINOZO.FCP.Protocols.Piccolo.Commands;
    using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
    using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.Debug;
    using System;
    using global::System.Collections.Generic;

    public class ReadDebugCapabilitiesCommandFactory
        : DeviceSubCommandFactory, IReadDebugCapabilitiesCommandFactory
    {
        /****************************************** Constant & Static Fields ******************************************/

        /****************************************** Instance Fields ******************************************/

        /*********************************************** Properties ***********************************************/

        public override Byte CommandCode { get; } = 0x01;
        /// <summary>
        /// Bit 1 pairs with command code 0x01.
        /// </summary>
        public override Int32 CapabilityBitIndex { get; } = 1;
        protected override DeviceCommandType CommandType { get; } = DeviceCommandType.Debug;
        /// <summary>
        /// CapabilityType is a public property that only this factory among those shown exposes;
        /// here it is Debug.
        /// </summary>
        public CapabilityType CapabilityType { get; } = CapabilityType.Debug;

        /**************************************************** API *************************************************/

        public IPiccoloCommand<ISet<Int32>> CreateCommand()
        {
            // The command is sent on the Programming service with no payload and without the
            // programming lock.
            var command =
                new ExtendedPacketizationPiccoloCommandReturningSetOfInts
                (
                    PiccoloServiceType.Programming,
                    GetSubCommandBytes(),
                    isProgrammingLockRequired: false
                );

            return command;
        }
    }
}
