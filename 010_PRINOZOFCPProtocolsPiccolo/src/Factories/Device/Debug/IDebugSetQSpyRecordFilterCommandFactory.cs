/*
 * Declares an obsolete factory contract for a command that filters QSpy records. It takes one int
 * record id per command, with enableTheRecords as the on/off choice.
 */
using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.Debug;


namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.Debug
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Debug.FilterQSpyRecordV1 instead.")]
    public interface IDebugSetQSpyRecordFilterCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        IPiccoloCommand<INullResponse> CreateCommand( bool enableTheRecords
                                                    , int qSpyRecordId);
    }
}
