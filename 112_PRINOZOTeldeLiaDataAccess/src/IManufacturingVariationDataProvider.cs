using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.TeldeLia.Definition.ProductStructures;

namespace PRINOZO.TeldeLia.DataAccess
{
    /// <summary>
    /// The manufacturing variation packages of the product data: which packages a hearing aid
    /// configuration may carry, the variations of a package, and the parameters they affect.
    /// </summary>
    public interface IManufacturingVariationDataProvider
    {
        IReadOnlyList<int> GetValidManufacturingVariationPackages(IHearingAidConfiguration hearingAidConfiguration);

        int CheckForManufacturingVariationPackageUpgrade(IHearingAidConfiguration hearingAidConfiguration, int currentManufacturingVariationPackageId);

        int GetManufacturingVariationPackageIdFromPartNumbers(IHearingAidConfiguration hearingAidConfiguration, IEnumerable<string> partNumbers);

        IReadOnlyList<ManufacturingVariationRecord> GetManufacturingVariationDetails(int manufacturingVariationPackageId);

        IReadOnlyCollection<ParameterIdentifier> GetAllUniqueParametersAffectedByManufacturingVariationPackages();

        /// <summary>
        /// One variation of a package, as its row reads.
        /// </summary>
        public class ManufacturingVariationRecord
        {
            public string VariationName { get; set; }

            public string VariationDescription { get; set; }

            public string PartNumberList { get; set; }

            public string Category { get; set; }
        }
    }
}
