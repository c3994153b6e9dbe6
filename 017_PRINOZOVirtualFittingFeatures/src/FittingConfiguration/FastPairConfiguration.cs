/*
 * Builds the default Fast Pair parameter values for an instrument from its brand and untranslated
 * marketing series. A static table maps each supported brand and series pair to a key byte list
 * and a model id. The method looks up that pair and falls back to the default key and model id
 * when the pair is not in the table. It returns three parameters (key, model id and an enable
 * flag), and its out flag reports whether the lookup matched.
 */
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.TeldeLia.Definition.ProductStructures;

namespace PRINOZO.VirtualFitting.Features.FittingConfiguration
{
	public class FastPairConfiguration
	{
		#region Constants

		private const int DefaultModelId = 0x0000_0000;
		private const int ZenrovioOmegaModelId = 0x0000_0000;
		private const int BrarilioOmegaModelId = 0x0000_0000;
		private const int GallaVikOmegaModelId = 0x0000_0000;
		private const int ZenrovioOmegaPlusModelId = 0x0000_0000;
		private const int BrarilioOmegaPlusModelId = 0x0000_0000;

		private static IReadOnlyList<byte> DefaultPrivateKeyBytes = Enumerable.Repeat((byte)0, 32).ToList();
		private static readonly byte[] ZenrovioOmegaPrivateKeyBytes = new byte[32];
		private static readonly byte[] BrarilioOmegaPrivateKeyBytes = new byte[32];
		private static readonly byte[] GallaVikOmegaPrivateKeyBytes = new byte[32];
		private static readonly byte[] ZenrovioOmegaPlusPrivateKeyBytes = new byte[32];
		private static readonly byte[] BrarilioOmegaPlusPrivateKeyBytes = new byte[32];

		/// <summary>
		/// Keyed on the exact brand and series string pair with the tuple's default equality, so
		/// string comparison is case-sensitive: for example, (Brarilio, "Omega AI+") matches but
		/// (Brarilio, "omega ai+") and (GallaVik, "Omega AI+") do not.
		/// </summary>
		public static readonly IReadOnlyDictionary<(Brand brand, string exportMarketingSeriesName), (IReadOnlyList<byte> privateKeyBytes, int modelId)> GoogleFastPairValuesByBrand =
			new Dictionary<(Brand, string), (IReadOnlyList<byte>, int)>
			{
				[(Brand.Zenrovio, "Chaska AI")] = (ZenrovioOmegaPrivateKeyBytes.AsReadOnlyList(), ZenrovioOmegaModelId),
				[(Brand.Brarilio, "Chaska AI")] = (BrarilioOmegaPrivateKeyBytes.AsReadOnlyList(), BrarilioOmegaModelId),
				[(Brand.GallaVik, "Chaska AI")] = (GallaVikOmegaPrivateKeyBytes.AsReadOnlyList(), GallaVikOmegaModelId),
				[(Brand.Zenrovio, "Omega AI+")] = (ZenrovioOmegaPlusPrivateKeyBytes.AsReadOnlyList(), ZenrovioOmegaPlusModelId),
				[(Brand.Brarilio, "Omega AI+")] = (BrarilioOmegaPlusPrivateKeyBytes.AsReadOnlyList(), BrarilioOmegaPlusModelId)
			};

		#endregion

		public static DigitalInstrumentValues GetDefaultGoogleFastPairParametersForBrandAndSeries(Brand brand, 
			string untranslatedZenrovioMarketingSeries, out bool brandSupportsGoogleFastPair)
		{
			// The out parameter must be assigned on every path, so it starts false and only a
			// table hit turns it true.
			brandSupportsGoogleFastPair = false;
			// Defaults apply whenever the brand and series pair is missing, so a miss still writes
			// a full parameter set rather than omitting entries.
			var modelId = DefaultModelId;
			var privateKeyBytes = DefaultPrivateKeyBytes.AsList();
			var supportsGoogleFastPair = false;
			if (GoogleFastPairValuesByBrand.TryGetValue((brand, untranslatedZenrovioMarketingSeries), out var value))
			{
				modelId = value.modelId;
				privateKeyBytes = value.privateKeyBytes.AsList();
				// Both flags change together, so the out value always equals the enable parameter
				// written below.
				brandSupportsGoogleFastPair = supportsGoogleFastPair = true;
			}
			// The enable flag written here is false on a miss, so an unsupported pair gets the
			// default key and model id with the feature switched off.
			var digitalInstrumentValues = new DigitalInstrumentValues
			{
				[new ParameterIdentifier("BleGoogleFastPair", "BleGoogleFastPairEncryptedAntiSpoofingPrivateKey")] = privateKeyBytes,
				[new ParameterIdentifier("BleGoogleFastPair", "BleGoogleFastPairModelId")] = modelId,
				[new ParameterIdentifier("BleSystem", "BleFeatureGoogleFastPairEnable")] = supportsGoogleFastPair
			};
			return digitalInstrumentValues;
		}
	}
}
