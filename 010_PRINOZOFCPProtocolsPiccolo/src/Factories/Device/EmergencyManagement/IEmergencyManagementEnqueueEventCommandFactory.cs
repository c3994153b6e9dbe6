/*
 * Declares an obsolete factory contract for a command that enqueues an
 * EmergencyManagementEventCode. playIndicator is passed as a separate bool alongside the code.
 */
using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.EmergencyManagement;


namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.EmergencyManagement
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.EmergencyManagement.PostEventV1 instead.")]
    public interface IEmergencyManagementEnqueueEventCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        IPiccoloCommand<INullResponse> CreateCommand(EmergencyManagementEventCode eventCode
                                                   , bool playIndicator);
    }
}
