/*
 * Exposes the full model stage collection as one calculation. Results and current inputs are taken
 * straight from it, and once dependencies are resolved its change notices are re-raised with this
 * object as sender.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using System;

namespace PRINOZO.Common.EAModel.Implementation
{
	public class AcousticOutput : IModelCalculation, IModelChangeNotifier, IDependencyResolutionListener
	{
		[NeedsDependency]
		private IModelStageCollection _fullModel;

		// IModelChangeNotifier interface
		public event EventHandler<ModelChangedEventArgs> ModelChanged;

		public void OnDependenciesResolved()
		{
			_fullModel.ModelChanged += (sender, args) => ModelChanged?.Invoke(this, args);
		}

		// IModelCalculation interface
		public Spectrum ProcessTowardsEar(Spectrum input, MecoModelInputSource modelInputSource, ref IntermediateModelData intermediateModelData)
		{
			return _fullModel.ProcessTowardsEar(input, modelInputSource, ref intermediateModelData);
		}

		public DigitalInstrumentValues GetCurrentModelInputs()
		{
			return _fullModel.GetCurrentModelInputs();
		}
	}
}
