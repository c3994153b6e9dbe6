namespace PRINOZO.TeldeLia.DataAccess.SQLite
{
    using PRINOZO.Common.ComponentFramework;
    using PRINOZO.Common.ComponentFramework.Data;
    using PRINOZO.Common.ComponentFramework.Utils;
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.TeldeLia.Definition.ProductStructures;
    using System;
    using System.Collections.Generic;
	using System.Data;
	using System.Linq;

    public class ManufacturingVariationDataProvider : MelverexParameterValuesSQLiteDataProviderBase, IManufacturingVariationDataProvider
    {
		[NeedsDependency]
		private readonly IMelverexParameterValuesSQLiteConnectionProvider _connectionProvider;

		[NeedsDependency]
		private readonly IApplicationCache _applicationCache;

		#region Connection provider handling

		// Handles connections to the data store.
		protected override IMelverexParameterValuesSQLiteConnectionProvider ParameterValuesConnectionProvider
		{
			get { return _connectionProvider; }
		}

		#endregion Connection provider handling

		public IReadOnlyList<int> GetValidManufacturingVariationPackages(IHearingAidConfiguration hearingAidConfiguration)
		{
			const string cacheGroup = "Variation-GetValidManufacturingVariationPackages";
			// Results are cached per configuration instance, so repeated calls with an equal
			// configuration key skip the query.
			IConcurrentCache<IHearingAidConfiguration, IReadOnlyList<int>> cache = _applicationCache.GetCache<IHearingAidConfiguration, IReadOnlyList<int>>(cacheGroup);

			try
			{
				return cache.AddOrGetExisting(hearingAidConfiguration, () => GetValidManufacturingVariationPackages_Private(hearingAidConfiguration));
			}
			catch (Exception e)
			{
				// Wrapping keeps the configuration in the message so a failing query can be traced
				// to its input.
				throw new DataException(FormattableString.Invariant($"Error in GetValidManufacturingVariationPackages query for hearing aid configuration:{Environment.NewLine}{hearingAidConfiguration}"), e);
			}
		}

		private IReadOnlyList<int> GetValidManufacturingVariationPackages_Private(IHearingAidConfiguration hearingAidConfiguration)
		{
			ICollection<VariationQuery_InternalResult> results = ExecuteQuery<VariationQuery_InternalResult>(
				@"
				SELECT MANUFACTURING_VARIATION_PACKAGE.AID_STORAGE_MANUFACTURING_VARIATION_PACKAGE_ID AS ManufacturingVariationPackageId
				FROM DYNAMIC_HEARING_AID_CONFIGURATION
					INNER JOIN HEARING_AID_CONFIGURATION ON DYNAMIC_HEARING_AID_CONFIGURATION.HEARING_AID_CONFIGURATION_ID = HEARING_AID_CONFIGURATION.ID
					INNER JOIN HEARING_AID_DESIGN_CONFIGURATION ON HEARING_AID_CONFIGURATION.HEARING_AID_DESIGN_CONFIGURATION_ID = HEARING_AID_DESIGN_CONFIGURATION.ID
					INNER JOIN HEARING_AID_DESIGN_HARDWARE_PARAMETER_SET_STYLE ON HEARING_AID_DESIGN_CONFIGURATION.HEARING_AID_DESIGN_ID = HEARING_AID_DESIGN_HARDWARE_PARAMETER_SET_STYLE.HEARING_AID_DESIGN_ID 
																AND DYNAMIC_HEARING_AID_CONFIGURATION.HEARING_AID_DESIGN_HARDWARE_PARAMETER_SET_STYLE_ID = HEARING_AID_DESIGN_HARDWARE_PARAMETER_SET_STYLE.ID
					INNER JOIN HARDWARE_PARAMETER_SET_STYLE ON HEARING_AID_DESIGN_HARDWARE_PARAMETER_SET_STYLE.HARDWARE_PARAMETER_SET_STYLE_ID = HARDWARE_PARAMETER_SET_STYLE.ID
					INNER JOIN MANUFACTURING_VARIATION_PACKAGE ON DYNAMIC_HEARING_AID_CONFIGURATION.MANUFACTURING_VARIATION_PACKAGE_ID = MANUFACTURING_VARIATION_PACKAGE.ID
				WHERE HEARING_AID_CONFIGURATION.AID_STORAGE_HEARING_AID_CONFIGURATION_ID = ?
				  AND EAR_SIDE_ID = ?
				  AND CROS_DEVICE_TYPE_ID = ?
				  AND HARDWARE_PARAMETER_SET_STYLE.NAME = ? 
			",
			hearingAidConfiguration.HearingAidConfigurationId,
			(int)hearingAidConfiguration.Side,
			(int)hearingAidConfiguration.CrosDeviceType + 1,   // The DB is 1-indexed, while the stored values in the configuration are 0-indexed
			hearingAidConfiguration.HardwareParameterSetStyle
			);

			// Rows come back one per matching package, so the list may be empty but never null; a
			// null query result also maps to an empty list.
			return results?.Select(x => x.ManufacturingVariationPackageId).ToList() ?? new List<int>();
		}

		public int CheckForManufacturingVariationPackageUpgrade(IHearingAidConfiguration hearingAidConfiguration, int currentManufacturingVariationPackageId)
		{
			const string cacheGroup = "Variation-CheckForManufacturingVariationPackageUpgrade";
			// The key pairs the configuration with the current package id, because the upgrade
			// choice depends on both.
			IConcurrentCache<Tuple<IHearingAidConfiguration, int>, int> cache = _applicationCache.GetCache<Tuple<IHearingAidConfiguration, int>, int>(cacheGroup);

			try
			{
				// The result, or the thrown exception, comes from the private method; each
				// distinct key is computed at most once per cache as far as AddOrGetExisting
				// stores it.
				return cache.AddOrGetExisting(Tuple.Create(hearingAidConfiguration, currentManufacturingVariationPackageId), () => CheckForManufacturingVariationPackageUpgrade_Private(hearingAidConfiguration, currentManufacturingVariationPackageId));
			}
			catch (Exception e)
			{
				throw new DataException(FormattableString.Invariant($"Error in GetValidManufacturingVariationPackages query for hearing aid configuration:{Environment.NewLine}{hearingAidConfiguration}"), e);
			}
		}

		private int CheckForManufacturingVariationPackageUpgrade_Private(IHearingAidConfiguration hearingAidConfiguration, int currentManufacturingVariationPackageId)
		{
			ICollection<VariationQuery_InternalResult> validVariations = FetchVariationDetailsForHearingConfiguration(hearingAidConfiguration);

			// If there are no valid variations for this configuration, then there's nothing to upgrade to
			if (validVariations == null || validVariations.Count == 0)
			{
				// 0 means no package: GetManufacturingVariationDetails also treats id 0 as having
				// no variations.
				return 0;
			}

			IReadOnlyList<IManufacturingVariationDataProvider.ManufacturingVariationRecord> currentVariationDetails = GetManufacturingVariationDetails(currentManufacturingVariationPackageId);

			List<int> packageIds = new List<int>();

			// For each valid package, check whether it has every variation the current package has (by variation name and category, which should be unique). If so, then this package is a candidate for replacing the existing package.
			// The list of valid packages is expected to be relatively small, so just using LINQ is probably fine.
			foreach (int packageId in validVariations.Select(v => v.ManufacturingVariationPackageId).Distinct())
			{
				List<VariationQuery_InternalResult> validVariationsForPackage = validVariations.Where(x => x.ManufacturingVariationPackageId == packageId).ToList();

				// A package qualifies when every variation of the current package appears in it
				// with the same name and category. If the current package has no variations (id 0
				// or unknown), All is true for every package, so every valid package becomes a
				// candidate.
				bool allVariationsExistInCurrentPackage = currentVariationDetails.All(x => validVariationsForPackage.Any(y => x.VariationName == y.VariationName && x.Category == y.Category));

				if (allVariationsExistInCurrentPackage)
				{
					// If this package includes all of the variations as the current config, add it as a candidate
					packageIds.Add(packageId);
				}
			}

			// If there's only 1 suitable package ID to upgrade to, then use it
			if (packageIds.Count == 1)
			{
				return packageIds[0];
			}

			#region Use Case 3, with upgrade business logic

			// Only the current package's categories count here; a candidate's extra categories are
			// what need a default below.
			HashSet<string> allVariationCategories = currentVariationDetails.Select(x => x.Category).Distinct().ToHashSet();  // Get all the unique categories in the variations currently in the aid

			// Iterate over each package ID
			foreach (int packageId in packageIds)
			{
				List<string> validPackageVariationCategories = validVariations.Where(v => v.ManufacturingVariationPackageId == packageId).Select(x => x.Category).ToList();
				// Categories the candidate adds beyond the current package. For example, if the
				// current package has {Programmable} and the candidate has {Programmable, DHAC
				// Type}, the missing set is {DHAC Type}.
				IEnumerable<string> missingCategories = validPackageVariationCategories.Except(allVariationCategories).ToList();  // Get all the categories in this package that are not among the categories of the aids current variations

				// Accept the candidate only if each added category is filled by a variation marked
				// USE_ON_EXISTING_DHACS, so the upgrade picks nothing the device was not already
				// built with. An empty missing set passes too, so the first candidate in order
				// wins when none adds a category.
				bool coversAllCategories = missingCategories.All(x => validVariations.Any(y => y.ManufacturingVariationPackageId == packageId && y.Category == x && y.VariationIsDefaultForCategory));
				// If this package contains a default for every such category, then use it

				if (coversAllCategories)
				{
					return packageId;
				}
			}

			#endregion Use Case 3, with upgrade business logic

			// Not sure how we could get to this point in the code, so this exception is just to catch it if it happens.(CC rule 2 - provide rigorous error checking to ensure the calling function doesn't get a bad value)
			throw new DataException($"No valid ManufacturingVariationPackage found for aid with ManufacturingVariationPackageId {currentManufacturingVariationPackageId}.  Current valid choices are {string.Join(",", validVariations.Select(v => v.ManufacturingVariationPackageId).Distinct())}");
		}

		public int GetManufacturingVariationPackageIdFromPartNumbers(IHearingAidConfiguration hearingAidConfiguration, IEnumerable<string> partNumbers)
		{
			// 0 stands for no package when no part numbers are given.
			if (partNumbers == null || partNumbers.Count() == 0)
			{
				return 0;
			}

			ICollection<VariationQuery_InternalResult> validVariations = FetchVariationDetailsForHearingConfiguration(hearingAidConfiguration);

			// An empty result gives no packages, so the loops below also end with 0.
			if (validVariations == null)
			{
				return 0;
			}

			// Convert to a hash set for better comparison performance
			HashSet<string> partNumbersHashSet = new HashSet<string>(partNumbers);

			// Trim partNumbers list, in case there are some whitespace issues (this shouldn't be needed, but there is the possibility that the Zenrovio part numbers configuration tool generates ".pey" files with leading or trailing whitespace)
			partNumbersHashSet = new HashSet<string>(partNumbersHashSet.Select(x => x.Trim()));

			// A manufacturing variation package can have many manufacturing variations, and each manufacturing variation can have many part numbers.  This means that there could be more than 1 manufacturing variation per category with the part numbers we passed in (e.g. we passed in 2 different programmables, 3 different DHAC devices, etc).
			// Example:
			// We have 2 Manufacturing Variation Packages - a Package1(Programmable - ITE) which is programmable styled (variation category "Programmable") with a  DHAC of device D (variation category "DHAC Type"), and a Package2 (Programmable - ITE - T) which is programmable-T styled (variation category "Programmable") with a DHAC of device D (variation category "DHAC Type"). 
			// Both Manufacturing Variation Packages share the same DHAC, so they share the same manufacturing variation under the "DHAC Type" category.
			// That means that for a given part number, we could have up to 2 matches -- one for the "Programmable" category and one for the "DHAC Type" category.  We could thus have 2 plausible results.
			// However, due to the fact that we create a dynamic hearing aid configuration, a specific combination of hardware parameter set style (e.g. "Programmable") and DHAC parameter set style (e.g. "FO-T-T FO-Y-T Open Speaker") has a unique manufacturing variation package assigned to it.  The hearing aid config here will only be associated with one dynamic hearing aid configuration.  That means that the query here will only return 1 row, and thus will select the manufacturing variation package we need to set.

			foreach (string category in validVariations.Select(x => x.Category).Distinct())
			{
				List<VariationQuery_InternalResult> matchingVariationInCategory = validVariations
					.Where(x => x.Category == category)
					.Where(x => x.PartNumbers.Split(',').Any(y => partNumbersHashSet.Contains(y.Trim())))
					.ToList();

				// Verify that there's only one variation for this category
				if (matchingVariationInCategory.Count > 1)
				{
					string matchingVariationNames = string.Join(", ", matchingVariationInCategory.Select(x => x.VariationName));
					throw new DataException($"Multiple ManufacturingVariations match the PartNumbers passed in for Category {category}.  Matches are: {matchingVariationNames}");
				}
			}

			// Group the ManufacturingVariation's by their package ID, and count the number of matches in each group.  Pick the package that matches the most
			int bestPackageIdMatchLevel = 0;
			int bestPackageId = 0;
			foreach (int packageId in validVariations.Select(x => x.ManufacturingVariationPackageId).Distinct())
			{
				// Counts the variations in this package that share at least one part number with
				// the input. For example, Programmable and DHAC Type both matching gives 2.
				int matchCount = validVariations.Where(x => x.ManufacturingVariationPackageId == packageId).Where(x => x.PartNumbers.Split(',').Any(y => partNumbersHashSet.Contains(y.Trim()))).Count();
				// Strict greater-than keeps the first package found on a tie, and a package with
				// no matches never replaces the initial 0.
				if (matchCount > bestPackageIdMatchLevel)
				{
					bestPackageIdMatchLevel = matchCount;
					bestPackageId = packageId;
				}
			}

			// 0 when no variation matches any part number.
			return bestPackageId;
		}

		/// <summary>
		/// Returns one row per variation per valid package for the configuration; the same package
		/// id repeats across its variations. Callers group by package id or category.
		/// </summary>
		private ICollection<VariationQuery_InternalResult> FetchVariationDetailsForHearingConfiguration(IHearingAidConfiguration hearingAidConfiguration)
		{
			return ExecuteQuery<VariationQuery_InternalResult>(
				@"
				SELECT MANUFACTURING_VARIATION_PACKAGE.AID_STORAGE_MANUFACTURING_VARIATION_PACKAGE_ID AS ManufacturingVariationPackageId,
					   MANUFACTURING_VARIATION.NAME AS VariationName,
					   MANUFACTURING_VARIATION.PART_NUMBERS AS PartNumbers,
					   MANUFACTURING_VARIATION.USE_ON_EXISTING_DHACS AS VariationIsDefaultForCategory,
					   MANUFACTURING_VARIATION_CATEGORY.NAME AS Category
				FROM DYNAMIC_HEARING_AID_CONFIGURATION
					INNER JOIN HEARING_AID_CONFIGURATION ON DYNAMIC_HEARING_AID_CONFIGURATION.HEARING_AID_CONFIGURATION_ID = HEARING_AID_CONFIGURATION.ID
					INNER JOIN HEARING_AID_DESIGN_CONFIGURATION ON HEARING_AID_CONFIGURATION.HEARING_AID_DESIGN_CONFIGURATION_ID = HEARING_AID_DESIGN_CONFIGURATION.ID
					INNER JOIN HEARING_AID_DESIGN_HARDWARE_PARAMETER_SET_STYLE ON HEARING_AID_DESIGN_CONFIGURATION.HEARING_AID_DESIGN_ID = HEARING_AID_DESIGN_HARDWARE_PARAMETER_SET_STYLE.HEARING_AID_DESIGN_ID 
																AND DYNAMIC_HEARING_AID_CONFIGURATION.HEARING_AID_DESIGN_HARDWARE_PARAMETER_SET_STYLE_ID = HEARING_AID_DESIGN_HARDWARE_PARAMETER_SET_STYLE.ID
					INNER JOIN HARDWARE_PARAMETER_SET_STYLE ON HEARING_AID_DESIGN_HARDWARE_PARAMETER_SET_STYLE.HARDWARE_PARAMETER_SET_STYLE_ID = HARDWARE_PARAMETER_SET_STYLE.ID
					INNER JOIN MANUFACTURING_VARIATION_PACKAGE ON DYNAMIC_HEARING_AID_CONFIGURATION.MANUFACTURING_VARIATION_PACKAGE_ID = MANUFACTURING_VARIATION_PACKAGE.ID
					INNER JOIN MANUFACTURING_VARIATION_MAP ON DYNAMIC_HEARING_AID_CONFIGURATION.MANUFACTURING_VARIATION_PACKAGE_ID = MANUFACTURING_VARIATION_MAP.MANUFACTURING_VARIATION_PACKAGE_ID
					INNER JOIN MANUFACTURING_VARIATION ON MANUFACTURING_VARIATION.ID = MANUFACTURING_VARIATION_MAP.MANUFACTURING_VARIATION_ID
					INNER JOIN MANUFACTURING_VARIATION_CATEGORY ON MANUFACTURING_VARIATION_CATEGORY.ID = MANUFACTURING_VARIATION.MANUFACTURING_VARIATION_CATEGORY_ID
				WHERE HEARING_AID_CONFIGURATION.AID_STORAGE_HEARING_AID_CONFIGURATION_ID = ?
				  AND EAR_SIDE_ID = ?
				  AND CROS_DEVICE_TYPE_ID = ?
				  AND HARDWARE_PARAMETER_SET_STYLE.NAME = ? 
			",
			hearingAidConfiguration.HearingAidConfigurationId,
			(int)hearingAidConfiguration.Side,
			(int)hearingAidConfiguration.CrosDeviceType + 1,   // The DB is 1-indexed, while the stored values in the configuration are 0-indexed
			hearingAidConfiguration.HardwareParameterSetStyle
			);
		}

		public IReadOnlyList<IManufacturingVariationDataProvider.ManufacturingVariationRecord> GetManufacturingVariationDetails(int manufacturingVariationPackageId)
		{
			// Package id 0 means no package, so it returns an empty list without querying.
			if (manufacturingVariationPackageId == 0)
			{
				return new List<IManufacturingVariationDataProvider.ManufacturingVariationRecord>(0);
			}

			ICollection<IManufacturingVariationDataProvider.ManufacturingVariationRecord> results = ExecuteQuery<IManufacturingVariationDataProvider.ManufacturingVariationRecord>(
				@"
				SELECT MANUFACTURING_VARIATION.NAME AS VariationName,
					   MANUFACTURING_VARIATION.DESCRIPTION AS VariationDescription,
					   MANUFACTURING_VARIATION.PART_NUMBERS AS PartNumberList,
					   MANUFACTURING_VARIATION_CATEGORY.NAME AS Category
				FROM MANUFACTURING_VARIATION_PACKAGE
					INNER JOIN MANUFACTURING_VARIATION_MAP ON MANUFACTURING_VARIATION_PACKAGE.ID = MANUFACTURING_VARIATION_MAP.MANUFACTURING_VARIATION_PACKAGE_ID
					INNER JOIN MANUFACTURING_VARIATION ON MANUFACTURING_VARIATION.ID = MANUFACTURING_VARIATION_MAP.MANUFACTURING_VARIATION_ID
					INNER JOIN MANUFACTURING_VARIATION_CATEGORY ON MANUFACTURING_VARIATION_CATEGORY.ID = MANUFACTURING_VARIATION.MANUFACTURING_VARIATION_CATEGORY_ID
				WHERE MANUFACTURING_VARIATION_PACKAGE.AID_STORAGE_MANUFACTURING_VARIATION_PACKAGE_ID = ?
			",
			manufacturingVariationPackageId);

			return results?.ToList() ?? new List<IManufacturingVariationDataProvider.ManufacturingVariationRecord>();
		}

		public IReadOnlyCollection<ParameterIdentifier> GetAllUniqueParametersAffectedByManufacturingVariationPackages()
		{
			ICollection<ParametersAffected_InternalResult> results = ExecuteQuery<ParametersAffected_InternalResult>(
			@"SELECT PARAMETERS_AFFECTED AS ParametersAffected FROM MANUFACTURING_VARIATION_CATEGORY");

			if (results != null && results.Count > 0)
			{
				// Each category lists affected parameters as comma-separated text; null columns
				// and empty entries are skipped and duplicates across categories are removed.
				return results
				.Where(x => x?.ParametersAffected != null)
				.SelectMany(x => x.ParametersAffected.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
				.Select(ParameterIdentifier.Parse)
				.Distinct()
				.AsReadOnlyList();
			}

			// An empty table or null result gives an empty collection, never null.
			return Array.Empty<ParameterIdentifier>();
		}


		#region Query data structures

		private class VariationQuery_InternalResult
		{
			public int ManufacturingVariationPackageId { get; set; }
			public string VariationName { get; set; }
			/// <summary>
			/// Mapped from USE_ON_EXISTING_DHACS; it marks the variation used to fill a category a
			/// package adds during an upgrade.
			/// </summary>
			public bool VariationIsDefaultForCategory { get; set; }
			/// <summary>
			/// Comma-separated part numbers, which may carry whitespace around entries.
			/// </summary>
			public string PartNumbers { get; set; }
			public string Category { get; set; }
		}

		private class ParametersAffected_InternalResult
		{
			public string ParametersAffected { get; set; }
		}

		#endregion Query data structures
	}
}
