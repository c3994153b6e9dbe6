/*
 * Emergency management status in one byte; bit 0 marks the service ready.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.EmergencyManagement
{
    using System;

    [Flags]
    public enum EmergencyManagementStatusFlags : byte
    {
        None = 0,
        IsEmergencyManagementReady = 1 << 0,
    }
}
