using System.Collections.Generic;

namespace PRINOZO.TeldeLia.Parameters.Transformations
{
    /// <summary>
    /// The manufacturer data area parameters, with their latest and legacy names, by identity.
    /// </summary>
    public interface IMdaParameterMapProvider
    {
        IEnumerable<MdaParameterEntity> AllParameters { get; }

        IEnumerable<MdaParameterEntity> FittingParameters { get; }

        IEnumerable<MdaParameterEntity> AudiologyParameters { get; }

        IEnumerable<MdaParameterEntity> EngineeringParameters { get; }

        MdaParameterEntity[] GetParametersOfType(MdaIdentityType identityType);
    }

    public interface ILogicalTransformationDataProvider
    {
        ParameterTransformationEntity Transformations { get; }
    }
}
