using PRINOZO.Common.Serialization.Parameters.Attributes;

namespace PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Parameters
{
    /// <summary>
    /// Galteto Z parameter set. Its CalFBCStaticFilter fields map to the stored Init static filter
    /// names, not the plain names used by the other Galteto sets.
    /// </summary>
    public class FeedbackCancellationParametersGaltetoZ : CommonFeedbackCancellationParameters
    {
        /// <summary>
        /// which aid type are we?
        /// </summary>
        [ParameterAssociation("AidType")]
        public int AidType;

        /// <summary>
        /// Has the feedback canceller been initialized?
        /// </summary>
        [ParameterAssociation("FBCInitializationComplete")]
        public bool FBCInitializationComplete;

        /// <summary>
        /// Should the aid attempt a calculation of the feedback bulk delay if it is told to?
        /// </summary>
        [ParameterAssociation("FeedbackCancellerAutoDelayEnable")]
        public bool FeedbackCancellerAutoDelayEnable;

        /// <summary>
        /// Have we performed any calculations with the new system yet?  If not then we will need to try to use the old table in flash.
        /// </summary>
        [ParameterAssociation("FBCInitAttempted")]
        public bool FBCInitAttempted;
        /// <summary>
        /// Set once the bulk delay calculation in the field has completed.
        /// </summary>
        [ParameterAssociation("FBCInFieldBulkDelayComplete")]
        public bool FBCInFieldBulkDelayComplete;

        /// <summary>
        /// Number of initial taps to ignore when train the feedback model.  Calculated as part of the aid MSG calculation, which is part of init
        /// </summary>
        [ParameterAssociation("CalFBCFilterDelay")]
        public int CalFBCFilterDelay;

        /// <summary>
        /// This is the Mic/Rx Compensation needed for the NPM when doing the direct calibration test.
        /// This is not related to Receiver Compensation as NPM does not have a receiver.
        /// This does not get accounted for in the getAidTestResultsTyped(ws); routine so it needs to be added for the NPM in the appropriate test drivers.
        /// Yes, I know this is a hack.
        /// </summary>
        [ParameterAssociation("CalMicrophoneLinearity")]
        public double[] CalMicrophoneLinearity;

        /// <summary>
        /// The field name differs from the stored name FBCInitSecondAttempt; the mapping uses the
        /// attribute string. The flag is set when FBC initialisation is being retried.
        /// </summary>
        [ParameterAssociation("FBCInitSecondAttempt")]
        public bool SecondAttempt;

        /// <summary>
        /// Control for whether or not MPO from MSG is subject to modification via 2 tap filter or use Galteto single tap filters
        /// </summary>
        [ParameterAssociation("FBCTwoTapFilterEnable")]
        public bool FBCTwoTapFilterEnable;

        /// <summary>
        /// MSG to convert between dBFS and max gain limit
        /// </summary>
        [ParameterAssociation("FBCMSGOmniOff")]
        public double[] FBCMSGOmniOff;

        /// <summary>
        /// MSG to convert between dBFS and max gain limit
        /// </summary>
        [ParameterAssociation("FBCMSGOmniOn")]
        public double[] FBCMSGOmniOn;

        /// <summary>
        /// MSG to convert between dBFS and max gain limit
        /// </summary>
        [ParameterAssociation("FBCMSGDirOff")]
        public double[] FBCMSGDirOff;

        /// <summary>
        /// MSG to convert between dBFS and max gain limit
        /// </summary>
        [ParameterAssociation("FBCMSGDirOn")]
        public double[] FBCMSGDirOn;

        /// <summary>
        /// Static filter written to EEPROM, part of feedback max stable gain cancellation
        /// </summary>
        [ParameterAssociation("CalDirFBCInitStaticFilter")]
        public double[] CalDirFBCStaticFilter;

        /// <summary>
        /// Static filters written to EEPROM, part of feedback max stable gain cancellation
        /// </summary>
        [ParameterAssociation("CalFBCInitStaticFilter")]
        public double[] CalFBCStaticFilter;

        /// <summary>
        /// Static filters written to EEPROM, part of feedback max stable gain cancellation
        /// </summary>
        [ParameterAssociation("CalDirFBCInitStaticFilterNormalization")]
        public int CalDirFBCStaticFilterNormalization;

        /// <summary>
        /// Static filters written to EEPROM, part of feedback max stable gain cancellation
        /// </summary>
        [ParameterAssociation("CalFBCInitStaticFilterNormalization")]
        public int CalFBCStaticFilterNormalization;
    }
}
