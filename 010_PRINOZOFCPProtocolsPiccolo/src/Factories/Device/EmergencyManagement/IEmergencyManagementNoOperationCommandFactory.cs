/*
 * Declares an obsolete factory contract for an argument-free emergency-management no-operation
 * command whose result type is INullResponse.
 */
using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.EmergencyManagement;


namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.EmergencyManagement
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.EmergencyManagement.NoOpV1 instead.")]
    public interface IEmergencyManagementNoOperationCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        IPiccoloCommand<INullResponse> CreateCommand();
    }
}
