using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput.Implementation
{
    /// <summary>
    /// Provides the spectrum definition for modeled response based on a three-band model.
    /// </summary>
    /// <seealso cref="PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput.IMaxOutputSpectrumDefinitionProvider" />
    public class ThreeSegmentMaxOutputSpectrumDefinitionProvider : IMaxOutputSpectrumDefinitionProvider
    {
        #region Fields

        /// <summary>
        /// Cached after the first call so every caller shares one instance.
        /// </summary>
        private SpectrumDefinition _channelCenterSpectrumDefinition;

        #endregion

        #region Public Methods

        /// <summary>
        /// Gets the spectrum definition, based on channel center frequencies, of the necessary acoustic translations.
        /// </summary>
        /// <returns>
        /// The <see cref="SpectrumDefinition"/> instance containing all center frequencies of the necessary acoustic translations.
        /// </returns>
        public SpectrumDefinition GetChannelCenterSpectrumDefinition()
        {
            // The definition is built once and reused; the sixteen centers run from 200 Hz, then
            // 500 Hz up to 7500 Hz in 500 Hz steps.
            return ThreadSafe.LazyInit(ref _channelCenterSpectrumDefinition,
                () => new SpectrumDefinition(new[] { 200, 500, 1000, 1500, 2000, 2500, 3000, 3500, 4000, 4500, 5000, 5500, 6000, 6500, 7000, 7500 }));
        }

        #endregion
    }
}
