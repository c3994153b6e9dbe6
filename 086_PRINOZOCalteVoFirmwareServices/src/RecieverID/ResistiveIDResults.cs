using PRINOZO.FCP.Protocols.SSI.Wired;
using PRINOZO.TeldeLia.DataAccess;

namespace PRINOZO.CalteVo.FirmwareServices.RecieverID
{
    /// <summary>
    /// Resistive ID results contain RID A2D count values and RID status enum. <para />The RID A2D count values are the raw count values returned
    /// from the device via a <see cref="IReceiverIdCommand"/>. <para />Example: 166..166. 
    /// </summary>
    public class ResistiveIDResults
    {
        /// <summary>
        /// Value both A2D counts hold when no resistive ID has been read; HasDefaultValues compares
        /// against this one constant.
        /// </summary>
        private const int DefaultRIDCountValue = 511;

        /// <summary>
        /// Option 2 Status Enum
        /// </summary>
        public ResistiveIDStatus Status { get; set; }

        /// <summary>
        /// First raw A2D count value returned from the device.
        /// </summary>
        public int A2DCount1 { get; set; }
        /// <summary>
        /// Second raw A2D count value returned from the device.
        /// </summary>
        public int A2DCount2 { get; set; }

        /// <summary>
        /// Pair of <see cref="ReceiverType" />/<see cref="BatteryAirTimeType" /> values of the device.
        /// </summary>
        public ReceiverInfo ReceiverInfo { get; set; }

        /// <summary>
        /// Single place for default check
        /// </summary>
        public bool HasDefaultValues
        {
            // Both counts must equal 511 for this to be true; a pair such as 511 and 166 counts as
            // a real reading.
            get { return A2DCount1 == DefaultRIDCountValue && A2DCount2 == DefaultRIDCountValue; }
        }
    }
}
