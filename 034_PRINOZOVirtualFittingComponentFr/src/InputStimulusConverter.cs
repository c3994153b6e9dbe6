/*
 * Maps an arbitrary input spectrum onto the frequency definition the electro-acoustic model
 * expects. It is reached through the lazily created shared Common instance. When the model's input
 * definition has as many points as there are MECO firmware channels, it sums power per channel and
 * then interpolates onto the model's definition. Otherwise it only interpolates.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.DataAccess;

namespace PRINOZO.VirtualFitting.ComponentFramework.Utils
{
	/// <summary>
	/// Input stimulus converter
	/// </summary>
    public class InputStimulusConverter : IInputStimulusConverter
    {
        /// <summary>
        /// Backing field for Common, created by ThreadSafe.LazyInit on first access and shared
        /// afterwards.
        /// </summary>
        private static InputStimulusConverter _common;
		
		/// <summary>
		/// Common
		/// </summary>
        public static IInputStimulusConverter Common { get { return ThreadSafe.LazyInit(ref _common); } }

		/// <summary>
		/// Convert input to electro-acoustic model compliant spectrum
		/// </summary>
		/// <param name="inputSpectrum">spectrum</param>
		/// <param name="modelSpectrumProvider">model spectrum provider</param>
		/// <param name="channelConfiguration">channel configuration</param>
		/// <param name="applicationCacheOverride">Application cache override</param>
		/// <returns>Spectrum</returns>
        public Spectrum ConvertInputToElectroAcousticModelCompliantSpectrum(Spectrum inputSpectrum, IModelSpectrumProvider modelSpectrumProvider, IChannelConfiguration channelConfiguration, IApplicationCache applicationCacheOverride = null)
        {
            SpectrumDefinition electroAcousticModelInputSpectrumDefinition = modelSpectrumProvider.GetEAModelInputSpectrumDefinition();
            // Channel-based summing is used only when the model input has one point per MECO
            // firmware channel.
            if (electroAcousticModelInputSpectrumDefinition.Count == channelConfiguration.MecoFirmwareChannelCount)
            {
                // The input is first interpolated onto Broadband100, then each dB level is
                // converted to linear power with 10^(p/10) so that levels can be summed.
                var sourceLevelsInLinear = new Spectrum(inputSpectrum.AdaptWithInterpolation(SpectrumDefinition.Broadband100).Levels.Select(p => Math.Pow(10, p / 10)), SpectrumDefinition.Broadband100);

                IDictionary<int, double> mecChannelLevels = new Dictionary<int, double>(channelConfiguration.MecoFirmwareChannels.Count);
                foreach (IChannel channel in channelConfiguration.MecoFirmwareChannels)
                {
                    // Sums power over the channel's frequency range and converts back to dB. Two
                    // bins at 40 dB give 10·log10(2·10^4) ≈ 43.01 dB. If a range holds no values,
                    // the sum is 0 and the level becomes negative infinity.
                    double mecChannelLevel = 10.0 * Math.Log10(sourceLevelsInLinear.GetValuesInFrequencyRange(channel.LowFrequency, channel.HighFrequency).Sum());
                    // Keyed by the channel's model centre frequency; two channels sharing a centre
                    // frequency would make Add throw an ArgumentException.
                    mecChannelLevels.Add(channel.ModelCenterFrequency, mecChannelLevel);
                }

                // A Dictionary enumerates Keys and Values in matching order, so each level stays
                // paired with its centre frequency in the new spectrum.
                return new Spectrum(mecChannelLevels.Values, new SpectrumDefinition(mecChannelLevels.Keys)).AdaptWithInterpolation(electroAcousticModelInputSpectrumDefinition);
            }

            // The applicationCacheOverride parameter is not used on either path.
            return inputSpectrum.AdaptWithInterpolation(modelSpectrumProvider.GetEAModelInputSpectrumDefinition());
        }
    }
}
