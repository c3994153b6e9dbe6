/*
 * Declares an obsolete factory contract for a command that filters a QSpy object. The object is
 * picked by a DebugFilterObjectType and an int QSpy object id, and the result is INullResponse.
 */
using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.Debug;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.EmergencyManagement;


namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.Debug
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Debug.FilterQSpyObjectV1 instead.")]
    public interface IDebugFilterQSpyObjectCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        IPiccoloCommand<INullResponse> CreateCommand( DebugFilterObjectType objectToFilter
                                                    , int qSpyObjectId);
    }
}
