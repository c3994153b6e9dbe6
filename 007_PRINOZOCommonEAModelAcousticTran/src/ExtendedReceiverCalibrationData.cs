/*
 * Gives the receiver calibration response level at one frequency. It uses the exact point when the
 * input spectrum definition contains that frequency and interpolates otherwise.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel.Inputs;
using System.Linq;

namespace PRINOZO.Common.EAModel.AcousticTranslations.Implementation
{
    public class ExtendedReceiverCalibrationData
    {
        [NeedsDependency(Rebindable = true)]
        public IModelInputCalibrationExtension CalibrationExtensionData { get; set; }
        
        [NeedsDependency]
        internal IModelSpectrumProvider SpectrumProvider { get; set; }

        public double ForFrequency(int frequency)
        {
            // The spectrum is rebuilt on each call, so a rebound CalibrationExtensionData is
            // picked up immediately.
            var receiverResponse = new Spectrum(
                this.CalibrationExtensionData.ReceiverResponse,
                this.SpectrumProvider.GetInputSpectrumDefinition());
            
            // When no point matches, FirstOrDefault returns a default pair whose key does not
            // equal a nonzero frequency, so the lookup falls through to interpolation.
            var keyValuePair = receiverResponse.FirstOrDefault(t => t.Key == frequency);

            if (keyValuePair.Key != frequency)
            {
                return receiverResponse.InterpolateForFrequency(frequency).Level;
            }

            return keyValuePair.Value;
        }
    }
}
