using PRINOZO.Common.Serialization.Parameters.Attributes;

namespace PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Parameters
{
    /// <summary>
    /// Roxo parameter set. It uses separate _Write and _Read_Roxo static filters instead of the
    /// plain static filter names used by the Galteto families.
    /// </summary>
    public class FeedbackCancellationParametersRoxo : CommonFeedbackCancellationParameters
    {
        /// <summary>
        /// Custom neutralised transducer responses, to be initialised as part of Feedback Cancellation calculations and stored.
        /// Used for zero receiver linearity calculations
        /// </summary>
        [ParameterAssociation("CalReceiverLinearity")]
        public double[] CalReceiverLinearity;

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
        /// reserved space for future static taps when doing two tap static filters.  RoxoRef will complain with "CalDirFBCFilter" exceeds the size limit for parameter w null, if 128 taps are written
        /// </summary>
        [ParameterAssociation("FBCReserved")]
        public double[] FBCReserved;

        /// <summary>
        /// Static filters written to EEPROM, part of feedback max stable gain cancellation
        /// </summary>
        [ParameterAssociation("CalDirFBCStaticFilter_Write")]
        public double[] CalDirFBCStaticFilter_write;

        /// <summary>
        /// Static filters written to EEPROM, part of feedback max stable gain cancellation
        /// </summary>
        [ParameterAssociation("CalFBCStaticFilter_Write")]
        public double[] CalFBCStaticFilter_write;
        
        /// <summary>
        /// Static filter current or previous in use, part of feedback max stable gain cancellation
        /// </summary>
        [ParameterAssociation("CalDirFBCStaticFilter_Read_Roxo")]
        public double[] CalDirFBCStaticFilter_read;
        
        /// <summary>
        /// Static filter current or previous in use, part of feedback max stable gain cancellation
        /// </summary>
        [ParameterAssociation("CalFBCStaticFilter_Read_Roxo")]
        public double[] CalFBCStaticFilter_read;
    }
}
