using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using PRINOZO.Common.EAModel.Inputs;
using PRINOZO.Common.Extensions.System;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Meco.Implementation;

namespace PRINOZO.VirtualFitting.Features.Meco.Implementation.Rules
{
    /// <summary>
    /// This rule is an abstract class that helps offset math operations for R5K and a customer request (R5K like)
    /// behaviors.
    /// </summary>
    public abstract class AdaptiveTuningOffsetDependsOnGainRuleBase : IAdaptiveTuningOffsetDependsOnGainRule
    {
        /// <summary>
        /// The product channel just used to get information for twin binaural product.
        /// </summary>
        protected readonly IProductChannel ProductChannel;

        /// <summary>
        /// The function to get Star Normal Meco preset.
        /// </summary>
        protected readonly Func<IMecoFeaturePreset> GetStarNormalMecoPreset;

        /// <summary>
        /// The model gain provider.
        /// </summary>
        private readonly IAdaptiveTuningModeledGainProvider _modeledGainProvider;

        /// <summary>
        /// The function used to get the limit gain.
        /// </summary>
        protected Func<int, double> GetGainLimitForProductChannelIndex;

        /// <summary>
        /// Gets the AT parameters accessor.
        /// </summary>
        /// <value>The AT parameters accessor.</value>
        protected IAdaptiveTuningParametersAccessor AdaptiveTuningParametersAccessor { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AdaptiveTuningOffsetDependsOnGainRuleBase"/> class.
        /// </summary>
        /// <param name="productChannel">The product channel.</param>
        /// <param name="getStarNormalMecoPreset">The function to get Star Normal Meco preset.</param>
        /// <param name="adaptiveTuningParametersAccessor">The AT parameter accessor.</param>
        /// <param name="modeledGainProvider">The model gain provider.</param>
        /// <param name="getGainLimitFunc">The get gain limit function.</param>
        /// <exception cref="System.ArgumentNullException">Thrown when any argument is null.</exception>
        protected AdaptiveTuningOffsetDependsOnGainRuleBase(IProductChannel productChannel, Func<IMecoFeaturePreset> getStarNormalMecoPreset, IAdaptiveTuningParametersAccessor adaptiveTuningParametersAccessor, IAdaptiveTuningModeledGainProvider modeledGainProvider, Func<int, double> getGainLimitFunc)
        {
            // All dependencies are checked once here, so derived rules can use them without null
            // checks.
            ProductChannel = productChannel.ThrowIfNull(nameof(productChannel));
            GetStarNormalMecoPreset = getStarNormalMecoPreset.ThrowIfNull(nameof(getStarNormalMecoPreset));
            AdaptiveTuningParametersAccessor = adaptiveTuningParametersAccessor.ThrowIfNull(nameof(adaptiveTuningParametersAccessor));
            _modeledGainProvider = modeledGainProvider.ThrowIfNull(nameof(modeledGainProvider));
            GetGainLimitForProductChannelIndex = getGainLimitFunc.ThrowIfNull(nameof(getGainLimitFunc));
        }

        /// <summary>
        /// Applies the actions of this rule.  Every derived rule must implement this method
        /// to perform the action of this rule on set.
        /// </summary>
        /// <param name="isDeserializing">if set to <c>true</c> then deserializing.</param>
        public void Apply(bool isDeserializing)
        {
            // Deserialization restores stored offsets, so recomputing them here would overwrite
            // the loaded values.
            if (isDeserializing)
            {
                return;
            }

            // Runs the derived rule once per environment with that environment's update flags.
            AdaptiveTuningParametersAccessor.LoopThroughAdaptiveTuningEnvironments(ApplyForEnvironment);
        }

        /// <summary>
        /// Applies the actions of this rule to the specified at environment.  Every derived rule must implement this method
        /// to perform the action of this rule on set.
        /// </summary>
        protected abstract void ApplyForEnvironment(AdaptiveTuningEnvironment atEnvironment, bool isGainAtThresholdKneePointsUpdatesEnabled, bool isCompressionRatioUpdatesEnabled);

        /// <summary>
        /// Calculates the digital offset when providing matching fixed gain and position.
        /// </summary>
        /// <param name="gtk">Gain at threshold knee point.</param>
        /// <param name="position">The position.  This is a given known position for our expected offset calculation.</param>
        /// <returns>Calculated digital gain.</returns>
        protected double GetOffsetByGainPositionAndParameterValue(double gtk, int position)
        {
            // Position gain minus the programmed kneepoint gain; a negative result lowers the
            // gain.
            return GetStarNormalMecoPreset().GetGainForPosition(position) - gtk;
        }

        /// <summary>
        /// Gets the programmed digital gain.
        /// </summary>
        /// <param name="gain">The gain.</param>
        /// <param name="firmwareChannelIndex">Index of the firmware channel.</param>
        /// <returns>The digital gain.</returns>
        /// <exception cref="ArgumentException">Thrown when the gain is not supported.</exception>
        protected double GetProgrammedDigitalGain(AdaptiveTuningGain gain, int firmwareChannelIndex)
        {
            // The same cast assumption as the derived rules: a preset not implementing
            // IModelInputMecoPreset fails on first access.
            var starNormalPreset = GetStarNormalMecoPreset() as IModelInputMecoPreset;
            switch (gain)
            {
                case AdaptiveTuningGain.DigitalGainAt50:
                    return starNormalPreset.GainAtThresholdKneepoint1[firmwareChannelIndex];
                case AdaptiveTuningGain.DigitalGainAt80:
                    return starNormalPreset.GainAtThresholdKneepoint2[firmwareChannelIndex];
                case AdaptiveTuningGain.DigitalGainAt90:
                    return starNormalPreset.GainAtThresholdKneepoint3[firmwareChannelIndex];
                default:
                    throw new ArgumentException(FormattableString.Invariant($"Gain {gain} is not supported"));
            }
        }

        /// <summary>
        /// Gets the 2CC modeled gain for product channel.
        /// </summary>
        /// <param name="productChannel">The product channel.</param>
        /// <returns>The 2cc modeled gain dictionary.</returns>
        protected Dictionary<AdaptiveTuningGain, double> Get2ccModeledGainForProductChannel(IProductChannel productChannel)
        {
            // Returns the provider's dictionary; the callers only read it.
            return _modeledGainProvider.GetModeled2ccGainsForProductChannel(productChannel.Index);
        }

        /// <summary>
        /// Calculates the offset based on gain and modeled gain.
        /// </summary>
        /// <param name="digitalOffset">The digital offset.</param>
        /// <param name="modeled2ccGain">The modeled 2CC gain.</param>
        /// <param name="modeled2ccLimit">The modeled 2CC limit.</param>
        /// <returns>Updated digital offset to get within modeled limits.</returns>
        protected static double LimitOffsetByModeledGain(double digitalOffset, double modeled2ccGain, double modeled2ccLimit)
        {
            var gainNumber = modeled2ccGain + digitalOffset;
            // Only reduces the offset: if modeled gain plus offset exceeds the limit, the excess
            // is removed. For example, with a modeled gain of 40, an offset of 8 and a limit of
            // 45, the result is 8 − 3 = 5; with an offset of 3 it stays 3.
            return digitalOffset + Math.Min(0, modeled2ccLimit - gainNumber);
        }
    }
}
