/*
 * Groups one or more indicator attribute entries under an indicator group. It resolves them to
 * live indicators on a virtual hearing aid, with optional filtering of memory-change indicators by
 * telephone context. It also holds one enabled adjustment per side. GetIndicators supplies the
 * list that AddEnabledAdjustment wraps in a multi-indicator adjustment. That adjustment is then
 * read back per side through GetEnabledAdjustmentWithIndeterminateState. ClearEnabledAdjustments
 * disposes the per-side adjustments and resets the pair so they can be built again.
 */
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Indicators;
using PRINOZO.VirtualFitting.HearingAid;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingLogicCore.Indicators
{
    public class CompositeIndicatorModel
    {
        /// <summary>
        /// Per-side store of adjustments; it is replaced, not cleared in place, by
        /// ClearEnabledAdjustments.
        /// </summary>
        private Pair<MultiIndicatorEnabledAdjustmentWithIndeterminateState> _enabledAdjustmentsWithIndeterminateStatePerSide = new Pair<MultiIndicatorEnabledAdjustmentWithIndeterminateState>();

        #region Construction

        public CompositeIndicatorModel( IndicatorGroup indicatorGroup, IList<IndicatorAttributes> indicatorAttributes )
        {
            IndicatorGroup = indicatorGroup;

            // Two label forms come from the group: one plain and one with normalized set to true.
            Label = IndicatorGroup.ToLabel();
            NormalizedLabel = IndicatorGroup.ToLabel( normalized: true );

            IndicatorAttributes = indicatorAttributes;
        }

        #endregion

        #region Public Interface

        /// <summary>
        ///     The attributes associated with this indicator that can be applied accessed
        /// </summary>
        public IList<IndicatorAttributes> IndicatorAttributes { get; }

        public string Label { get; }
        public string NormalizedLabel { get; }

        /// <summary>
        /// Uses the first attribute entry only; an empty attribute list makes First throw.
        /// </summary>
        public IndicatorEvent IndicatorEvent => IndicatorAttributes.First().IndicatorEvent;

        public IndicatorGroup IndicatorGroup { get; }

        /// <summary>
        /// Each attribute entry is looked up in its preset's indicators when it has a preset index,
        /// otherwise in the global indicators. Events missing from that collection are skipped
        /// silently, so the result can be shorter than IndicatorAttributes.
        /// </summary>
        public IList<IIndicator> GetIndicators( IVirtualHearingAid vha, bool filterOutIndicatorsCurrentlyNotWithinGroup )
        {
            var environmentsFeature = vha.GetComponent<IEnvironmentsFeature>();
            var indicatorFeature = vha.GetComponent<IIndicatorsFeature>();

            var indicators = new List<IIndicator>();
            foreach( var indicatorAttributes in IndicatorAttributes )
            {
                var indicatorCollection = indicatorAttributes.PresetIndex != null
                    ? indicatorFeature.FeaturePresets[ indicatorAttributes.PresetIndex.Value ].Indicators
                    : indicatorFeature.Indicators;

                if( indicatorCollection.ContainsKey( indicatorAttributes.IndicatorEvent ) )
                {
                    var indicator = indicatorCollection[ indicatorAttributes.IndicatorEvent ];

                    // if the indicator group is within a certain context, filter event types that do not belong
                    // within the group.;. messy, but gets the job done
                    if( filterOutIndicatorsCurrentlyNotWithinGroup )
                    {
                        // Only memory-change indicators tied to a preset are filtered. Such an
                        // indicator is dropped when the entry's telephone support differs from
                        // whether that preset's environment position is telephone related. For
                        // example, an entry supporting telephone is dropped for a non-telephone
                        // preset.
                        if( indicator.IndicatorType == IndicatorEvent.MemoryChange )
                        {
                            if( indicatorAttributes.PresetIndex != null )
                            {
                                if( indicatorAttributes.SupportsTelephone !=
                                    environmentsFeature.FeaturePresets[ indicatorAttributes.PresetIndex.Value ].Environment.Position.IsTelephoneRelatedEnvironment )
                                {
                                    continue; // filter out this indicator event, we don't want it part of the composite since we are in a 
                                }
                            }
                        }
                    }

                    indicators.Add( indicator );
                }
            }

            return indicators;
        }

        /// <summary>
        /// An empty indicator list is ignored. Only the first call for a side creates an
        /// adjustment; later calls for the same side leave it unchanged until
        /// ClearEnabledAdjustments runs.
        /// </summary>
        public void AddEnabledAdjustment( IFittingInstrument instrument, IList<IIndicator> indicators )
        {
            if( !indicators.Any() )
            {
                return;
            }

            if( !_enabledAdjustmentsWithIndeterminateStatePerSide.SupportedSide.IsSideIncluded( instrument.Side ) )
            {
                _enabledAdjustmentsWithIndeterminateStatePerSide[ instrument.Side ] =
                    new MultiIndicatorEnabledAdjustmentWithIndeterminateState( indicators, instrument.VirtualHearingAid.GetComponent<IEnvironmentsFeature>(),
                        GetIsTelephoneRelated() );
            }
        }

        public IAdjustment<int> GetEnabledAdjustmentWithIndeterminateState( Side side )
        {
            return _enabledAdjustmentsWithIndeterminateStatePerSide[ side ];
        }

        /// <summary>
        ///     Gets whether the indicator is telephone related or not.  If the indicator is not dependent on any presets
        ///     we return an unassigned value so that we do not restruct its restriction to telephone mode like normal
        ///     indicators.
        /// </summary>
        public bool? GetIsTelephoneRelated()
        {
            // Stays null when no entry has a preset index. Otherwise it is true if any entry
            // supports telephone. For example, entries {preset 2, no telephone} and {preset 3,
            // telephone} give true; entries with no preset index at all give null.
            bool? isTelephoneRelated = null;

            if( IndicatorAttributes.Any( x => x.PresetIndex.HasValue ) )
            {
                isTelephoneRelated = IndicatorAttributes.Any( x => x.SupportsTelephone );
            }

            return isTelephoneRelated;
        }

        /// <summary>
        /// Disposes every stored adjustment before swapping in a fresh pair, so later
        /// AddEnabledAdjustment calls can populate each side again.
        /// </summary>
        public void ClearEnabledAdjustments()
        {
            foreach( var enabledAdjustment in _enabledAdjustmentsWithIndeterminateStatePerSide )
            {
                enabledAdjustment.Dispose();
            }

            _enabledAdjustmentsWithIndeterminateStatePerSide = new Pair<MultiIndicatorEnabledAdjustmentWithIndeterminateState>();
        }

        #endregion
    }
}
