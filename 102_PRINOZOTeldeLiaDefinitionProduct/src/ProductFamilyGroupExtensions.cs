/*
 * Sorts a ProductFamily into one of four groups by trying the Topaz, Opal, Destiny and RenoRIC
 * membership checks in that order and returning the first match. The Topaz and Opal checks reuse
 * the family predicates from ProductFamilyExtensions, while the Destiny and RenoRIC checks list
 * enum members directly in switches. ToFirmware relies on this result to pick the firmware.
 */
namespace PRINOZO.TeldeLia.Definition.ProductStructures
{
	public static class ProductFamilyGroupExtensions
	{
		/// <summary>
		/// Topaz is tried before Opal, so a family placed in both sets would count as Topaz. A
		/// family matched by none of the four checks, such as any NightHawk or TopazGo member, is
		/// returned as Destiny instead of rejected. ToFirmware therefore sends it to Tesla rather
		/// than to its default branch.
		/// </summary>
		public static ProductFamilyGroup GetProductFamilyGroup(this ProductFamily pfToConvert)
		{
			if (IsTopazFamilyGroup(pfToConvert))
			{
				return ProductFamilyGroup.Topaz;
			}
			if (IsOpalFamilyGroup(pfToConvert))
			{
				return ProductFamilyGroup.Opal;
			}
			if (IsDestinyFamilyGroup(pfToConvert))
			{
				return ProductFamilyGroup.Destiny;
			}
			if (IsRenoRicFamilygroup(pfToConvert))
			{
				return ProductFamilyGroup.RenoRIC;
			}
			return ProductFamilyGroup.Destiny;
		}

		/// <summary>
		/// Four PDI members: 1600, 800, 400 and 200.
		/// </summary>
		private static bool IsRenoRicFamilygroup(ProductFamily pfToConvert)
		{
			switch (pfToConvert)
			{
				case ProductFamily.RenoRIC1600PDIInstrument:
				case ProductFamily.RenoRIC800PDIInstrument:
				case ProductFamily.RenoRIC400PDIInstrument:
				case ProductFamily.RenoRIC200PDIInstrument:
					return true;
				default:
					return false;
			}
		}

		private static bool IsTopazFamilyGroup(ProductFamily pfToConvert)
		{
			// IsTopazFourOrHawkProductFamily repeats two earlier checks and adds no families. Kudu
			// and Lion count as Topaz here but are not in IsGalteto.
			return pfToConvert.IsTopazOneProductFamily() || pfToConvert.IsTopazTwoProductFamily() || pfToConvert.IsTopazThreeProductFamily() ||
				pfToConvert.IsTopazFourProductFamily() || pfToConvert.IsTopazFourMandarinProductFamily() || pfToConvert.IsGeckoProductFamily() ||
				pfToConvert.IsHydraProductFamily() || pfToConvert.IsTopazFourOrHawkProductFamily() || pfToConvert.IsIbexProductFamily() ||
				pfToConvert.IsIbexMandarinProductFamily() || pfToConvert.IsJaguarProductFamily() || pfToConvert.IsKuduProductFamily() ||
				pfToConvert.IsLionProductFamily() || pfToConvert.IsLynxProductFamily();
		}

		private static bool IsOpalFamilyGroup(ProductFamily pfToConvert)
		{
			// Koala counts as Opal here but is not in IsGalteto.
			return pfToConvert.IsOpalOneProductFamily() || pfToConvert.IsOpalTwoProductFamily() || pfToConvert.IsGorillaProductFamily() ||
				pfToConvert.IsImpalaProductFamily() || pfToConvert.IsIndriProductFamily() || pfToConvert.IsInchwormOrLeechProductFamily() ||
				pfToConvert.IsOtotronixProductFamily() || pfToConvert.IsKoalaProductFamily();
		}

		/// <summary>
		/// Eighteen members. Every case label falls through to the single return true.
		/// </summary>
		private static bool IsDestinyFamilyGroup(ProductFamily pfToConvert)
		{
			switch (pfToConvert)
			{
				//former Titan Family members
				case ProductFamily.CatenaInstrument:
				case ProductFamily.AvanteInstrument:
				case ProductFamily.AliasInstrument:
				case ProductFamily.CatenaPDIInstrument:
				case ProductFamily.AvantePDIInstrument:
				case ProductFamily.AliasPDIInstrument:

				//Destiny Family Members
				case ProductFamily.Destiny200Instrument:
				case ProductFamily.Destiny200PDIInstrument:
				case ProductFamily.Destiny1600Instrument:
				case ProductFamily.Destiny1600PDIInstrument:
				case ProductFamily.D8EconomyInstrument:
				case ProductFamily.D4EconomyInstrument:
				case ProductFamily.D4EconomyPDIInstrument:
				case ProductFamily.D200EconomyInstrument:
				case ProductFamily.MagnumEar2Platinum:
				case ProductFamily.MagnumEar2Gold:
				case ProductFamily.MagnumEar2Silver:
				case ProductFamily.IndustrialHearingProtection:
					return true;
				default:
					return false;
			}
		}
	}
}
