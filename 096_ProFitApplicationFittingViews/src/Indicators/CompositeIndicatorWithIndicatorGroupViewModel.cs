/*
 * Extends the composite indicator view model with two indicator group view models: one for the
 * tone style category and one for the speech category. Both are built in the constructor from the
 * model's indicator group and from text supplied by the getIndicatorGroupStringData callback.
 * Activation and deactivation first run the base behaviour and then set IsActive on both groups
 * together. Disposal hands both groups to AdjustmentBindingUtilities.AttemptDispose after the base
 * has disposed.
 */
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.Indicators;
using ProFit.Application.FittingViews.AdjustmentBinding;
using PRINOZO.Common.EAModel;
using PRINOZO.VirtualFitting.Features.Indicators;
using ProFit.Framework.Components;
using System;
using System.Collections.Generic;

namespace ProFit.Application.FittingViews.Indicators
{
    public abstract class CompositeIndicatorWithIndicatorGroupViewModel : CompositeIndicatorViewModel
    {
        private readonly Dictionary<Tuple<FittingInstrument, IndicatorStyleCategory>, IndicatorGroupLevelAdjustment> _adjustments = new ();

        protected CompositeIndicatorWithIndicatorGroupViewModel(
            CompositeIndicatorModel model, 
            IGenerateToneSequenceProvider generateToneSequenceProvider, 
            IMediaPlayerService mediaPlayerService,
            IFittingViewModelContext context,
            Func<IndicatorStyleCategory, IndicatorGroupStringData> getIndicatorGroupStringData)
            :
            base(
                model,
                generateToneSequenceProvider,
                mediaPlayerService,
                context)
        {

            // The callback runs once per category, so it is called twice for each instance. Both
            // groups share the model's indicator group and the same _indicatorGroupId, and differ
            // only in category and strings. Each gets the default FittingSide value, not a side
            // chosen by the caller.
            IndicatorGroupTone = new IndicatorGroupViewModel(
                context,
                model.IndicatorGroup,
                _indicatorGroupId,
                IndicatorStyleCategory.Tone,
                getIndicatorGroupStringData(IndicatorStyleCategory.Tone),
                default(FittingSide));

            IndicatorGroupSpeech = new IndicatorGroupViewModel(
                context,
                model.IndicatorGroup,
                _indicatorGroupId,
                IndicatorStyleCategory.Speech,
                getIndicatorGroupStringData(IndicatorStyleCategory.Speech),
                default(FittingSide));

        }
        
        protected override void SetActive()
        {
            base.SetActive();

            // Both groups are switched together with the composite, so their IsActive follows the
            // composite's own state.
            IndicatorGroupTone.IsActive = true;
            IndicatorGroupSpeech.IsActive = true;
        }

        protected override void SetInactive()
        {
            base.SetInactive();

            IndicatorGroupTone.IsActive = false;
            IndicatorGroupSpeech.IsActive = false;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            // This runs after base.Dispose whatever the disposing flag is, so the groups are
            // handed to AttemptDispose on both paths.
            AdjustmentBindingUtilities.AttemptDispose(IndicatorGroupTone);
            AdjustmentBindingUtilities.AttemptDispose(IndicatorGroupSpeech);
        }
        
        public IndicatorGroupViewModel IndicatorGroupTone { get; }
        public IndicatorGroupViewModel IndicatorGroupSpeech { get; }
    }
}
