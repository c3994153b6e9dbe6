/*
 * Supplies the MECO-specific Quick Fit adjustments on top of the shared QuickFitAdjustmentSettings
 * base. MECO controls are looked up for the instrument's current preset. The occlusion control
 * adjustment takes the gains of that preset's MECO feature whose positions match the ultra-low
 * Quick Fit channel indexes, and wraps them in one up/down adjustment tagged for session notes.
 */
namespace ProFit.Application.FittingViews.QuickFit
{
    using System.Collections.Generic;
    using System.Linq;

    using PRINOZO.Common.EAModel;
    using PRINOZO.TeldeLia.Definition.ProductStructures;
    using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
    using PRINOZO.VirtualFitting.Features.Meco;

    using ProFit.Application.FittingLogicCore;
    using ProFit.Application.FittingLogicCore.FittingAdjustments;
    using ProFit.Application.FittingLogicCore.SessionNotes;
    using ProFit.Application.FittingViews.AdjustmentBinding;

    /// <summary>
    /// Class to handle the MECO Quick Fit adjustments
    /// </summary>
    public class MecoQuickFitAdjustmentSettings : QuickFitAdjustmentSettings
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MecoQuickFitAdjustmentSettings"/> class.
        /// </summary>
        /// <param name="context">The context.</param>
        public MecoQuickFitAdjustmentSettings(IFittingViewModelContext context)
            : base(context)
        {
        }

        /// <summary>
        /// Gets the meco controls.
        /// </summary>
        /// <param name="fi">The fi.</param>
        protected override IMecoControls GetMecoControls(IFittingInstrument fi)
        {
            // The preset index is converted to a MECO model input source, so the controls returned
            // belong to the active preset.
            return fi.GetMecoControls(fi.CurrentPresetIndex.ToMecoModelInputSource());
        }

        public override GetFittingAdjustment<int> GetOcclusionControlAdjustment
        {
            get
            {
                // Returns a delegate rather than a value, so the adjustment is built for whichever
                // instrument it is invoked with; an instrument without a virtual hearing aid
                // yields null.
                return fi =>
                    {
                        if (fi.VirtualHearingAid == null)
                        {
                            return null;
                        }

                        var allChannels = fi.VirtualHearingAid.ChannelConfiguration.QuickFitChannels[QuickFitChannelType.UltraLow].Select(o => o.Index).ToList();
                        var adjustments = new List<IAdjustment<int>>();
                        var virtualMecoPrescription = fi.VirtualHearingAid.GetComponent<IMecoFeature>().FeaturePresets[fi.CurrentPresetIndex];

                        // The index counts positions in AllGains and is incremented for every
                        // gain, matched or not, so a gain is kept only when its position is an
                        // ultra-low channel index; with channels {0, 1} and four gains, the first
                        // two are kept.
                        var index = 0;
                        foreach (var adjustment in virtualMecoPrescription.AllGains)
                        {
                            if (allChannels.Contains(index++))
                            {
                                adjustments.Add(adjustment);
                            }
                        }

                        // The kept gains go into a single MultiUpDownAdjustment; if no channel
                        // index matches, it receives an empty list.
                        return AdjustmentFittingViewModel.CreateAdjustmentInfo(
                            new MultiUpDownAdjustment(adjustments, fi),
                            fi.CurrentPresetIndex,
                            string.Empty,
                            SessionNotesAdjustmentDetailsFactory.CreateSessionNotesAdjustmentDetails(SessionNotesAdjustment.OcclusionControl, fi.CurrentPresetIndex),
                            true);
                    };
            }
        }
    }
}
