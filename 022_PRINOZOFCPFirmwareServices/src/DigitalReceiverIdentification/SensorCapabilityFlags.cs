/*
 * Bit flags with one bit per sensor capability, combined with | into a ushort; None (0) means no
 * capability.
 */
using System;

namespace PRINOZO.FCP.FirmwareServices.DigitalReceiverIdentification;

[Flags]
public enum SensorCapabilityFlags : ushort
{
    None                  = 0b_0000_0000_0000_0000,
    OpticalHeartRate      = 0b_0000_0000_0000_0001,
    Temperature           = 0b_0000_0000_0000_0010,
    OpticalSpO2           = 0b_0000_0000_0000_0100,
    InwardFacingMicrophone = 0b_0000_0000_0000_1000
}
