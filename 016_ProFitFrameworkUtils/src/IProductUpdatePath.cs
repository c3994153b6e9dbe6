using PRINOZO.TeldeLia.Definition.ProductStructures;

namespace ProFit.Framework.Utils
{
	/// <summary>
	/// An option within a <see cref="ProductUpdateDefinition"/>
	/// </summary>
	public interface IProductUpdatePath
	{
		/// <summary>
		/// The Update Types to be fed to the corresponding functions
		/// </summary>
		UpdateTypes Type { get; }

		/// <summary>
		/// The Urgency of the Update Type
		/// </summary>
		UpdateUrgency Urgency { get; }

		/// <summary>
		/// LabelKey into <see cref="ProFit.Framework.Components.UITranslator"/> to use if specified as the primary path.
		/// </summary>
		string LabelStringKey { get; }

		/// <summary>
		/// Source
		/// </summary>
		MarketedFirmwareVersion SourceMarketedVersion { get; }

		/// <summary>
		/// Target
		/// </summary>
		MarketedFirmwareVersion TargetMarketedVersion { get; }
	}
}
