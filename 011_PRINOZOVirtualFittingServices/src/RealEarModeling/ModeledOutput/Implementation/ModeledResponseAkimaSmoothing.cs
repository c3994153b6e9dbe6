using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel;
using PRINOZO.Common.Extensions.System;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using Enumerable = System.Linq.Enumerable;

namespace PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput.Implementation
{
    /// <summary>
    /// Prepares the MECO spectrum by going through Akima Interpolation, so that it can be provided to the ModeledResponse Component
    /// </summary>
    /// <remarks>
    /// This is something that is needed by the REM Taurus product since it implements a scaled +/-5 approach versus inventing a 
    /// fixed set of inputs that is commonly derived from a standard audiometric test which has a fixed number of measurement points.
    /// Versus the scaled +/-5 approach which will derive input points based on constructive feedback dynamic range AND aolls value.
    /// 
    /// This means that we can't (shouldn't) use the Cubic Spline interpolation line to create the modeledAid output that is aligned 
    /// to the inputGain REIG.
    /// </remarks>
    public class ModeledResponseAkimaSmoothing : IModelCalculation, IModelChangeNotifier
    {
        /// <summary>
        /// The model never raises change notifications, so add and remove do nothing.
        /// </summary>
        public event EventHandler<ModelChangedEventArgs> ModelChanged
        {
            add { }
            remove { }
        }
       
        #region Fields for DI
        /// <summary>
        /// Set by dependency injection rather than the constructor; it is used without a null
        /// check.
        /// </summary>
        [NeedsDependency]
        private readonly IModelSpectrumProvider _modelSpectrumProvider;

        /// <summary>
        /// Used to determine the product bandwidth which will require enough frequencies to be created beyond the
        /// 8100Hz frequency given that the +/- 5 approach creates granular input spectrum.
        /// </summary>
        [NeedsDependency]
        private readonly IChannelConfiguration _channelConfiguration;
        #endregion

        private readonly IModeledResponseSpectrumDefinitionExtender _modeledResponseSpectrumDefinitionExtender;

        /// <summary>
        /// Only the spectrum extender comes through the constructor and is checked for null.
        /// </summary>
        public ModeledResponseAkimaSmoothing(IModeledResponseSpectrumDefinitionExtender modeledResponseSpectrumDefinitionExtender)
        {
            _modeledResponseSpectrumDefinitionExtender = modeledResponseSpectrumDefinitionExtender.ThrowIfNull("modeledResponseSpectrumDefinitionExtender");
        }

        public Spectrum ProcessTowardsEar(Spectrum input, MecoModelInputSource modelInputSource, ref IntermediateModelData intermediateModelData)
        {
            // Identify the coarse set of frequency spectrum that maps closest to the input spectrum
            var newSpectrumDefinition = new SpectrumDefinition(_modelSpectrumProvider.GetInputSpectrumDefinition().Frequencies.Concat(_modeledResponseSpectrumDefinitionExtender.GetModeledResponseSupplement())
                                                              .OrderBy(f => f));

            // Retrieve the MECO spectrum definition
            var mecoSpectrumDefinition = _modelSpectrumProvider.GetMECOSpectrumDefinition();


            // Both the MECO grid and the output grid are cut at this frequency; nothing above it
            // is returned.
            var productBandwidthFrequency = _channelConfiguration.GetProductBandwidthInHz();

            // Create an expanded MECO spectrum definition upto the product bandwidth
            var mecoInProductBandwidth = new SpectrumDefinition(mecoSpectrumDefinition.Frequencies
                                                                                      .Concat(new[] { newSpectrumDefinition.Frequencies.First(), productBandwidthFrequency }).Where(x => x <= productBandwidthFrequency)
                                                                                      .OrderBy(f => f));

            // Identify the set of Spectrum up to the Product Bandwidth
            var newSpectrumDefinitionWithinProductBandwidth = new SpectrumDefinition(newSpectrumDefinition.Frequencies.Where(x => x <= productBandwidthFrequency));

            // The input is first adapted onto the MECO grid limited to the product bandwidth, so
            // the later spline calls interpolate within that range.
            var mecoSpectrum = input.AdaptWithInterpolation(mecoInProductBandwidth);

            // The result has one value per output frequency at or below the product bandwidth.
            return new Spectrum(SplineInterpolateValues(newSpectrumDefinitionWithinProductBandwidth.Frequencies.AsReadOnlyList(), mecoSpectrum), newSpectrumDefinitionWithinProductBandwidth);
        }


        /// <summary>
        /// Lift the source spectrum to the unscaled +/-5 level using combined interpolation.
        /// </summary>
        /// <remarks>
        /// The PCHIP algorithm creates a symmetrical spline line that has no flat segments, increasing the splice value.
        /// To eliminate its impact an UniformResample is applied post interpolating the values that will then flatten out
        /// segments of up to 300 Hz. This ensures that the +/-5 input point spacing gets maintained.
        /// 
        /// At the same time the akima algorithm is applied to the source spectrum to prepare a model that can be used at higher 
        /// frequencies where the MECO profile is flat-lining, beginning at 8100Hz 
        /// To eliminate a sudden splice at the 8100Hz frequency an amount of ~1300 Hz is left of the growth line, allowing for a smooth
        /// blended version of the PCHIP and Akima Algorithm to be used, increasing in percentage of Akima relative to PCHIP until the 
        /// 9400Hz frequency, from which the Akima model is used exclusively.
        /// </remarks>
        private static IReadOnlyList<double> SplineInterpolateValues(IReadOnlyList<int> destinationFrequencies, Spectrum sourceSpectrum)
        {
            // PCHIP's resulting line is symmetrical versus providing flat segments in the metric, increasing the splice value applied to the firmware.
            var smoothedVersion = sourceSpectrum.AdaptWithInterpolation(new SpectrumDefinition(destinationFrequencies),InterpolationAlgorithm.PiecewiseCubicHermiteInterpolation);

            // Akima provides flat segments and can be used as is in the lower frequency region, merely requiring a smoothing of values post to round off sudden jumps
            // that occur at 4600Hz as an example.
            var resultsDefinition = new SpectrumDefinition(destinationFrequencies);
            // Both curves are built on the same destination grid so their values line up index by
            // index with the frequencies.
            var spectrumModeledResponse = sourceSpectrum.AdaptWithInterpolation(resultsDefinition, InterpolationAlgorithm.AkimaSpline);

            var interpolatedOriginalValues = new double[destinationFrequencies.Count];
            var smoothedValues = smoothedVersion.ValuesList;
            for (int i = 0; i < destinationFrequencies.Count; i++)
            {
                // The smoothed values are read by index, which relies on the PCHIP result keeping
                // the order and count of the destination frequencies.
                double smoothedSplineValue = smoothedValues[i];
                // At or above 9400 Hz the Akima value is used alone, so the PCHIP value is
                // dropped.
                if (destinationFrequencies[i] >= 9400.0)
                {
                    // Looked up by frequency, not index, so the Akima spectrum must hold every
                    // destination frequency.
                    smoothedSplineValue = spectrumModeledResponse[destinationFrequencies[i]];
                }
                else if (destinationFrequencies[i] > 8100) // expend granularity until the gain plateau is reached to eliminate sudden jump at blend area
                {
                    // Blend weight x runs from 0 just above 8100 Hz to 1 at 9400 Hz; at 8750 Hz, x
                    // = 650 / 1300 = 0.5, an even mix of PCHIP and Akima.
                    var x = (destinationFrequencies[i] - 8100.0) / 1300.0;

                    // PiecewiseCubicHermiteInterpolation at the defined frequencies >8100 holds the final value with a negative reduction rate which should be solved
                    smoothedSplineValue = (smoothedSplineValue * (1 - x)) + ((spectrumModeledResponse[destinationFrequencies[i]] * x));
                }

                interpolatedOriginalValues[i] = smoothedSplineValue;
            }

            return interpolatedOriginalValues;
        }

        /// <inheritdoc />
        public DigitalInstrumentValues GetCurrentModelInputs()
        {
            // This calculation exposes no instrument inputs, so an empty set is returned.
            return new DigitalInstrumentValues {  };
        }
    }

}
