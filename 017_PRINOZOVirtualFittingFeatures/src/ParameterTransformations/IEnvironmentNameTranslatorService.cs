namespace PRINOZO.VirtualFitting.Features.ParameterTransformations
{
    /// <summary>
    /// This interface defines the API on the Environment Name Translator Service.
    /// </summary>
    public interface IEnvironmentNameTranslatorService
    {
        /// <summary>
        /// Gets the environment name given the enum key for environment, i.e. "Quiet" for Environment.Quiet
        /// </summary>
        /// <param name="environmentStringKey">The string representation for the environment key.</param>
        /// <returns>The string representation for the environment key passed in.</returns>
        string GetEnvironmentName(string environmentStringKey);
    }
}
