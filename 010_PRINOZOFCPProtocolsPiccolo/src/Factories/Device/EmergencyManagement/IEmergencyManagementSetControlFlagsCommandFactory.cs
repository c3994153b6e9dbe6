/*
 * Declares an obsolete factory contract for a command built from an
 * EmergencyManagementControlFlags mask and a setCommandFlagsToOne choice. It uses the same flags
 * type that the get-flags command returns.
 */
using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.EmergencyManagement;


namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.EmergencyManagement
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.EmergencyManagement.SetControlFlagsV1 instead.")]
    public interface IEmergencyManagementSetControlFlagsCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        IPiccoloCommand<INullResponse> CreateCommand( bool setCommandFlagsToOne
                                                    , EmergencyManagementControlFlags controlFlags);
    }
}
