/*
 * Builds the debug request that enables or disables one QSpy record, sub-command 0x06.
 * CreateCommand checks the record id against 32 767 and turns the enable flag into 1 or 0. It then
 * sends the flag byte followed by the id, high byte first, on the Programming service without the
 * programming lock.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.Debug
{
    #region Using Directives

    using System;

    using PRINOZO.Common.Extensions.System;
    using PRINOZO.FCP.Protocols.Piccolo.Commands;
    using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
    using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.Debug;

    #endregion

    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Debug.FilterQSpyRecordV1 instead.")]
    public class DebugSetQSpyRecordFilterCommandFactory
        : DeviceSubCommandFactory, IDebugSetQSpyRecordFilterCommandFactory
    {
        /****************************************** Constant & Static Fields ******************************************/

        /****************************************** Instance Fields ******************************************/

        /*********************************************** Properties ***********************************************/
        public override Byte CommandCode { get; } = 0x06;
        /// <summary>
        /// Bit 6 pairs with command code 0x06.
        /// </summary>
        public override Int32 CapabilityBitIndex { get; } = 6;
        protected override DeviceCommandType CommandType { get; } = DeviceCommandType.Debug;

        /**************************************************** API *************************************************/

        public IPiccoloCommand<INullResponse> CreateCommand(Boolean enableTheRecords, Int32 qSpyRecordId)
        {
            // 32 767 is the largest id whose 16-bit form keeps the top bit clear; larger ids are
            // refused before the cast.
            if (qSpyRecordId > 32_767)
            {
                throw new InvalidOperationException($"The QSpy record id is invalid: {qSpyRecordId}");
            }

            var qSpyRecordIdAsShort = (UInt16) qSpyRecordId;
            // The enable flag becomes a single byte: 1 for true, 0 for false.
            var enableTheRecordsAsByte = (Byte) (enableTheRecords ? 1 : 0);

            // No length byte leads this payload; enabling record 300 gives 01 01 2C.
            var subCommand = new Byte[]
                             {
                                 enableTheRecordsAsByte,
                                 qSpyRecordIdAsShort.HighByte(),
                                 qSpyRecordIdAsShort.LowByte()
                             };

            // The programming lock is not required, and no response data is expected.
            var command =
                new ExtendedPacketizationPiccoloCommandWithNullResponse
                (
                    PiccoloServiceType.Programming,
                    GetSubCommandBytes(subCommand),
                    isProgrammingLockRequired: false
                );

            return command;
        }
    }
}
