/*
 * Holds the outcome of one receiver lookup: a status, the two A2D counts and the resolved receiver
 * info.
 */
using JetBrains.Annotations;
using PRINOZO.CalteVo.FirmwareServices.ReceiverID;
using PRINOZO.CalteVo.FirmwareServices.ReceiverID.Factory;
using PRINOZO.TeldeLia.DataAccess;

namespace PRINOZO.CalteVo.FirmwareServices.ReceiverID
{
    public class ResistiveIDResults
    {
        /// <summary>
        /// Count value that HasDefaultValues compares both counts against.
        /// </summary>
        private const int DefaultRIDCountValue = 511;

        public ResistiveIDStatus Status { get; set; }
        public int A2DCount1 { get; set; }
        public int A2DCount2 { get; set; }
        public ReceiverInfo ReceiverInfo { get; set; }

        public bool HasDefaultValues
        {
            // True only when both counts are exactly 511; one matching count is not enough.
            get { return A2DCount1 == DefaultRIDCountValue && A2DCount2 == DefaultRIDCountValue; }
        }
    }
}
