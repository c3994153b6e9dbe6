using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.VirtualFitting.Features;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.Features.Meco;
using PRINOZO.TeldeLia.Definition.ProductStructures;

namespace PRINOZO.VirtualFitting.Services.Environments.Implementation.SubServices
{
    public class MecoEnvironmentsSubService : EnvironmentsSubServiceBase
    {
        #region Dependencies

        [NeedsDependency] private readonly IMecoFeature _mecoFeature;
        [NeedsDependency] private readonly IHearingAidConfiguration _hearingAidConfiguration;

        #endregion

        private readonly bool _isPiccolo;
        private readonly IMecoGainOffsetDataProvider _mecoGainOffsetDataProvider;

        /// <summary>
        /// Passing null uses the default MecoGainOffsetDataProvider. The override parameter lets
        /// another offset source be injected.
        /// </summary>
        public MecoEnvironmentsSubService(bool isPiccolo, IMecoGainOffsetDataProvider mecoGainOffsetDataProviderOverride = null)
        {
            _isPiccolo = isPiccolo;
            _mecoGainOffsetDataProvider = mecoGainOffsetDataProviderOverride ?? new MecoGainOffsetDataProvider();
        }

        #region Overrides of EnvironmentsSubServiceBase

        public override bool ApplyChangesOnTargetMatch => true;

        public override void ApplyEnvironmentChanges(int targetPresetIndex, int starNormalPresetIndex, bool targetMatchOnly = false, bool allowPositionChanges = true)
        {
            // When position changes are not allowed, even the fast-compressor gain is left alone.
            if (!allowPositionChanges) return;

            // Set FCC gain to 0 for music, otherwise set to Normal default position
            ApplyFastCompressorEnvironmentChanges(targetPresetIndex, starNormalPresetIndex);

            // The rest of the code here deals with Zenrovio-style tables and gain offsets

            // environment to be applied
            var curEnv = GetEnvironmentAdjustment(targetPresetIndex, true).Position;

            // Piccolo ZenroVioOverrideQuiet setting overrides anything proposed by environment changes, when not target-matching only.
            if (_isPiccolo && !targetMatchOnly)
            {
                var expansionAdjustment = GetExpansionAdjustment(targetPresetIndex);

                if (expansionAdjustment != null)
                {
                    // Assumes the star-normal preset has an expansion adjustment whenever the
                    // target has one. A null there would throw here.
                    var quietTargetValue = GetDefaultQuietStrength(curEnv, expansionAdjustment.PositionMap, GetExpansionAdjustment(starNormalPresetIndex).Position);

                    if (quietTargetValue.HasValue)
                    {
                        // The closest enabled position is used, so the result may differ from
                        // quietTargetValue.
                        EnvironmentChangeAdjustmentHelper.ExecutePositionChangeAction(expansionAdjustment, adj => adj.SetClosestEnabledPosition(quietTargetValue.Value));
                    }
                }
            }

            // no changes needed in these cases
            if (curEnv == EnvironmentName.Music // we don't modify gains/limits in music
                || curEnv.IsNonAcousticEnvironment) // no gain/limit changes in non-acoustic mode
            {
                return;
            }

            // update starNormal TARGET MATCH parameter values
            CopyMecoAdjustmentPositionsFromStarNormal(targetPresetIndex, starNormalPresetIndex);

            // get list of offsets to be applied
            var changeList = GetAdjustmentChangeList(curEnv, targetPresetIndex, starNormalPresetIndex);
            // An empty list comes back when the provider has no offsets for this environment and
            // tier.
            if (changeList != null && changeList.Count > 0)
            {
                // apply gain/limit offsets to the target lists
                ApplyMecoAdjustmentChanges(changeList);
            }
        }

        #endregion

        #region Private Helpers

        /// <summary>
        /// This method calculates the list of required changes to the current Meco adjustments determined by the environment
        /// </summary>
        private IList<MecoGainAdjustmentOffset> GetAdjustmentChangeList(EnvironmentName environment, int targetPresetIndex, int starNormalPresetIndex)
        {
            // list of offsets to be applied for the current environment
            var envOffsets = _mecoGainOffsetDataProvider.GetOffsets(environment, _hearingAidConfiguration.Tier);

            if (envOffsets == null)
            {
                return new List<MecoGainAdjustmentOffset>();
            }

            // list of relevant gain offset categories
            var relevantCategoryList = new List<MecoGainOffsetCategory>
            {
                MecoGainOffsetCategory.AllGains,
                MecoGainOffsetCategory.SoftGain,
                MecoGainOffsetCategory.LoudGain,
                MecoGainOffsetCategory.ModerateGain
            };

            // get the gain and output adjustments for zenrovioStarOn
            var starNormalGainAdjustments = GetGainAdjustments(starNormalPresetIndex);

            // get the gain and output adjustments for the targetPreset
            var targetGainAdjustments = GetGainAdjustments(targetPresetIndex);

            // list of adjustment offsets to be applied
            List<MecoGainAdjustmentOffset> offsetChangeList = new List<MecoGainAdjustmentOffset>();

            foreach (var category in relevantCategoryList)
            {
                int[] curOffsets;

                // There will be no offsets for non-acoustic environments
                // so an empty list will be returned by the method call below
                if (envOffsets.TryGetValue(category, out curOffsets))
                {
                    // Throws KeyNotFoundException if the provider returns a category outside these
                    // four. Only categories present in both the provider result and this list are
                    // read.
                    IReadOnlyList<IAdjustment<int>> starNormalAdjustments = starNormalGainAdjustments[category];
                    IReadOnlyList<IAdjustment<int>> targetAdjustments = targetGainAdjustments[category];

                    // determine the highest "valid" index to be used here (in case target device has fewer channels than zenrovioStarOn)
                    int channelMaxIndex;

                    channelMaxIndex = Math.Min(starNormalAdjustments.Count, targetAdjustments.Count) - 1;

                    for (int curChannel = 0; curChannel < curOffsets.Length; curChannel++)
                    {
                        // Stops once either the star-normal or the target preset runs out of channels.
                        if (curChannel > channelMaxIndex)
                        {
                            break;
                        }

                        // get the current offset
                        int curOffset = curOffsets[curChannel];

                        offsetChangeList.Add(new MecoGainAdjustmentOffset(category, curChannel, curOffset, _mecoFeature.ChangeInDbPerGainPosition, starNormalAdjustments[curChannel], targetAdjustments[curChannel]));
                    }
                }
            }

            return offsetChangeList;
        }

        /// <summary>
        /// This method copies the zenrovioStarOn TARGET MATCH adjustment positions over to the current device's
        /// TARGET MATCH (quiet). This is required since sometimes "non-targetMatchOnly" is NOT called when we apply
        /// the zenrovioStarOn adjustments to the device.
        /// </summary>
        private void CopyMecoAdjustmentPositionsFromStarNormal(int targetPresetIndex, int starNormalPresetIndex)
        {
            // get the change list between zenrovioStarOn and environment: Normal (static offsets are the same for each relevant category)
            var normalChangeList = GetAdjustmentChangeList(EnvironmentName.Normal, targetPresetIndex, starNormalPresetIndex).ToList();

            // get the list of max output adjustments
            var targetMaxOutputs = GetMaxOutputAdjustments(targetPresetIndex);
            var starMaxOutputs = GetMaxOutputAdjustments(starNormalPresetIndex);

            // Indexes starMaxOutputs by the target's channel count, so the star-normal preset
            // needs at least as many MaxOutput channels as the target.
            for (int curChannel = 0; curChannel < targetMaxOutputs.Count; curChannel++)
            {
                IAdjustment<int> starMaxOutput = starMaxOutputs[curChannel];
                IAdjustment<int> targetMaxOutput = targetMaxOutputs[curChannel];

                // A zero offset copies the star-normal max output position unchanged onto the
                // target.
                int offsetInDb = 0;

                // add the current max output adjustment change to the normal environment change list
                normalChangeList.Add(new MecoGainAdjustmentOffset(MecoGainOffsetCategory.MaxOutput, curChannel,
                    offsetInDb, _mecoFeature.ChangeInDbPerGainPosition, starMaxOutput, targetMaxOutput));
            }

            // call the change method to add all the MaxOutput offsets to the normal gain offsets
            ApplyMecoAdjustmentChanges(normalChangeList);
        }

        /// <summary>
        /// This method performs sequential changes to the list of provided gain/limit positions until there are
        ///  no more changes required (or the iteration limit is reached).
        /// </summary>
        private static void ApplyMecoAdjustmentChanges(IEnumerable<MecoGainAdjustmentOffset> offsets)
        {
            var remainingOffsets = new List<MecoGainAdjustmentOffset>(offsets);
            Dictionary<MecoGainAdjustmentOffset, int> previousChangeResults;
            // Seeds the comparison with the positions before any change, so the loop stops after
            // one pass when nothing moves.
            var remainingChangeResults = offsets.ToDictionary(c => c, c => c.DestinationAdjustment.Position);

            int loopCounter = 0;

            // Repeats because setting one adjustment can shift others, for example AllGains and
            // the soft/moderate/loud gains of the same channel. A target that was unreachable on
            // one pass may become reachable after the others move.
            do
            {
                loopCounter++;
                // Offsets that reach their target are dropped from the previous results as well as
                // the remaining list. The equality check therefore compares only offsets that are
                // still unresolved.
                previousChangeResults = remainingChangeResults;
                remainingChangeResults = new Dictionary<MecoGainAdjustmentOffset, int>();

                // we need to iterate on a copy so that we can modify the original list within the foreach
                foreach (var offset in new List<MecoGainAdjustmentOffset>(remainingOffsets))
                {
                    int newPosition;

                    if (offset.Apply(out newPosition))
                    {
                        previousChangeResults.Remove(offset);
                        remainingOffsets.Remove(offset);
                    }
                    else
                    {
                        remainingChangeResults.Add(offset, newPosition);
                    }
                }
            }
            // we want to stop the loop when either the lists are equal (no changes were made), or the loop exceeds a max loop count (just in case)
            while (!remainingChangeResults.SequenceEqual(previousChangeResults) && loopCounter <= 10);
        }


        private void ApplyFastCompressorEnvironmentChanges(int targetPresetIndex, int starNormalPresetIndex)
        {
            // environment to be applied
            var curEnv = GetEnvironmentAdjustment(targetPresetIndex, true).Position;

            var targetProfilePreset = _mecoFeature.FeaturePresets[targetPresetIndex];

            // If there is no FCC adjustment available, there's nothing to do. Get out.
            IAdjustment<int> targetFccAdj = targetProfilePreset.FastCompressorGain;

            if (targetFccAdj == null)
            {
                // Falls back to the internal private FCC adjustment when the public one is not
                // exposed.
                targetFccAdj = (targetProfilePreset as IMecoFeaturePresetInternal)?.PrivateFastCompressorGain;
            }

            if (targetFccAdj == null)
            {
                return;
            }

            if (curEnv == EnvironmentName.Music)
            {
                // Music forces FCC to position 0 whether or not that position is enabled.
                targetFccAdj.Position = 0;
            }
            else
            {
                var starProfilePreset = _mecoFeature.FeaturePresets[starNormalPresetIndex];
                IAdjustment<int> starFccAdj = starProfilePreset.FastCompressorGain;
                if (starFccAdj == null)
                {
                    starFccAdj = (starProfilePreset as IMecoFeaturePresetInternal)?.PrivateFastCompressorGain;
                }
                if (starFccAdj == null)
                {
                    // Without a star-normal FCC adjustment, non-music environments get the highest
                    // enabled position.
                    targetFccAdj.Position = targetFccAdj.PositionMap.FindMaxEnabledPosition();
                }
                else
                {
                    targetFccAdj.Position = starFccAdj.Position;
                }
            }
        }


        /// <summary>
        /// This method returns a dictionary of channel adjustment lists for each relevant Meco category
        /// </summary>
        private IDictionary<MecoGainOffsetCategory, IReadOnlyList<IAdjustment<int>>> GetGainAdjustments(int presetIndex)
        {
            return new Dictionary<MecoGainOffsetCategory, IReadOnlyList<IAdjustment<int>>>
            {
                {MecoGainOffsetCategory.AllGains, _mecoFeature.FeaturePresets[presetIndex].AllGains},
                {MecoGainOffsetCategory.SoftGain, _mecoFeature.FeaturePresets[presetIndex].GainSoft},
                {MecoGainOffsetCategory.ModerateGain, _mecoFeature.FeaturePresets[presetIndex].GainModerate},
                {MecoGainOffsetCategory.LoudGain, _mecoFeature.FeaturePresets[presetIndex].GainLoud}
            };
        }

        /// <summary>
        /// This method returns the list of max output channel adjustments
        /// </summary>
        private IReadOnlyList<IAdjustment<int>> GetMaxOutputAdjustments(int presetIndex)
        {
            return _mecoFeature.FeaturePresets[presetIndex].MaxOutput;
        }


        /// <summary>
        /// This method returns the expansion adjustment
        /// </summary>
        private IAdjustment<int> GetExpansionAdjustment(int presetIndex)
        {
            return _mecoFeature.FeaturePresets[presetIndex].Expansion;
        }
        
        #endregion

        #region Static Methods

        /// <summary>
        /// native: setting Piccolo ZenroVioOverrideQuiet overrides anything proposed by environment changes
        /// </summary>
        public static int? GetDefaultQuietStrength(EnvironmentName environment, IPositionMap<int> quietPositionMap, int? starNormalLevel)
        {
            int? calculatedQuietLevel = null;

            if (environment == EnvironmentName.Theatre)
            {
                calculatedQuietLevel = 0;
            }
            else if (environment == EnvironmentName.Music)
            {
                calculatedQuietLevel = 2;
            }
            else if (environment.IsTelecoilEnvironment)
            {
                calculatedQuietLevel = 3;
            }

            if (calculatedQuietLevel != null)
            {
                // The fixed level is used only if the map contains it. Otherwise the highest
                // enabled position is used, which may be null if FindMaxEnabledPosition finds
                // none.
                return quietPositionMap.ContainsPosition(calculatedQuietLevel.Value)
                                       ? calculatedQuietLevel
                                       : quietPositionMap.FindMaxEnabledPosition();
            }

            // Environments other than Theatre, Music and telecoil keep the star-normal quiet
            // level, which may be null. In that case the caller makes no change.
            return starNormalLevel;
        }

        #endregion

    }

    /// <summary>
    /// This class is used to encapsulate a gain offset (in dB) to be applied to a single device gain adjustment
    /// </summary>
    internal class MecoGainAdjustmentOffset
    {
        #region Properties

        internal IAdjustment<int> DestinationAdjustment { get; }

        internal int DestinationTargetPosition { get; }

        #endregion

        #region Fields

        private readonly int _offsetInDb;

        private readonly int _productChannelIndex;

        private readonly MecoGainOffsetCategory _gainCategory;

        #endregion

        #region Constructors

        internal MecoGainAdjustmentOffset(MecoGainOffsetCategory offsetLevelCategory, int productChannelIndex, int offsetInDb,
            int changeInDbPerGainPosition, IAdjustment<int> sourceAdjustment, IAdjustment<int> destinationAdjustment)
        {
            _gainCategory = offsetLevelCategory;
            _productChannelIndex = productChannelIndex;
            _offsetInDb = offsetInDb;

            DestinationAdjustment = destinationAdjustment;
            // Integer division truncates toward zero, so the offset is applied in whole gain
            // steps. For example, with 2 dB per position, +5 dB gives +2 positions and -3 dB gives
            // -1 position. A zero changeInDbPerGainPosition throws DivideByZeroException.
            DestinationTargetPosition = sourceAdjustment.Position + offsetInDb / changeInDbPerGainPosition;
        }

        #endregion

        #region Methods

        internal bool Apply(out int newPosition)
        {
            EnvironmentChangeAdjustmentHelper.ExecutePositionChangeAction(DestinationAdjustment, adj => adj.SetClosestEnabledPosition(DestinationTargetPosition));

            newPosition = DestinationAdjustment.Position;

            // Returns true only when the enabled position reached equals the exact target. A
            // target that falls on a disabled or out-of-range position keeps returning false with
            // the closest position instead.
            return DestinationAdjustment.Position == DestinationTargetPosition;
        }

        #endregion

        #region Overrides

        public override string ToString()
        {
            return string.Format("{0} Ch{1}, Offset: {2}dB, Target Position: {3}", _gainCategory, _productChannelIndex, _offsetInDb, DestinationTargetPosition);
        }

        #endregion
    }
}
