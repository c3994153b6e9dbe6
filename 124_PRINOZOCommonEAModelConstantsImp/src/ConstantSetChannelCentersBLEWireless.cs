/*
 * Builds one constant set by registering fifteen fixed providers, including the 24-by-24 input and
 * output matrices and TotalLevelMatrix24. It also adds the compressor time-constant offsets when
 * the constructor flag is true.
 */
using PRINOZO.Common.ComponentFramework;


namespace PRINOZO.Common.EAModel.Constants.Implementation
{
    [HiddenCommand]
    public class ConstantSetChannelCentersBLEWireless : ConstantSetBase, IConstantSet
    {
      /// <summary>
      /// The flag sets the presized capacity. Registration order does not matter, but each
      /// interface and target pair may be added only once, or Add throws.
      /// </summary>
      public ConstantSetChannelCentersBLEWireless(bool supportsNewCompressor) : base(supportsNewCompressor ? 17 : 16)
      {
            AddClassToConstantsDictionary(new AttRelOffsetBroadband());
            AddClassToConstantsDictionary(new AttRelOffsetPuretone());
            AddClassToConstantsDictionary(new InputMatrixBroadband24By24());
            AddClassToConstantsDictionary(new InputMatrixPuretone());
            AddClassToConstantsDictionary(new MicrophoneLevelUsedToMeasuredbV());
            AddClassToConstantsDictionary(new OutputMatricesPuretone());
            AddClassToConstantsDictionary(new OutputMatrixBroadband24By24());
            AddClassToConstantsDictionary(new ReceiverSensitivityReference());
            AddClassToConstantsDictionary(new VolumeControlGainNP5BLEWireless());
            AddClassToConstantsDictionary(new WidebandOCLChannelWeights24());
            AddClassToConstantsDictionary(new TotalLevelMatrix24());
            AddClassToConstantsDictionary(new FourSegmentModelCorrectionFactor());
            AddClassToConstantsDictionary(new MECEnvelopeBroadbandLevelCorrection());
            AddClassToConstantsDictionary(new OCLThresholdDigitalMinimum24());
            AddClassToConstantsDictionary(new ToneDigitalMinMax());
            // Without this provider, GetConstant<ICompressorTimeConstantOffset> on this set throws
            // KeyNotFoundException.
            if(supportsNewCompressor)
            {
                AddClassToConstantsDictionary(new CompressorTimeConstantOffset());
            }
        }
    }
}
