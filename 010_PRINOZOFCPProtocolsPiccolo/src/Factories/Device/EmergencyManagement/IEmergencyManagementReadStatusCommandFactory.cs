/*
 * Declares an obsolete factory contract for an argument-free command whose result is typed
 * EmergencyManagementStatusFlags, distinct from the control flags type.
 */
using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.EmergencyManagement;


namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.EmergencyManagement
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.EmergencyManagement.GetStatusV1 instead.")]
    public interface IEmergencyManagementReadStatusCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        IPiccoloCommand<EmergencyManagementStatusFlags> CreateCommand();
    }
}
