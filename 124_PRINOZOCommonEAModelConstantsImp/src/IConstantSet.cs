using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Common.EAModel.Constants
{
    /// <summary>
    /// The constants of one model family, looked up by their interface and target.
    /// </summary>
    public interface IConstantSet
    {
        TConstant GetConstant<TConstant>(ConstantTargets target = ConstantTargets.All);

        /// <summary>
        /// A one-frequency definition asks for the pure tone constant, any other for broadband.
        /// </summary>
        TConstant GetConstant<TConstant>(SpectrumDefinition definition);
    }
}
