using System.Collections.Generic;
using PRINOZO.TeldeLia.Definition.ProductStructures;

namespace PRINOZO.TeldeLia.DataAccess
{
    /// <summary>
    /// Configurations that can replace a hearing aid configuration by a receiver or matrix change,
    /// and the manufacturing default matrix among them.
    /// </summary>
    public interface IAcousticOptionsSelectionDataProvider
    {
        MatrixWithReceiverTypeList GetManufacturingDefaultMatrixPiccolo(int hearingAidConfigurationId);

        MatrixWithReceiverTypeList GetManufacturingDefaultMatrixSSI(int hearingAidConfigurationId);

        IReadOnlyList<MatrixWithReceiverTypeList> GetReceiverChangeCandidateConfigurations(int hearingAidConfigurationId, bool filterCircuitConfigurations = false);
    }
}
