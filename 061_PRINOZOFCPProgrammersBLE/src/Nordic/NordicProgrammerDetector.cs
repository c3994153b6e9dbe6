/*
 * Gives the generic BLE detector the Nordic programmer type and a factory that wraps transceiver
 * info in a NordicProgrammer.
 */
using PRINOZO.FCP.Programmers.Connection;

namespace PRINOZO.FCP.Programmers.BLE.Nordic
{
    public class NordicProgrammerDetector : BleProgrammerDetector<NordicProgrammer, NordicProgrammerConnection, NordicBleTransceiverFactory>
    {
        protected override ProgrammerType ProgrammerTypeName => NordicProgrammer.ProgrammerTypeName;

        protected override NordicProgrammer CreateProgrammer(BleTransceiverInfo info) => new NordicProgrammer(info);
    }
}
