/*
 * Extends a tone sequence specification, whose constructor takes the limit provider, with abstract
 * play and stop operations that each subclass implements for its own sequence.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel.Tones;

namespace PRINOZO.FCP.FirmwareServices.ToneGeneration
{
    public abstract class BoundToneSequenceSpecification : ToneSequenceSpecification
    {
        protected BoundToneSequenceSpecification(IToneSequenceLimitProvider toneSequenceLimitProvider) : base(toneSequenceLimitProvider)
        {
        }

        public abstract void PlayToneSequence();

        public abstract void StopToneSequence();
    }

}
