/*
 * Holds one set of bit-error-rate test figures together with the radio information they belong to.
 * The constructor copies each argument unchanged into a getter-only property. Nothing here
 * validates, scales or derives a value.
 */
namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations
{
    /// <summary>
    /// A default instance, created without the constructor, has every count at zero and
    /// RadioInformation at its default value.
    /// </summary>
    public struct BitErrorRateTestResults
    {
        public int ResultsCount { get; }

        public RadioInformation RadioInformation { get; }

        /// <summary>
        /// No ratio is computed here. A caller wanting an error rate divides this by
        /// BitsInTotalCount itself and has to handle a total of zero.
        /// </summary>
        public int BitsInErrorResults { get; }

        public int BitsInTotalCount { get; }

        public int InaGainAccumulation { get; }

        public int NbRssiMonAccumulationIntegrated { get; }

        public int NbRssiMonAccumulationCountSummed { get; }

        public int PacketErrorRateResults { get; }

        public int GainRefNb { get; }

        public BitErrorRateTestResults(int resultsCount, RadioInformation radioInformation, int bitsInErrorResults,
                                       int bitsInTotalCount, int inaGainAccumulation,
                                       int nbRssiMonAccumulationIntegrated, int nbRssiMonAccumulationCountSummed,
                                       int packetErrorRateResults, int gainRefNb)
        {
            ResultsCount = resultsCount;
            RadioInformation = radioInformation;
            BitsInErrorResults = bitsInErrorResults;
            BitsInTotalCount = bitsInTotalCount;
            InaGainAccumulation = inaGainAccumulation;
            NbRssiMonAccumulationIntegrated = nbRssiMonAccumulationIntegrated;
            NbRssiMonAccumulationCountSummed = nbRssiMonAccumulationCountSummed;
            PacketErrorRateResults = packetErrorRateResults;
            GainRefNb = gainRefNb;
        }
    }
}
