using PRINOZO.Common.EAModel;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.AcousticOptions
{
	/// <summary>
	/// Definition of the parameters used in the Acoustic Options feature.
	/// </summary>
	public interface IAcousticOptionsFeature :
		IFeature,
		IModelChangeNotifier
	{
		/// <summary>
		/// Physical acoustic coupling settings. Together they decide whether the fitting counts as
		/// open.
		/// </summary>
		IAdjustment<RicReceiverType> RicReceiverType { get; }

		IAdjustment<ModelingVent> ModelingVent { get; }

		IAdjustment<Earbud> Earbud { get; }

		IAdjustment<BteConnector> BteConnector { get; }

		IAdjustment<TubeSize> TubeSize { get; }

		IAdjustment<Earpiece> Earpiece { get; }

		IAdjustment<FitDepth> FitDepth { get; }

		/// <summary>
		/// Earbud value used when computing the vent output. It may differ from the current Earbud
		/// adjustment position.
		/// </summary>
		Earbud EarbudForVentOut { get; }

		ModelingVent ModelingVentForVentOut { get; }

		RicReceiverType RicReceiverTypeForVentOut { get; }

		/// <param name="includeMeasuredData">Used to exclude data measured on patient, for settings that do not live
		///     in hearing aid.</param>
		bool IsOpen(bool includeMeasuredData = true);
	}
}
