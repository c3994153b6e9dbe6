/*
 * Builds a constant set from a fixed list of fifteen providers. These include the 24-by-100 input
 * and output matrices and the plain VolumeControlGain and TotalLevelMatrix, with no compressor
 * time-constant offsets.
 */
using PRINOZO.Common.ComponentFramework;


namespace PRINOZO.Common.EAModel.Constants.Implementation
{
    [HiddenCommand]
    public class ConstantSetFourSegmentMECO : ConstantSetBase, IConstantSet
    {
        /// <summary>
        /// Asking this set for ICompressorTimeConstantOffset throws KeyNotFoundException, because
        /// no provider for that interface is registered. The 16 only presizes the dictionary.
        /// </summary>
        public ConstantSetFourSegmentMECO() : base(16)
        {
            AddClassToConstantsDictionary(new AttRelOffsetBroadband());
            AddClassToConstantsDictionary(new AttRelOffsetPuretone());
            AddClassToConstantsDictionary(new InputMatrixBroadband24By100());
            AddClassToConstantsDictionary(new InputMatrixPuretone());
            AddClassToConstantsDictionary(new MicrophoneLevelUsedToMeasuredbV());
            AddClassToConstantsDictionary(new OutputMatricesPuretone());
            AddClassToConstantsDictionary(new OutputMatrixBroadband24By100());
            AddClassToConstantsDictionary(new ReceiverSensitivityReference());
            AddClassToConstantsDictionary(new VolumeControlGain());
            AddClassToConstantsDictionary(new WidebandOCLChannelWeights24());
            AddClassToConstantsDictionary(new TotalLevelMatrix());
            AddClassToConstantsDictionary(new FourSegmentModelCorrectionFactor());
            AddClassToConstantsDictionary(new MECEnvelopeBroadbandLevelCorrection());
            AddClassToConstantsDictionary(new OCLThresholdDigitalMinimum24());
            AddClassToConstantsDictionary(new ToneDigitalMinMax());
        }
    }
}
