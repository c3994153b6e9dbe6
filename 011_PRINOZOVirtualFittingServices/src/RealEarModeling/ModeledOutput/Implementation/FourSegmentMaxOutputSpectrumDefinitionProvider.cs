namespace PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput.Implementation
{
    using PRINOZO.Common.ComponentFramework.Data;
    using PRINOZO.Common.Extensions.System;

    /// <summary>
    ///     A max output spectrum definition provider for 4 segment hardware.
    /// </summary>
    public class FourSegmentMaxOutputSpectrumDefinitionProvider : IMaxOutputSpectrumDefinitionProvider
    {
        /// <summary>
        /// This field is filled once by ThreadSafe.LazyInit and then shared by all callers.
        /// </summary>
        private SpectrumDefinition _channelCenterSpectrumDefinition;

        /// <summary>
        ///     Gets a spectrum definition that represents the flat center frequencies of each of the processing channels
        /// </summary>
        /// <returns>The channel center spectrum definition.</returns>
        public SpectrumDefinition GetChannelCenterSpectrumDefinition()
        {
            // The 4 segment hardware has bumps in the SSPL at 6.3, 6.9, and 7.5 kHz that do not occur
            // on 8 segment hardware. Therefore, for 4 segment hardware, the channel center frequencies
            // include some points beyond 6000 Hz.
            return ThreadSafe.LazyInit(
                ref _channelCenterSpectrumDefinition,
                () =>
                    new SpectrumDefinition(
                        new[]
                        {
                            200,
                            500,
                            800,
                            1100,
                            1400,
                            1700,
                            2000,
                            2300,
                            2700,
                            3000,
                            3300,
                            3600,
                            3900,
                            4200,
                            4500,
                            4800,
                            5200,
                            5600,
                            6300,
                            6900,
                            7500,
                            8100,
                            8800,
                            9400
                        }));
        }
    }
}
