using System.Collections.Generic;
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace PRINOZO.TeldeLia.Definition.ProductStructures
{
    /// <summary>
    /// A hearing aid configuration's matrix with the RIC receiver types that configuration supports.
    /// </summary>
    public class MatrixWithReceiverTypeList
    {
        public MatrixWithReceiverTypeList(int hearingAidConfigurationId, Matrix matrix, IReadOnlyList<RicReceiverType> receiverTypes)
        {
            HearingAidConfigurationId = hearingAidConfigurationId;
            Matrix = matrix;
            ReceiverTypes = receiverTypes;
        }

        public int HearingAidConfigurationId { get; }

        public Matrix Matrix { get; }

        public IReadOnlyList<RicReceiverType> ReceiverTypes { get; }
    }
}
