/*
 * Members that every new-battery record shares: the voltage in millivolts and the raw bytes.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    [GenerateDataProvider(Name = "NewBatteryFields", Description = "New (not used battery) use log information.")]
    public interface IAfsReadNewBatteryLogV1Frame
    {
        /// <summary>
        /// The voltage is stored as ushort but published to the data provider as short.
        /// </summary>
        [GenerateDataProvider(Name = nameof(Voltage), Description = "Metal-air battery voltage in mV.", Type = typeof(short))]
        ushort Voltage { get; }
        IReadOnlyList<byte> GetBytes();
    }
}
