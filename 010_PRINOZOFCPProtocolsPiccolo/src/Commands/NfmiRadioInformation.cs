/*
 * Holds five unsigned 16-bit values reported about the NFMI radio: initial sync delta, initial
 * carrier frequency offset, transmit power, and the CTuning and RTuning values, all set once by
 * the constructor.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Commands
{
    public class NfmiRadioInformation
    {
        public NfmiRadioInformation(ushort initialSyncDelta, ushort initialCarrierFrequencyOffset, ushort transmitPower, ushort cTuning, ushort rTuning)
        {
            InitialSyncDelta = initialSyncDelta;
            InitialCarrierFrequencyOffset = initialCarrierFrequencyOffset;
            TransmitPower = transmitPower;
            CTuning = cTuning;
            RTuning = rTuning;
        }

        public ushort InitialSyncDelta { get; }
        public ushort InitialCarrierFrequencyOffset { get; }
        public ushort TransmitPower { get; }
        public ushort CTuning { get; }
        public ushort RTuning { get; }
    }
}
