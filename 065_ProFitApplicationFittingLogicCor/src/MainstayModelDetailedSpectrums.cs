/*
 * Requests detailed modeled responses from the vha's modeling response service for three
 * caller-chosen input levels plus the fixed 200. It then sorts the returned entries into soft,
 * moderate, loud and maximum-output calculations by each key's input-level category. Subclasses
 * only choose the level unit, and the inherited Spectrum properties are never set here.
 */
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.HearingAid;
using PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput;

namespace ProFit.Application.FittingLogicCore
{
    /// <summary>
    /// Abstract, so callers build a unit-specific subclass; the constructor does all the work, so
    /// the four calculation properties are filled by the time it returns.
    /// </summary>
    public abstract class MainstayModelDetailedSpectrums : MainstayModelSpectrums
    {
        // The input levels must be this order: soft, mod, loud, MPO
        protected MainstayModelDetailedSpectrums(IVirtualHearingAid vha, MecoModelInputSource modelInputSource, CouplerMode couplerMode, LevelUnit levelUnit, InputStimulusType inputStimulusType
            , int softLevel, int moderateLevel, int loudLevel) : base(vha)
        {
            var modelingResponseService = vha.GetComponent<IModelingResponseService>();
            // Without the modeling service the constructor returns early and all four calculation
            // properties stay unset.
            if (modelingResponseService == null)
            {
                return;
            }

            // Even though we pass soft, mod, loud, MPO as the input levels there is no guarantee the service
            // will return them in the same order.
            var detailedSpectrumsDictionary = modelingResponseService.GetDetailedModeledResponse(modelInputSource
                , new List<int> { softLevel, moderateLevel, loudLevel, 200 }, couplerMode, levelUnit, inputStimulusType);

            // First matches by category, not by exact key. If no key falls in a category, First
            // throws InvalidOperationException and construction fails; if two keys share a
            // category, the one enumerated first wins.
            SoftSpectrumCalculation = detailedSpectrumsDictionary.First(m => FittingSpectrum.GetInputLevelCategory(m.Key) == InputLevelCategory.SoftInput).Value;
            ModerateSpectrumCalculation = detailedSpectrumsDictionary.First(m => FittingSpectrum.GetInputLevelCategory(m.Key) == InputLevelCategory.ModerateInput).Value;
            LoudSpectrumCalculation = detailedSpectrumsDictionary.First(m => FittingSpectrum.GetInputLevelCategory(m.Key) == InputLevelCategory.LoudInput).Value;
            MaxOutputSpectrumCalculation = detailedSpectrumsDictionary.First(m => FittingSpectrum.GetInputLevelCategory(m.Key) == InputLevelCategory.MaximumOutput).Value;
        }

        public ISpectrumCalculation SoftSpectrumCalculation { get; protected set; }
        public ISpectrumCalculation ModerateSpectrumCalculation { get; protected set; }
        public ISpectrumCalculation LoudSpectrumCalculation { get; protected set; }
        public ISpectrumCalculation MaxOutputSpectrumCalculation { get; protected set; }
    }
}
