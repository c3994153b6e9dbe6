/*
 * Declares an obsolete factory contract for an argument-free command whose result type,
 * EmergencyManagementControlFlags, is the same type the set-flags factory takes.
 */
using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.EmergencyManagement;


namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.EmergencyManagement
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.EmergencyManagement.GetControlFlagsV1 instead.")]
    public interface IEmergencyManagementGetControlFlagsCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        IPiccoloCommand<EmergencyManagementControlFlags> CreateCommand();
    }
}
