/*
 * Builds a constant set that matches the four-segment set except for the NP5 BLE wireless
 * volume-control gain. It optionally adds compressor time-constant offsets when the constructor
 * flag is true.
 */
using PRINOZO.Common.ComponentFramework;

namespace PRINOZO.Common.EAModel.Constants.Implementation
{
    [HiddenCommand]
    public class ConstantSetNP5BLEWireless : ConstantSetBase, IConstantSet
    {
      /// <summary>
      /// The flag sets both the presized capacity and whether the compressor provider at the end is
      /// registered.
      /// </summary>
      public ConstantSetNP5BLEWireless(bool supportsNewCompressor) : base(supportsNewCompressor ? 17 : 16)
      {
            AddClassToConstantsDictionary(new AttRelOffsetBroadband());
            AddClassToConstantsDictionary(new AttRelOffsetPuretone());
            AddClassToConstantsDictionary(new InputMatrixBroadband24By100());
            AddClassToConstantsDictionary(new InputMatrixPuretone());
            AddClassToConstantsDictionary(new MicrophoneLevelUsedToMeasuredbV());
            AddClassToConstantsDictionary(new OutputMatricesPuretone());
            AddClassToConstantsDictionary(new OutputMatrixBroadband24By100());
            AddClassToConstantsDictionary(new ReceiverSensitivityReference());
            AddClassToConstantsDictionary(new VolumeControlGainNP5BLEWireless());
            AddClassToConstantsDictionary(new WidebandOCLChannelWeights24());
            AddClassToConstantsDictionary(new TotalLevelMatrix());
            AddClassToConstantsDictionary(new FourSegmentModelCorrectionFactor());
            AddClassToConstantsDictionary(new MECEnvelopeBroadbandLevelCorrection());
            AddClassToConstantsDictionary(new OCLThresholdDigitalMinimum24());
            AddClassToConstantsDictionary(new ToneDigitalMinMax());
            // When the flag is false, GetConstant<ICompressorTimeConstantOffset> on this set
            // throws KeyNotFoundException, so callers must know which variant they hold.
            if(supportsNewCompressor)
            {
                AddClassToConstantsDictionary(new CompressorTimeConstantOffset());
            }
        }
    }
}
