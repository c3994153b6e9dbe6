/*
 * Immutable struct that groups five integer radio values, each set once in the constructor:
 * InitialSyncDelta, InitialCarrierFrequencyOffsetValue, TransmitPowerValue, CTuningValue and
 * RTuningValue.
 */
namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations
{
    /// <exclude />
    public struct RadioInformation
    {
        /// <summary>
        /// Because this is a struct, default(RadioInformation) skips this constructor and has all
        /// five values set to zero.
        /// </summary>
        public RadioInformation(int initialSyncDelta, int initialCarrierFrequencyOffsetValue, int transmitPowerValue, int cTuningValue, int rTuningValue)
        {
            this.InitialSyncDelta = initialSyncDelta;
            this.InitialCarrierFrequencyOffsetValue = initialCarrierFrequencyOffsetValue;
            this.TransmitPowerValue = transmitPowerValue;
            this.CTuningValue = cTuningValue;
            this.RTuningValue = rTuningValue;
        }

        public int InitialSyncDelta
        {
            get;
        }

        public int InitialCarrierFrequencyOffsetValue
        {
            get;
        }

        public int TransmitPowerValue
        {
            get;
        }

        public int CTuningValue
        {
            get;
        }

        public int RTuningValue
        {
            get;
        }
    }
}
