using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Common.EAModel.Inputs
{
    public static class ModelInputReceiverDataExtensions
    {
        /// <summary>
        /// The receiver filter response on the given frequencies, interpolated; zero when no filter
        /// is fitted.
        /// </summary>
        public static Spectrum GetHearClear2Response(this IModelInputReceiverData receiverData, SpectrumDefinition definition)
        {
            return receiverData.HearClear2Response?.AdaptWithInterpolation(definition) ?? new Spectrum(definition);
        }
    }
}
