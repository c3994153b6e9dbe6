/*
 * Classifies ProductFamily values. Each predicate tests membership in a fixed set of enum members,
 * and ToFirmware combines the group from GetProductFamilyGroup with IsGalteto to pick Galteto,
 * Roxo or Tesla. The group checks and IsGalteto are built from the same predicates, so changing a
 * predicate's set can change a family's group, Galteto status and firmware together. Some families
 * sit in several sets at once: the Gorilla entry-level and low-end members are also Tour Wireless
 * members, and the Topaz-based size checks cut across the Topaz, Opal, Hydra, Gecko and Gorilla
 * sets. None of the methods keep state.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace PRINOZO.TeldeLia.Definition.ProductStructures
{
	public static class ProductFamilyExtensions
	{
		/// <summary>
		/// Topaz and Opal groups map to Galteto or Roxo; Destiny and RenoRIC map to Tesla. The group
		/// lookup never returns anything else, so the default branch is not expected to run.
		/// </summary>
		public static Firmware ToFirmware(this ProductFamily pfToConvert)
		{
			// Families that no group check matches come back as Destiny, so they reach the Tesla
			// branch here. For instance, IgniteWirelessA is in none of the group sets and converts
			// to Tesla.
			switch (pfToConvert.GetProductFamilyGroup())
			{
				case ProductFamilyGroup.Topaz:
				case ProductFamilyGroup.Opal:
					// The Galteto families all stand in the Topaz and Opal groups.
					if (IsGalteto(pfToConvert))
					{
						return Firmware.Galteto;
					}

					// Only the Kudu, Lion and Koala families reach this line: they are in the
					// Topaz or Opal group but outside IsGalteto.
					return Firmware.Roxo;

				case ProductFamilyGroup.Destiny:
				case ProductFamilyGroup.RenoRIC:
					return Firmware.Tesla;

				default:
					throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Could not convert product family type '{0}' to firmware type", pfToConvert));
			}
		}

		/// <summary>
		/// Is this using the new Galteto platform?  Note that this is based on ProductFamily, not the firmware, so it doesn't matter if th firmware doesn't go Galteto, the Galteto code will still run if the product the firmware supports uses the Galteto platform
		/// </summary>
		/// <param name="productFamily">The ProductFamily to check if Galteto code should be used.  ProductFamily and Firmware were separated, but this is based on ProductFamily, not the firmware</param>
		public static bool IsGalteto(ProductFamily productFamily)
		{
			// Every family in this list is classed as Topaz or Opal by GetProductFamilyGroup, where
			// ToFirmware asks this check.
			if (productFamily.IsTopazOneProductFamily() ||
				productFamily.IsTopazTwoProductFamily() ||
				productFamily.IsTopazThreeProductFamily() ||
				productFamily.IsTopazFourProductFamily() ||
				productFamily.IsTopazFourMandarinProductFamily() ||
				productFamily.IsGeckoProductFamily() ||
				productFamily.IsHydraProductFamily() ||
				productFamily.IsTopazFourOrHawkProductFamily() ||
				productFamily.IsIbexProductFamily() ||
				productFamily.IsIbexMandarinProductFamily() ||
				productFamily.IsJaguarProductFamily() ||
				productFamily.IsOpalOneProductFamily() ||
				productFamily.IsOpalTwoProductFamily() ||
				productFamily.IsGorillaProductFamily() ||
				productFamily.IsImpalaProductFamily() ||
				productFamily.IsIndriProductFamily() ||
				productFamily.IsInchwormProductFamily() ||
				productFamily.IsLeechProductFamily() ||
				productFamily.IsOtotronixProductFamily() ||
				productFamily.IsLynxProductFamily())
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Three members. GorillaEntryLevelPDIInstrument also counts as Gorilla, so it is in the
		/// Opal group and Galteto as well.
		/// </summary>
		public static bool IsTourWireless4ProductFamily(this ProductFamily family)
		{
			return family == ProductFamily.TourWireless4Instrument || family == ProductFamily.TourWireless4PDIInstrument ||
				family == ProductFamily.GorillaEntryLevelPDIInstrument;
		}

		/// <summary>
		/// Three members. GorillaLowEndPDIInstrument likewise also belongs to the Gorilla set.
		/// </summary>
		public static bool IsTourWireless6ProductFamily(this ProductFamily family)
		{
			return family == ProductFamily.TourWireless6Instrument || family == ProductFamily.TourWireless6PDIInstrument ||
				family == ProductFamily.GorillaLowEndPDIInstrument;
		}

		/// <summary>
		/// Gives the same result as IsTourWireless4ProductFamily || IsTourWireless6ProductFamily,
		/// written out as six comparisons. The three lists must stay aligned when one changes.
		/// </summary>
		public static bool IsTourWirelessProductFamily(this ProductFamily family)
		{
			return family == ProductFamily.TourWireless4Instrument || family == ProductFamily.TourWireless4PDIInstrument ||
				family == ProductFamily.TourWireless6Instrument || family == ProductFamily.TourWireless6PDIInstrument ||
				family == ProductFamily.GorillaEntryLevelPDIInstrument || family == ProductFamily.GorillaLowEndPDIInstrument;
		}

		/// <summary>
		/// Four members, A to D. None appears in any group check, so GetProductFamilyGroup reports
		/// them as Destiny and ToFirmware as Tesla.
		/// </summary>
		public static bool IsIgniteWirelessProductFamily(this ProductFamily family)
		{
			return family == ProductFamily.IgniteWirelessA ||
				family == ProductFamily.IgniteWirelessB ||
				family == ProductFamily.IgniteWirelessC ||
				family == ProductFamily.IgniteWirelessD;
		}

		/// <summary>
		/// Ten members: channel sizes 16, 12, 8, 6 and 4, each as a plain and a PDI instrument.
		/// </summary>
		public static bool IsOpalOneProductFamily(this ProductFamily family)
		{
			return family == ProductFamily.Opal16Instrument || family == ProductFamily.Opal12Instrument ||
					family == ProductFamily.Opal8Instrument || family == ProductFamily.Opal6Instrument ||
					family == ProductFamily.Opal4Instrument || family == ProductFamily.Opal16PDIInstrument ||
					family == ProductFamily.Opal12PDIInstrument || family == ProductFamily.Opal8PDIInstrument ||
					family == ProductFamily.Opal6PDIInstrument || family == ProductFamily.Opal4PDIInstrument;
		}

		/// <summary>
		/// The OpalTwo counterparts of the same ten sizes, sharing no member with
		/// IsOpalOneProductFamily.
		/// </summary>
		public static bool IsOpalTwoProductFamily(this ProductFamily family)
		{
			return family == ProductFamily.OpalTwo16Instrument || family == ProductFamily.OpalTwo12Instrument ||
					family == ProductFamily.OpalTwo8Instrument || family == ProductFamily.OpalTwo6Instrument ||
					family == ProductFamily.OpalTwo4Instrument || family == ProductFamily.OpalTwo16PDIInstrument ||
					family == ProductFamily.OpalTwo12PDIInstrument || family == ProductFamily.OpalTwo8PDIInstrument ||
					family == ProductFamily.OpalTwo6PDIInstrument || family == ProductFamily.OpalTwo4PDIInstrument;
		}

		/// <summary>
		/// Returns exactly IsOpalOneProductFamily, so OpalTwo families give false here even though
		/// the Opal group includes them.
		/// </summary>
		public static bool IsOpalProductFamily(this ProductFamily family)
		{
			return family.IsOpalOneProductFamily();
		}

		/// <summary>
		/// The single MaxumFlagship family counts as this group, and also as Opal and Galteto.
		/// </summary>
		public static bool IsOtotronixProductFamily(this ProductFamily family)
		{
			return family == ProductFamily.MaxumFlagshipInstrument;
		}

		/// <summary>
		/// Five PDI tiers, Flagship to LowEnd. The EntryLevel and LowEnd members are also Tour
		/// Wireless. The Flagship, HighEnd and MidLevel members appear in the NX-or-newer 16, 12
		/// and 8 size checks in that order.
		/// </summary>
		public static bool IsGorillaProductFamily(this ProductFamily family)
		{
			return family == ProductFamily.GorillaFlagshipPDIInstrument ||
					family == ProductFamily.GorillaHighEndPDIInstrument ||
					family == ProductFamily.GorillaMidLevelPDIInstrument ||
					family == ProductFamily.GorillaEntryLevelPDIInstrument ||
					family == ProductFamily.GorillaLowEndPDIInstrument;
		}

		/// <summary>
		/// Only three PDI tiers, Flagship to MidLevel, which map to the 16, 12 and 8 size checks in
		/// that order.
		/// </summary>
		public static bool IsHydraProductFamily(this ProductFamily family)
		{
			return family == ProductFamily.HydraFlagshipPDIInstrument || family == ProductFamily.HydraHighEndPDIInstrument ||
					family == ProductFamily.HydraMidLevelPDIInstrument;
		}

		/// <summary>
		/// Five tiers, Flagship to LowEnd, in the Opal group and Galteto.
		/// </summary>
		public static bool IsImpalaProductFamily(this ProductFamily family)
		{
			return family == ProductFamily.ImpalaFlagshipInstrument || family == ProductFamily.ImpalaHighEndInstrument ||
					family == ProductFamily.ImpalaMidLevelInstrument || family == ProductFamily.ImpalaEntryLevelInstrument ||
					family == ProductFamily.ImpalaLowEndInstrument;
		}

		/// <summary>
		/// Five tiers, in the Topaz group and Galteto.
		/// </summary>
		public static bool IsIbexProductFamily(this ProductFamily family)
		{
			return family == ProductFamily.IbexFlagshipInstrument || family == ProductFamily.IbexHighEndInstrument ||
					family == ProductFamily.IbexMidLevelInstrument || family == ProductFamily.IbexLowEndInstrument ||
					family == ProductFamily.IbexEntryLevelInstrument;
		}

		/// <summary>
		/// Five tiers, kept apart from the plain Ibex set; also in the Topaz group and Galteto.
		/// </summary>
		public static bool IsIbexMandarinProductFamily(this ProductFamily family)
		{
			return family == ProductFamily.IbexMandarinFlagshipInstrument || family == ProductFamily.IbexMandarinHighEndInstrument ||
					family == ProductFamily.IbexMandarinMidLevelInstrument || family == ProductFamily.IbexMandarinLowEndInstrument ||
					family == ProductFamily.IbexMandarinEntryLevelInstrument;
		}

		/// <summary>
		/// Five tiers, in the Opal group and Galteto.
		/// </summary>
		public static bool IsIndriProductFamily(this ProductFamily family)
		{
			return family == ProductFamily.IndriFlagshipInstrument || family == ProductFamily.IndriHighEndInstrument ||
					family == ProductFamily.IndriMidLevelInstrument || family == ProductFamily.IndriEntryLevelInstrument ||
					family == ProductFamily.IndriLowEndInstrument;
		}

		/// <summary>
		/// Five tiers. The Opal group reaches these only through IsInchwormOrLeechProductFamily.
		/// </summary>
		public static bool IsInchwormProductFamily(this ProductFamily family)
		{
			return family == ProductFamily.InchwormFlagshipInstrument || family == ProductFamily.InchwormHighEndInstrument ||
					family == ProductFamily.InchwormMidLevelInstrument || family == ProductFamily.InchwormEntryLevelInstrument ||
					family == ProductFamily.InchwormLowEndInstrument;
		}

		/// <summary>
		/// Union of the five Inchworm tiers and the single Leech member, six families in all. The
		/// Opal group uses this union, while IsGalteto calls the two predicates separately.
		/// </summary>
		public static bool IsInchwormOrLeechProductFamily(this ProductFamily family)
		{
			return IsInchwormProductFamily(family) || IsLeechProductFamily(family);
		}

		/// <summary>
		/// Five tiers, whose enum names carry no Instrument suffix, unlike the sets above; in the
		/// Topaz group and Galteto.
		/// </summary>
		public static bool IsJaguarProductFamily(this ProductFamily family)
		{
			return family == ProductFamily.JaguarFlagship || family == ProductFamily.JaguarHighEnd ||
					family == ProductFamily.JaguarMidLevel || family == ProductFamily.JaguarEntryLevel ||
					family == ProductFamily.JaguarLowEnd;
		}

		/// <summary>
		/// Five tiers, in the Opal group but outside IsGalteto, so ToFirmware gives Roxo.
		/// </summary>
		public static bool IsKoalaProductFamily(this ProductFamily family)
		{
			return family == ProductFamily.KoalaFlagship || family == ProductFamily.KoalaHighEnd ||
					family == ProductFamily.KoalaMidLevel || family == ProductFamily.KoalaEntryLevel ||
					family == ProductFamily.KoalaLowEnd;
		}

		/// <summary>
		/// Five tiers, in the Topaz group but outside IsGalteto, so ToFirmware gives Roxo.
		/// </summary>
		public static bool IsKuduProductFamily(this ProductFamily family)
		{
			return family == ProductFamily.KuduFlagship || family == ProductFamily.KuduHighEnd ||
					family == ProductFamily.KuduMidLevel || family == ProductFamily.KuduEntryLevel ||
					family == ProductFamily.KuduLowEnd;
		}

		/// <summary>
		/// Only the HighEnd member makes up this set.
		/// </summary>
		public static bool IsLeechProductFamily(this ProductFamily family)
		{
			return family == ProductFamily.LeechHighEnd;
		}

		/// <summary>
		/// Flagship to LowEnd, in the Topaz group but outside IsGalteto, so ToFirmware gives Roxo.
		/// </summary>
		public static bool IsLionProductFamily(this ProductFamily family)
		{
			return family == ProductFamily.LionFlagship || family == ProductFamily.LionHighEnd ||
					family == ProductFamily.LionMidLevel || family == ProductFamily.LionEntryLevel ||
					family == ProductFamily.LionLowEnd || family == ProductFamily.LionLowEnd;
		}

		/// <summary>
		/// Five tiers, in the Topaz group and Galteto.
		/// </summary>
		public static bool IsLynxProductFamily(this ProductFamily family)
		{
			return family == ProductFamily.LynxFlagship || family == ProductFamily.LynxHighEnd ||
					family == ProductFamily.LynxMidLevel || family == ProductFamily.LynxEntryLevel ||
					family == ProductFamily.LynxLowEnd;
		}

		/// <summary>
		/// Five tiers. None of the group checks uses this predicate, so these families fall to the
		/// Destiny default in GetProductFamilyGroup.
		/// </summary>
		public static bool IsNightHawkProductFamily(this ProductFamily family)
		{
			return family == ProductFamily.NightHawkFlagship || family == ProductFamily.NightHawkHighEnd ||
					family == ProductFamily.NightHawkMidLevel || family == ProductFamily.NightHawkEntryLevel ||
					family == ProductFamily.NightHawkLowEnd;
		}

		/// <summary>
		/// Five tiers; like NightHawk, outside every group check.
		/// </summary>
		public static bool IsNarwhalProductFamily(this ProductFamily family)
		{
			return family == ProductFamily.NarwhalFlagship || family == ProductFamily.NarwhalHighEnd ||
					family == ProductFamily.NarwhalMidLevel || family == ProductFamily.NarwhalEntryLevel ||
					family == ProductFamily.NarwhalLowEnd;
		}

		/// <summary>
		/// Five tiers; like NightHawk, outside every group check.
		/// </summary>
		public static bool IsPigProductFamily(this ProductFamily family)
		{
			return family == ProductFamily.PigFlagship || family == ProductFamily.PigHighEnd ||
					family == ProductFamily.PigMidLevel || family == ProductFamily.PigEntryLevel ||
					family == ProductFamily.PigLowEnd;
		}

		/// <summary>
		/// Five tiers; like NightHawk, outside every group check.
		/// </summary>
		public static bool IsPandaProductFamily(this ProductFamily family)
		{
			return family == ProductFamily.PandaFlagship || family == ProductFamily.PandaHighEnd ||
					family == ProductFamily.PandaMidLevel || family == ProductFamily.PandaEntryLevel ||
					family == ProductFamily.PandaLowEnd;
		}

		/// <summary>
		/// Five tiers; like NightHawk, outside every group check.
		/// </summary>
		public static bool IsPantherProductFamily(this ProductFamily family)
		{
			return family == ProductFamily.PantherFlagship || family == ProductFamily.PantherHighEnd ||
					family == ProductFamily.PantherMidLevel || family == ProductFamily.PantherEntryLevel ||
					family == ProductFamily.PantherLowEnd;
		}

		/// <summary>
		/// Five tiers; like NightHawk, outside every group check.
		/// </summary>
		public static bool IsPenguinProductFamily(this ProductFamily family)
		{
			return family == ProductFamily.PenguinFlagship || family == ProductFamily.PenguinHighEnd ||
					family == ProductFamily.PenguinMidLevel || family == ProductFamily.PenguinEntryLevel ||
					family == ProductFamily.PenguinLowEnd;
		}

		/// <summary>
		/// Ten members, sizes 16 to 4 in plain and PDI form. Their 16, 12 and 8 members are in the
		/// plain IsTopazBased checks but not in the NX-or-newer checks.
		/// </summary>
		public static bool IsTopazOneProductFamily(this ProductFamily family)
		{
			return family == ProductFamily.Topaz16Instrument || family == ProductFamily.Topaz12Instrument ||
					family == ProductFamily.Topaz8Instrument || family == ProductFamily.Topaz6Instrument ||
					family == ProductFamily.Topaz4Instrument || family == ProductFamily.Topaz16PDIInstrument ||
					family == ProductFamily.Topaz12PDIInstrument || family == ProductFamily.Topaz8PDIInstrument ||
					family == ProductFamily.Topaz6PDIInstrument || family == ProductFamily.Topaz4PDIInstrument;
		}

		/// <summary>
		/// Six members: NX sizes 16, 12 and 8 only, plain and PDI. No 6 or 4 NX family is in this
		/// set.
		/// </summary>
		public static bool IsTopazTwoProductFamily(this ProductFamily family)
		{
			return family == ProductFamily.Topaz16NXInstrument || family == ProductFamily.Topaz12NXInstrument ||
					family == ProductFamily.Topaz8NXInstrument || family == ProductFamily.Topaz16NXPDIInstrument ||
					family == ProductFamily.Topaz12NXPDIInstrument || family == ProductFamily.Topaz8NXPDIInstrument;
		}

		/// <summary>
		/// Ten members, in the same size and PDI pattern as the Topaz one set.
		/// </summary>
		public static bool IsTopazThreeProductFamily(this ProductFamily family)
		{
			return family == ProductFamily.TopazThree16Instrument || family == ProductFamily.TopazThree12Instrument ||
					family == ProductFamily.TopazThree8Instrument || family == ProductFamily.TopazThree6Instrument ||
					family == ProductFamily.TopazThree4Instrument || family == ProductFamily.TopazThree16PDIInstrument ||
					family == ProductFamily.TopazThree12PDIInstrument || family == ProductFamily.TopazThree8PDIInstrument ||
					family == ProductFamily.TopazThree6PDIInstrument || family == ProductFamily.TopazThree4PDIInstrument;
		}

		/// <summary>
		/// Four PDI tiers, HighEnd to LowEnd, with no Flagship. Only the HighEnd member appears in
		/// a size check, the two 12-size ones.
		/// </summary>
		public static bool IsGeckoProductFamily(this ProductFamily family)
		{
			return family == ProductFamily.GeckoHighEndPDIInstrument || family == ProductFamily.GeckoMidLevelPDIInstrument ||
					family == ProductFamily.GeckoEntryLevelPDIInstrument || family == ProductFamily.GeckoLowEndPDIInstrument;
		}

		/// <summary>
		/// Ten members, sizes 16 to 4 in plain and PDI form.
		/// </summary>
		public static bool IsTopazFourProductFamily(this ProductFamily family)
		{
			return family == ProductFamily.TopazFour16Instrument || family == ProductFamily.TopazFour12Instrument ||
					family == ProductFamily.TopazFour8Instrument || family == ProductFamily.TopazFour6Instrument ||
					family == ProductFamily.TopazFour4Instrument || family == ProductFamily.TopazFour16PDIInstrument ||
					family == ProductFamily.TopazFour12PDIInstrument || family == ProductFamily.TopazFour8PDIInstrument ||
					family == ProductFamily.TopazFour6PDIInstrument || family == ProductFamily.TopazFour4PDIInstrument;
		}

		/// <summary>
		/// Ten members in the same pattern; none of them appears in any IsTopazBased size check.
		/// </summary>
		public static bool IsTopazFourMandarinProductFamily(this ProductFamily family)
		{
			return family == ProductFamily.TopazFourMandarin16Instrument || family == ProductFamily.TopazFourMandarin12Instrument ||
					family == ProductFamily.TopazFourMandarin8Instrument || family == ProductFamily.TopazFourMandarin6Instrument ||
					family == ProductFamily.TopazFourMandarin4Instrument || family == ProductFamily.TopazFourMandarin16PDIInstrument ||
					family == ProductFamily.TopazFourMandarin12PDIInstrument || family == ProductFamily.TopazFourMandarin8PDIInstrument ||
					family == ProductFamily.TopazFourMandarin6PDIInstrument || family == ProductFamily.TopazFourMandarin4PDIInstrument;
		}

		/// <summary>
		/// Union of the two sets above, twenty families in all.
		/// </summary>
		public static bool IsTopazFourOrHawkProductFamily(this ProductFamily family)
		{
			return family.IsTopazFourProductFamily() || family.IsTopazFourMandarinProductFamily();
		}

		/// <summary>
		/// Thirteen members: the 16 size of Topaz, Opal, Topaz NX, OpalTwo, TopazFour and
		/// TopazThree, each plain and PDI, plus HydraFlagshipPDIInstrument.
		/// GorillaFlagshipPDIInstrument is not included here, though the NX-or-newer 16 check has
		/// it.
		/// </summary>
		public static bool IsTopazBased16Instrument(this ProductFamily family)
		{
			switch (family)
			{
				case ProductFamily.Topaz16Instrument:
				case ProductFamily.Topaz16PDIInstrument:
				case ProductFamily.Opal16Instrument:
				case ProductFamily.Opal16PDIInstrument:
				case ProductFamily.Topaz16NXInstrument:
				case ProductFamily.Topaz16NXPDIInstrument:
				case ProductFamily.HydraFlagshipPDIInstrument:
				case ProductFamily.OpalTwo16Instrument:
				case ProductFamily.OpalTwo16PDIInstrument:
				case ProductFamily.TopazFour16Instrument:
				case ProductFamily.TopazFour16PDIInstrument:
				case ProductFamily.TopazThree16Instrument:
				case ProductFamily.TopazThree16PDIInstrument:
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// Fourteen members: the 12 size across the same six lines, plus GeckoHighEndPDIInstrument
		/// and HydraHighEndPDIInstrument.
		/// </summary>
		public static bool IsTopazBased12Instrument(this ProductFamily family)
		{
			switch (family)
			{
				case ProductFamily.Topaz12Instrument:
				case ProductFamily.Topaz12PDIInstrument:
				case ProductFamily.Opal12Instrument:
				case ProductFamily.Opal12PDIInstrument:
				case ProductFamily.Topaz12NXInstrument:
				case ProductFamily.Topaz12NXPDIInstrument:
				case ProductFamily.GeckoHighEndPDIInstrument:
				case ProductFamily.HydraHighEndPDIInstrument:
				case ProductFamily.OpalTwo12Instrument:
				case ProductFamily.OpalTwo12PDIInstrument:
				case ProductFamily.TopazFour12Instrument:
				case ProductFamily.TopazFour12PDIInstrument:
				case ProductFamily.TopazThree12Instrument:
				case ProductFamily.TopazThree12PDIInstrument:
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// Thirteen members: the 8 size across the same six lines, plus HydraMidLevelPDIInstrument.
		/// No Gecko member is included.
		/// </summary>
		public static bool IsTopazBased8Instrument(this ProductFamily family)
		{
			switch (family)
			{
				case ProductFamily.Topaz8Instrument:
				case ProductFamily.Topaz8PDIInstrument:
				case ProductFamily.Opal8Instrument:
				case ProductFamily.Opal8PDIInstrument:
				case ProductFamily.Topaz8NXInstrument:
				case ProductFamily.Topaz8NXPDIInstrument:
				case ProductFamily.HydraMidLevelPDIInstrument:
				case ProductFamily.OpalTwo8Instrument:
				case ProductFamily.OpalTwo8PDIInstrument:
				case ProductFamily.TopazFour8Instrument:
				case ProductFamily.TopazFour8PDIInstrument:
				case ProductFamily.TopazThree8Instrument:
				case ProductFamily.TopazThree8PDIInstrument:
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// Ten members: size 6 of Topaz, Opal, OpalTwo, TopazFour and TopazThree, plain and PDI. No
		/// NX, Hydra or Gecko member has this size.
		/// </summary>
		public static bool IsTopazBased6Instrument(this ProductFamily family)
		{
			switch (family)
			{
				case ProductFamily.Topaz6Instrument:
				case ProductFamily.Topaz6PDIInstrument:
				case ProductFamily.Opal6Instrument:
				case ProductFamily.Opal6PDIInstrument:
				case ProductFamily.OpalTwo6Instrument:
				case ProductFamily.OpalTwo6PDIInstrument:
				case ProductFamily.TopazFour6Instrument:
				case ProductFamily.TopazFour6PDIInstrument:
				case ProductFamily.TopazThree6Instrument:
				case ProductFamily.TopazThree6PDIInstrument:
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// Ten members in the same pattern for size 4. The TopazGo and TopazPlay 4 families are
		/// checked separately by IsTopazOnlyBased4Instrument.
		/// </summary>
		public static bool IsTopazBased4Instrument(this ProductFamily family)
		{
			switch (family)
			{
				case ProductFamily.Topaz4Instrument:
				case ProductFamily.Topaz4PDIInstrument:
				case ProductFamily.Opal4Instrument:
				case ProductFamily.Opal4PDIInstrument:
				case ProductFamily.OpalTwo4Instrument:
				case ProductFamily.OpalTwo4PDIInstrument:
				case ProductFamily.TopazFour4Instrument:
				case ProductFamily.TopazFour4PDIInstrument:
				case ProductFamily.TopazThree4Instrument:
				case ProductFamily.TopazThree4PDIInstrument:
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// Twelve members: the 16 check without the Topaz16 pair, plus
		/// GorillaFlagshipPDIInstrument. So Topaz16Instrument is true for IsTopazBased16Instrument
		/// but false here.
		/// </summary>
		public static bool IsTopazBased16NXInstrumentOrNewer16(this ProductFamily family)
		{
			switch (family)
			{
				case ProductFamily.Opal16Instrument:
				case ProductFamily.Opal16PDIInstrument:
				case ProductFamily.Topaz16NXInstrument:
				case ProductFamily.Topaz16NXPDIInstrument:
				case ProductFamily.HydraFlagshipPDIInstrument:
				case ProductFamily.OpalTwo16Instrument:
				case ProductFamily.OpalTwo16PDIInstrument:
				case ProductFamily.TopazFour16Instrument:
				case ProductFamily.TopazFour16PDIInstrument:
				case ProductFamily.TopazThree16Instrument:
				case ProductFamily.TopazThree16PDIInstrument:
				case ProductFamily.GorillaFlagshipPDIInstrument:
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// Thirteen members: the 12 check without Topaz12 and Topaz12PDI, plus
		/// GorillaHighEndPDIInstrument.
		/// </summary>
		public static bool IsTopazBased12NXInstrumentOrNewer12(this ProductFamily family)
		{
			switch (family)
			{
				case ProductFamily.Opal12Instrument:
				case ProductFamily.Opal12PDIInstrument:
				case ProductFamily.Topaz12NXInstrument:
				case ProductFamily.Topaz12NXPDIInstrument:
				case ProductFamily.GeckoHighEndPDIInstrument:
				case ProductFamily.HydraHighEndPDIInstrument:
				case ProductFamily.OpalTwo12Instrument:
				case ProductFamily.OpalTwo12PDIInstrument:
				case ProductFamily.TopazFour12Instrument:
				case ProductFamily.TopazFour12PDIInstrument:
				case ProductFamily.TopazThree12Instrument:
				case ProductFamily.TopazThree12PDIInstrument:
				case ProductFamily.GorillaHighEndPDIInstrument:
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// Twelve members: the 8 check without Topaz8 and Topaz8PDI, plus
		/// GorillaMidLevelPDIInstrument.
		/// </summary>
		public static bool IsTopazBased8NXInstrumentOrNewer8(this ProductFamily family)
		{
			switch (family)
			{
				case ProductFamily.Opal8Instrument:
				case ProductFamily.Opal8PDIInstrument:
				case ProductFamily.Topaz8NXInstrument:
				case ProductFamily.Topaz8NXPDIInstrument:
				case ProductFamily.HydraMidLevelPDIInstrument:
				case ProductFamily.OpalTwo8Instrument:
				case ProductFamily.OpalTwo8PDIInstrument:
				case ProductFamily.TopazFour8Instrument:
				case ProductFamily.TopazFour8PDIInstrument:
				case ProductFamily.TopazThree8Instrument:
				case ProductFamily.TopazThree8PDIInstrument:
				case ProductFamily.GorillaMidLevelPDIInstrument:
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// Six members: TopazGo, TopazGoWireless and TopazPlay 4, each in plain and PDI form. They
		/// share no member with IsTopazBased4Instrument and are outside every group check, so
		/// GetProductFamilyGroup calls them Destiny.
		/// </summary>
		public static bool IsTopazOnlyBased4Instrument(this ProductFamily family)
		{
			return family == ProductFamily.TopazGo4Instrument || family == ProductFamily.TopazGo4PDIInstrument ||
				family == ProductFamily.TopazGoWireless4Instrument || family == ProductFamily.TopazGoWireless4PDIInstrument ||
				family == ProductFamily.TopazPlay4Instrument || family == ProductFamily.TopazPlay4PDIInstrument;
		}
	}
}
