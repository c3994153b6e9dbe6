namespace PRINOZO.VirtualFitting.Features.AcousticOptions.Implementation.FitType
{
	/// <summary>
	/// Sets the parameters that depend on fit type and the transducer matrix.
	/// </summary>
	public interface IFitTypeParameterProcessor
	{
		/// <summary>
		/// Sets the parameters depending on fit type. In <paramref name="newFitType"/> transducer matrix is changed.
		/// </summary>
		/// <param name="newFitType">Fit type wich transducer matrix is changed. When <paramref name="newFitType"/> is not equal to last used
		/// fit type, transducer matrix is changed and <c>RefreshTransducerMatrix</c> action is performed.</param>
		void SetParametersDependentOnFitType(FitType newFitType);

		/// <summary>
		/// Records the fit type; the processor uses it as the last used fit type on the next
		/// SetParametersDependentOnFitType call.
		/// </summary>
		void SetFitType(FitType fitType);

		/// <summary>
		/// Stores the factory noise generator level together with the fit type it belongs to.
		/// </summary>
		void InitializeFactoryDefaultNoiseGeneratorLevel(double defaultAcousticNoiseGeneratorLevel, FitType fitTypeForDefaultLevel);

		/// <summary>
		/// Seeds a new transducer matrix with a starting fit type and noise generator level.
		/// </summary>
		void SetInitialValuesForNewMatrix(FitType initialFitType, double initialNoiseGeneratorLevel);
	}
}
