using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Services.Framework;
using System;
using System.Collections.Generic;

namespace PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput
{
    /// <summary>
    /// APIs to collect Max Stable Gain Spectrums
    /// </summary>
    public interface IMaxStableGainService : IStatelessVirtualFittingService
    {
        /// <summary>
        /// Event fired when the mic and FBC state changes.
        /// </summary>
        event EventHandler<EventArgs> MaxStableGainTypesChanged;

        /// <summary>
        /// Get the max stable gain spectrum using the preset index
        /// </summary>
        /// <param name="maxStableGainType"></param>
        /// <param name="fullOnGainLimit"></param>
        /// <param name="presetIndex"></param>
        /// <param name="couplerMode"></param>
        /// <returns></returns>
        Spectrum GetSpectrum(
            MaxStableGainType maxStableGainType,
            bool fullOnGainLimit,
            int presetIndex,
            CouplerMode couplerMode);

        /// <summary>
        /// Get the max stable gain spectrum using the specified mic type.
        /// </summary>
        /// <param name="directionalityMode"></param>
        /// <param name="fullOnGainLimit"></param>
        /// <param name="presetIndex"></param>
        /// <param name="couplerMode"></param>
        /// <returns></returns>
        Spectrum GetMaxStableGainSpectrumForMode(
            MaxStableGainDirectionality directionalityMode,
            bool fullOnGainLimit,
            int presetIndex,
            CouplerMode couplerMode);

        /// <summary>
        /// Get the maximum MaxStableGain values for product channels in the given spectrum.
        /// </summary>
        /// <param name="spectrum"></param>
        /// <returns></returns>
        IReadOnlyList<double> GetMaximumMaxStableGainValuesForProductChannels(Spectrum spectrum);

        /// <summary>
        /// Get full on gain spectrum
        /// </summary>
        /// <param name="presetIndex"></param>
        /// <param name="couplerMode"></param>
        /// <param name="spectrumDefinition"></param>
        /// <returns></returns>
        Spectrum GetFullOnGainSpectrum(int presetIndex, 
            CouplerMode couplerMode, SpectrumDefinition spectrumDefinition = null);

        /// <summary>
        /// Checks to see if spectrums are available.
        /// Mainly used for Compass GPS where not all databases have cross over frequency data.
        /// </summary>
        /// <returns></returns>
        bool AreSpectrumsAvailable();

        /// <summary>
        /// Spectrum definition fo rthe MaxStableGain spectrums.
        /// </summary>
        SpectrumDefinition MaxStableGainSpectrumDefinition { get; }

        /// <summary>
        /// Returns the MaxStableGainType values that apply to the given preset.
        /// </summary>
        IEnumerable<MaxStableGainType> GetApplicableMaxStableGainTypes(int presetIndex);

        /// <summary>
        /// Gets a collection of which product channels match the given MidFrequencyManangementState. The database
        /// may specify that a particular product channel uses a different MFM setting than the rest of the
        /// fitting, which will cause these channels to start off with a different MFM value. This is intended
        /// to be used by the MFM charts to display how many product channels have a MFM setting that overrides
        /// the global MFM value.
        /// </summary>
        /// <returns></returns>
        IEnumerable<PRINOZO.TeldeLia.Definition.ProductStructures.IProductChannel> MidFrequencyManagementProductChannels { get; }
    }

    /// <summary>
    /// Current MaxStableGainType a HA may be using.  There are nine MSG spectrums,
    /// that correspond to three mic responses with FBC on, mfm on, or both turned off.
    /// When the mic mode changes to Hf DirectionalHf, no change occurs to the spectrum,
    /// but the actual value changes.
    /// </summary>
    public class MaxStableGainType : StringEnumerationBase<MaxStableGainType>
    {
        /// <summary>
        /// Unknown marks a type that does not depend on the feedback canceller, which holds for
        /// every Mfm type.
        /// </summary>
        enum FeedbackCancellerState
        {
            On,
            Off,
            Unknown,
        }

        /// <summary>
        /// Unknown marks a type that does not depend on mid-frequency management, which holds for
        /// every Fbc type.
        /// </summary>
        enum MidFrequencyManagementState
        {
            On,
            Off,
            Unknown,
        }

        readonly FeedbackCancellerState _feedbackCancellerState;
        readonly MidFrequencyManagementState _midFrequencyManagementState;

        /// <summary>
        /// Each type fixes exactly one of the two states, FBC or MFM, and leaves the other Unknown.
        /// Three mic sources, each with FBC on or off and MFM on or off, give twelve instances.
        /// </summary>
        public static MaxStableGainType OmniFbcOn =
            new MaxStableGainType("OmniFbcOn", MaxStableGainDirectionality.Omni, FeedbackCancellerState.On);

        public static MaxStableGainType OmniFbcOff =
            new MaxStableGainType("OmniFbcOff", MaxStableGainDirectionality.Omni, FeedbackCancellerState.Off);

        public static MaxStableGainType OmniMfmOn =
            new MaxStableGainType("OmniMfmOn", MaxStableGainDirectionality.Omni, MidFrequencyManagementState.On);

        public static MaxStableGainType OmniMfmOff =
            new MaxStableGainType("OmniMfmOff", MaxStableGainDirectionality.Omni, MidFrequencyManagementState.Off);

        public static MaxStableGainType DirectionalFbcOn = 
            new MaxStableGainType("DirectionalFbcOn", MaxStableGainDirectionality.Directional, FeedbackCancellerState.On);

        public static MaxStableGainType DirectionalFbcOff =
            new MaxStableGainType("DirectionalFbcOff", MaxStableGainDirectionality.Directional, FeedbackCancellerState.Off);

        public static MaxStableGainType DirectionalMfmOn = 
            new MaxStableGainType("DirectionalMfmOn", MaxStableGainDirectionality.Directional, MidFrequencyManagementState.On);

        public static MaxStableGainType DirectionalMfmOff =
            new MaxStableGainType("DirectionalMfmOff", MaxStableGainDirectionality.Directional, MidFrequencyManagementState.Off);

        public static MaxStableGainType HfDirectionalFbcOn =
            new MaxStableGainType("HfDirectionalFbcOn", MaxStableGainDirectionality.HfDirectional, FeedbackCancellerState.On);

        public static MaxStableGainType HfDirectionalFbcOff =
            new MaxStableGainType("HfDirectionalFbcOff", MaxStableGainDirectionality.HfDirectional, FeedbackCancellerState.Off);

        public static MaxStableGainType HfDirectionalMfmOn =
            new MaxStableGainType("HfDirectionalMfmOn", MaxStableGainDirectionality.HfDirectional, MidFrequencyManagementState.On);

        public static MaxStableGainType HfDirectionalMfmOff =
            new MaxStableGainType("HfDirectionalMfmOff", MaxStableGainDirectionality.HfDirectional, MidFrequencyManagementState.Off);
        
        /// <summary>
        /// Every instance is built by the two narrower constructors, so one of the two states is
        /// always Unknown.
        /// </summary>
        MaxStableGainType(
            string name,
            MaxStableGainDirectionality micSource,
            FeedbackCancellerState fbcEnabledState,
            MidFrequencyManagementState mfmEnabledState)
            : base(name)
        {
            MicSource = micSource;
            _feedbackCancellerState = fbcEnabledState;
            _midFrequencyManagementState = mfmEnabledState;
        }

        MaxStableGainType(
            string name,
            MaxStableGainDirectionality directionalityMode,
            FeedbackCancellerState fbcEnabledState)
            : this(name, directionalityMode, fbcEnabledState, MidFrequencyManagementState.Unknown)
        { }

        MaxStableGainType(
            string name,
            MaxStableGainDirectionality micSource,
            MidFrequencyManagementState mfmEnabledState)
            : this(name, micSource, FeedbackCancellerState.Unknown, mfmEnabledState)
        { }

        public MaxStableGainDirectionality MicSource { get; }

        /// <summary>
        /// Both Off and Unknown give false, so a false result does not tell you that this is an FBC
        /// type.
        /// </summary>
        public bool IsFeedbackCancellerOn => _feedbackCancellerState == FeedbackCancellerState.On;
        /// <summary>
        /// This is true for every Mfm type, whether MFM is on or off. It separates the Mfm types
        /// from the Fbc types.
        /// </summary>
        public bool IsMidFrequencyManagementType => _midFrequencyManagementState != MidFrequencyManagementState.Unknown;
        /// <summary>
        /// False for every Fbc type, because their MFM state is Unknown.
        /// </summary>
        public bool IsMidFrequencyManagementOn => _midFrequencyManagementState == MidFrequencyManagementState.On;

        /// <summary>
        /// Get the MaxStableGainType from the direcitonality mode and the hearing ai state.
        /// </summary>
        /// <param name="micSource"></param>
        /// <param name="fbcEnabledState"></param>
        /// <param name="mfmEnabledState"></param>
        /// <returns></returns>
        public static MaxStableGainType GetType(
            MaxStableGainDirectionality micSource, 
            bool? fbcEnabledState = null,
            bool? mfmEnabledState = null)
        {
            // When both states are given, FBC takes priority and the MFM value is ignored.
            if(fbcEnabledState.HasValue)
            {
                switch(micSource)
                {
                    case MaxStableGainDirectionality.Omni:
                        return fbcEnabledState.Value ? OmniFbcOn : OmniFbcOff;
                    case MaxStableGainDirectionality.Directional:
                        return fbcEnabledState.Value ? DirectionalFbcOn : DirectionalFbcOff;
                    case MaxStableGainDirectionality.HfDirectional:
                        return fbcEnabledState.Value ? HfDirectionalFbcOn : HfDirectionalFbcOff;
                    default:
                        // An unmatched mic source does not fall back to the MFM branch. It goes
                        // straight to the exception.
                        break;
                }
            }
            else if(mfmEnabledState.HasValue)
            {
                switch(micSource)
                {
                    case MaxStableGainDirectionality.Omni:
                        return mfmEnabledState.Value ? OmniMfmOn : OmniMfmOff;
                    case MaxStableGainDirectionality.Directional:
                        return mfmEnabledState.Value ? DirectionalMfmOn : DirectionalMfmOff;
                    case MaxStableGainDirectionality.HfDirectional:
                        return mfmEnabledState.Value ? HfDirectionalMfmOn : HfDirectionalMfmOff;
                    default:
                        break;
                }
            }

            // Reached when both states are null, or when micSource is not one of the three handled
            // directionalities.
            throw new NotSupportedException($"No corresponding MaxStableGainType was found for input: {micSource}, mfm: {mfmEnabledState}, fbc: {fbcEnabledState}.");
        }
    }
}
