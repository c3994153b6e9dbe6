using System.Collections.Generic;
using MathNet.Numerics.LinearAlgebra;

namespace PRINOZO.VirtualFitting.Services.TalnomexBasedAcousticModeling
{
    /// <summary>
    /// Provides an interface to an object that can return
    /// the modeled feedback path
    /// </summary>
    public interface IAcousticFeedbackPathProvider
    {
        /// <summary>
        /// Gets the modeled feedback path
        /// </summary>
        /// <returns>A reference to a vector of complex value numbers</returns>
        IReadOnlyList<double> GetModeledFeedbackPath();
    }

    /// <summary>
    /// Provides an interface to the object that provides the
    /// candidate and prior probability data for the TALNOMEX-based acoustic
    /// modeling process
    /// </summary>
    public interface ITalnomexBasedAcousticModelingDataProvider
    {
        /// <summary>
        /// Gets the candidate data for the magnitude squared coherence
        /// </summary>
        /// <returns>A reference to a vector</returns>
        Matrix<double> GetFeedbackCandidateData();

        /// <summary>
        /// Gets the candidate data for the real ear coupler difference
        /// </summary>
        /// <returns>A reference to a vector</returns>
        Matrix<double> GetRealEarCouplerDifferenceCandidateData();

        /// <summary>
        /// Gets the prior probability for all candidates
        /// </summary>
        /// <returns>A reference to a vector</returns>
        Vector<double> GetPriorProbabilityData();

        /// <summary>
        /// Gets the raw modeling recd data unadjusted for the real ear-coupler, which comes from the documentation of the modeling program.
        /// </summary>
        /// <returns></returns>
        Matrix<double> GetRawModelingRecdHAData();
    }
}
