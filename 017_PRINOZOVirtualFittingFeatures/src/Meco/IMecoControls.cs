using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.Meco
{
    /// <summary>
    /// Defines common operations for the MECO feature and Streaming MECO feature
    /// </summary>
    /// <seealso cref="PRINOZO.VirtualFitting.Features.Framework.ILinkableFeature" />
    /// <seealso cref="PRINOZO.VirtualFitting.Features.Framework.ISynchronizableFeature" />
    public interface IMecoControls
    {
        /// <summary>
        /// Gets the model input source for this meco controls object.
        /// </summary>
        MecoModelInputSource ModelInputSource { get; }

        /// <summary>
        /// Gets the change in dB per gain position.
        /// </summary>
        int ChangeInDbPerGainPosition { get; }

        /// <summary>
        /// Gets the default maximum compression ratio.
        /// </summary>
        double DefaultMaximumCompressionRatio { get; }

        /// <summary>
        /// Gets the gain values for the softest kneepoint for each channel.
        /// </summary>
        IAdjustmentCollection<int> GainSoft { get; }

        /// <summary>
        /// Gets the gain values for the moderate kneepoint for each channel.
        /// </summary>
        IAdjustmentCollection<int> GainModerate { get; }

        /// <summary>
        /// Gets the gain values for the loudest kneepoint for each channel.
        /// </summary>
        IAdjustmentCollection<int> GainLoud { get; }

        /// <summary>
        /// Gets the maximum output parameter. All the MPOs are equal in the current product releases.
        /// </summary>
        IAdjustmentCollection<int> MaxOutput { get; } 

        /// <summary>
        /// Gets the collection of soft unconstrained gain adjustments. This collection will have a count of
        /// <see cref="IMecoControls.GainSoft"/> but will never have any <see cref="IAdjustmentConstraint"/>s attached.
        /// </summary>
        IReadOnlyList<IAdjustment<int>> UnconstrainedGainSoft { get; }

        /// <summary>
        /// Gets the collection of moderate unconstrained gain adjustments. This collection will have a count of
        /// <see cref="IMecoControls.GainModerate"/> but will never have any <see cref="IAdjustmentConstraint"/>s attached.
        /// </summary>
        IReadOnlyList<IAdjustment<int>> UnconstrainedGainModerate { get; }

        /// <summary>
        /// Gets the collection of loud unconstrained gain adjustments. This collection will have a count of
        /// <see cref="IMecoControls.GainLoud"/> but will never have any <see cref="IAdjustmentConstraint"/>s attached.
        /// </summary>
        IReadOnlyList<IAdjustment<int>> UnconstrainedGainLoud { get; }

        /// <summary>
        /// Gets all gains combined.
        /// </summary>
        IReadOnlyList<IAdjustment<int>> AllGains { get; }

        /// <summary>
        /// Parameters that are specific to a MECO feature object
        /// </summary>
        IMecoControlsParameterIdentifierProvider ParameterIdentifierProvider { get; }

        /// <summary>
        /// Gets the compression ratio from kneepoint 1 to kneepoint 2. Note that in the Hi1000 2,000 product space this function can
        /// return NaN for the compression ratio. This condition occurs when the thresholds are equal and the gains are different. This
        /// leads to a compression ratio approaching infinity (this is why NaN is returned to this function as infinity cannot be stored
        /// as a floating point value).
        /// </summary>
        /// <param name="productChannelIndex">Index of the product channel.</param>
        /// <returns>The offset of gain between kneepoint 1 and kneepoint 2 in dB per input dB (as a compression ratio).</returns>
        /// <exception cref="EAModelException">If EA Model throws.</exception>
        double GetCompressionRatioFromKneepoint1ToKneepoint2(int productChannelIndex);

        /// <summary>
        /// Gets the compression ratio from kneepoint 2 to kneepoint 3.
        /// </summary>
        /// <param name="productChannelIndex">Index of the product channel.</param>
        /// <param name="forceCalculation">If <c>true</c>, this method will skip caching and just calculate a new value for CR3.</param>
        /// <returns>The offset of gain between kneepoint 2 and kneepoint 3 in dB per input dB (as a compression ratio).</returns>
        /// <exception cref="EAModelException">If EA Model throws.</exception>
        double GetCompressionRatioFromKneepoint2ToKneepoint3(int productChannelIndex, bool forceCalculation = false);

        /// <summary>
        /// Gets the remaining noticeable gain from maximum for all channels. 
        /// </summary>
        /// <remarks>
        /// Remaining noticeable gain from maximum is the number of positions between the current MECO
        /// volume control and the maximum MECO volume control where the device reaches its maximum allowed gain output. 
        /// </remarks>
        int RemainingNoticeableGainFromMaximum { get; }

        /// <summary>
        /// Gets a value indicating whether the preset affects the reserve gain.
        /// </summary>
        bool AffectsReserveGain { get; }

        /// <summary>
        /// Gets the remaining noticeable gain from maximum for all channels, taking into account channel constraints.
        /// </summary>
        /// <param name="fittingFormula">The fitting formula.</param>
        /// <param name="side">The side for which to obtain the remaining noticeable gain from maximum.</param>
        /// <returns>The remaining noticeable gain from maximum.</returns>
        int GetRemainingNoticeableGainFromMaximumWithConstraints(FittingFormulaName fittingFormula, Side side);

        /// <summary>
        /// Gets the maximum allowable positive OCLPlus positions.
        /// </summary>
        IReadOnlyList<int> MaxOCLPLusPositions { get; }

        /// <summary>
        /// Gets the MaxOutput Parameter
        /// </summary>
        ParameterIdentifier MaxOutputParameterIdentifier { get; }

        /// <summary>
        /// Gets the closest position for gain.
        /// </summary>
        /// <param name="desiredGain">The desired gain.</param>
        /// <param name="productChannelIndex">Index of the product channel.</param>
        /// <returns>Returns the closest allowable OCLPlus position for the input gain</returns>
        int FindClosestPositionForGain(double desiredGain, int productChannelIndex);

        /// <summary>
        /// Gets the gain for a given position
        /// </summary>
        /// <param name="position">The OCLPlus position </param>
        /// <returns>The gain result of compessing the gain by the OCLPlus position and adding the JA modification </returns>
        double GetGainForPosition(int position);

        /// <summary>
        /// Updates compression ratio 3, the ratio from kneepoint 2 to kneepoint 3.
        /// GetCompressionRatioFromKneepoint2ToKneepoint3 may cache its result and only skips the
        /// cache when forceCalculation is true. Code that needs a freshly computed ratio should
        /// either pass that flag or call this method.
        /// </summary>
        void UpdateCompressionRatio3();

        /// <summary>
        /// Gets whether Dedicated Music program is enabled.
        /// </summary>
        /// <returns>The value of the DM parameter.</returns>
        bool GetIsDedicatedMusicEnabled();

        /// <summary>
        ///  Gets the current environment.
        /// </summary>
        EnvironmentName GetCurrentEnvironment();

        /// <summary>
        /// Gets the current fitting formula.
        /// </summary>
        /// <returns>The current fitting formula.</returns>
        FittingFormulaName GetCurrentFittingFormula();
    }
}
