/*
 * Defines the feedback cancellation diagnostic kinds as named values of a string-based enumeration
 * type. Each static property creates its instance once, in its initializer, and returns that same
 * instance on every read, built with the string passed to the generic base.
 */
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.FCP.FirmwareServices.FeedbackCancellation
{
    public class FeedbackCancellationDiagnosticType : StringEnumerationBase<FeedbackCancellationDiagnosticType>
    {
        /// <summary>
        /// Passes no name to the base, unlike the constructor below that every predefined value
        /// uses.
        /// </summary>
        public FeedbackCancellationDiagnosticType() { }
        public FeedbackCancellationDiagnosticType(string name) : base(name) { }

        public static FeedbackCancellationDiagnosticType BetaInit { get; } = new FeedbackCancellationDiagnosticType("BetaInit");
        public static FeedbackCancellationDiagnosticType BulkDelay { get; } = new FeedbackCancellationDiagnosticType("BulkDelay");

        /// <summary>
        /// From here through FbcOffHfDirectionalCurve, the string given to the base is not the
        /// property's identifier: FbcOnOmniCurve carries "OmniMSGOn" and FbcOffOmni120PointCurve
        /// carries "OmniMSGOff120". Code that works with the name sees these strings.
        /// </summary>
        public static FeedbackCancellationDiagnosticType FbcOnOmniCurve { get; } = new FeedbackCancellationDiagnosticType("OmniMSGOn");
        public static FeedbackCancellationDiagnosticType FbcOffOmni120PointCurve { get; } = new FeedbackCancellationDiagnosticType("OmniMSGOff120");
        public static FeedbackCancellationDiagnosticType FbcOffOmniCurve { get; } = new FeedbackCancellationDiagnosticType("OmniMSGOff");
        public static FeedbackCancellationDiagnosticType ValidityFlags { get; } = new FeedbackCancellationDiagnosticType("ValidityFlags");
        public static FeedbackCancellationDiagnosticType SteeringVector { get; } = new FeedbackCancellationDiagnosticType("SteeringVector");

        /// <summary>
        /// Directional curves come in on/off pairs, with a separate pair for the high-frequency
        /// variant, named "HfDirMSGOn" and "HfDirMSGOff".
        /// </summary>
        public static FeedbackCancellationDiagnosticType FbcOnDirectionalCurve { get; } = new FeedbackCancellationDiagnosticType("DirMSGOn");
        public static FeedbackCancellationDiagnosticType FbcOffDirectionalCurve { get; } = new FeedbackCancellationDiagnosticType("DirMSGOff");
        public static FeedbackCancellationDiagnosticType FbcOnHfDirectionalCurve { get; } = new FeedbackCancellationDiagnosticType("HfDirMSGOn");
        public static FeedbackCancellationDiagnosticType FbcOffHfDirectionalCurve { get; } = new FeedbackCancellationDiagnosticType("HfDirMSGOff");

        /// <summary>
        /// In the remaining entries the string matches the property identifier exactly.
        /// </summary>
        public static FeedbackCancellationDiagnosticType NoiseGeneratorLevel { get; } = new FeedbackCancellationDiagnosticType("NoiseGeneratorLevel");
        public static FeedbackCancellationDiagnosticType DigitalGainPerMemory { get; } = new FeedbackCancellationDiagnosticType("DigitalGainPerMemory");

        public static FeedbackCancellationDiagnosticType ImpulseResponseVectors { get; } = new FeedbackCancellationDiagnosticType("ImpulseResponseVectors");
        public static FeedbackCancellationDiagnosticType ScaledStimulusSignal { get; } = new FeedbackCancellationDiagnosticType("ScaledStimulusSignal");
        public static FeedbackCancellationDiagnosticType RearOmniImpulseResponse { get; } = new FeedbackCancellationDiagnosticType("RearOmniImpulseResponse");
        public static FeedbackCancellationDiagnosticType FrontOmniImpulseResponse { get; } = new FeedbackCancellationDiagnosticType("FrontOmniImpulseResponse");
        public static FeedbackCancellationDiagnosticType MeasuredInwardMicResponse { get; } = new FeedbackCancellationDiagnosticType("MeasuredInwardMicResponse");

        /// <summary>
        /// The two sub-band kinds are the last predefined values; any new kind needs its own static
        /// property with a distinct string.
        /// </summary>
        public static FeedbackCancellationDiagnosticType SubBandDirectionalityMode { get; } = new FeedbackCancellationDiagnosticType("SubBandDirectionalityMode");
        public static FeedbackCancellationDiagnosticType SubBandFilterCoefficients { get; } = new FeedbackCancellationDiagnosticType("SubBandFilterCoefficients");
    }
}
