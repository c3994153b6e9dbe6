/*
 * Turns an indicator attributes container into a list of composite indicator models, one per
 * indicator mapping that at least one non-null feature supports. For each mapping it tests every
 * attribute entry against each feature, first in that feature's preset for the entry's preset
 * index and then in its global indicators. It keeps the largest matching set found across
 * features. It then picks a specialised model type from the group key. The result is stored in
 * CompositeIndicatorModels; mappings that no feature supports produce no model.
 */
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Indicators;

namespace ProFit.Application.FittingLogicCore.Indicators
{
    public class CompositeIndicatorContainerModel
    {
        #region Construction

        public CompositeIndicatorContainerModel( IndicatorAttributesContainer attributesContainer )
        {
            // Starts as an empty list so a null container still leaves a usable, empty sequence
            // rather than null.
            CompositeIndicatorModels = new List<CompositeIndicatorModel>();

            if( attributesContainer == null )
            {
                return;
            }

            var items = new List<CompositeIndicatorModel>();

            // A container without mappings yields an empty model list, not a null one.
            if( attributesContainer.IndicatorMappings != null )
            {
                foreach( var indicator in attributesContainer.IndicatorMappings )
                {
                    // if the mode only supports two sided indicators and one of the sides is disabled,
                    // then we look at the other side attributes.

                    List<IndicatorAttributes> indicatorAttributes = null;
                    var supported = false;

                    // Each feature is scored on its own; the attributes set finally used comes
                    // from the single feature with the most matches, not a union across features.
                    foreach( var f in attributesContainer.Features.Where( x => x != null ) )
                    {
                        // Holds the attribute entries this one feature supports; a new list per
                        // feature keeps the counts comparable.
                        var attsToUse = new List<IndicatorAttributes>();

                        foreach( var attributes in indicator.Value )
                        {
                            if( attributes.PresetIndex != null )
                            {
                                // The preset index must exist on this feature before its indexer
                                // is used for the lookup.
                                if( f.FeaturePresets.PresetIndexes.Contains( attributes.PresetIndex.Value ) )
                                {
                                    if( f.FeaturePresets[ attributes.PresetIndex.Value ].Indicators
                                            .ContainsKey(
                                                attributes
                                                    .IndicatorEvent ) ) // Remote Plus mode can live by itself, so we want to include cue attributes in the attribute container
                                    {
                                        attsToUse.Add( attributes );
                                        // Moves to the next attribute entry, so an entry already
                                        // found in the preset is not added a second time by the
                                        // global indicators check below.
                                        continue; // once we added one, no point in doing more work...
                                    }
                                }
                            }

                            // Entries without a preset index, or whose preset lacks the event, are
                            // matched against the feature's global indicators.
                            if( f.Indicators.ContainsKey( attributes.IndicatorEvent ) )
                            {
                                attsToUse.Add( attributes );
                            }
                        }

                        if( attsToUse.Count > 0 )
                        {
                            supported = true;

                            // Only a strictly larger set replaces the current one. For example, if
                            // feature A matches 1 entry and feature B matches 2, B's 2 are kept;
                            // if B also matched only 1, A's list stays because ties do not
                            // replace.
                            if( indicatorAttributes == null || indicatorAttributes.Count < attsToUse.Count )
                            {
                                indicatorAttributes = attsToUse;
                            }
                        }
                    }

                    if( !supported )
                    {
                        continue; // skip the rest, we do not support this indicator at all
                    }

                    // Branch order decides the model type; the helper predicates are tested before
                    // the direct group comparisons, and the final else builds a plain composite.
                    if( indicator.Key.IsFallManagmentIndicator() )
                    {
                        items.Add( new FallManagementIndicatorModel( indicator.Key, indicatorAttributes ) );
                    }
                    else if( indicator.Key.IsEnablePlusVolumeIndicator() )
                    {
                        items.Add( new EnablePlusVolumeIndicatorModel( indicator.Key, indicatorAttributes ) );
                    }
                    else if( indicator.Key.IsPersonalVoiceAssistantIndicator() )
                    {
                        // A personal voice assistant group lacking the ready-to-assist event gets
                        // no model at all.
                        if( indicatorAttributes.Any( att => att.IndicatorEvent == IndicatorEvent.PersonalAssistantReadyToAssist ) )
                        {
                            items.Add( new PersonalVoiceAssistantIndicatorModel( indicator.Key, indicatorAttributes ) );
                        }
                    }
                    else if( indicator.Key.IsVolumeControlIndicator() )
                    {
                        items.Add( new VolumeControlIndicatorModel( indicator.Key, indicatorAttributes ) );
                    }
                    else if( indicator.Key == IndicatorGroup.Tinnitus )
                    {
                        items.Add( new TinnitusIndicatorModel( indicator.Key, indicatorAttributes ) );
                    }
                    else if( indicator.Key == IndicatorGroup.CrosBalance )
                    {
                        items.Add( new BalanceIndicatorModel( indicator.Key, indicatorAttributes ) );
                    }
                    else if( indicator.Key == IndicatorGroup.TuningAssistant )
                    {
                        // Only TuningAssistant composite that contains a direct NavigateODATActivate indicator should be built as TuningAssistant composite.
                        // Any other TuningAssistant composite which indirectly contains a linked NavigateODATActivate indicator
                        // should be built as regular composite.
                        if( indicatorAttributes.Any( att => att.IndicatorEvent == IndicatorEvent.TuningAssistantActivateODAT ) )
                        {
                            items.Add( new TuningAssistantIndicatorModel( indicator.Key, indicatorAttributes ) );
                        }
                    }
                    else if( indicator.Key == IndicatorGroup.OfflineMode )
                    {
                        items.Add( new OfflineModeIndicatorModel( indicator.Key, indicatorAttributes ) );
                    }
                    else
                    {
                        // Every group not handled above gets the base composite model with the
                        // chosen attributes.
                        items.Add( new CompositeIndicatorModel( indicator.Key, indicatorAttributes ) );
                    }
                }
            }

            // Assigned only after all mappings are processed, replacing the empty list set at the
            // start.
            CompositeIndicatorModels = items;
        }

        #endregion

        #region Public Interface

        /// <summary>
        /// Public setter, so callers can replace the built sequence after construction.
        /// </summary>
        public IEnumerable<CompositeIndicatorModel> CompositeIndicatorModels
        {
            get;
            set;
        }

        #endregion
    }
}
