/*
 * Reads marketing resource keys and product picture data for hearing aid configurations from a
 * SQLite database, reached through an injected connection provider. Each public method runs one or
 * two parameterized queries through the base class's ExecuteScalar or ExecuteQuery helpers. These
 * queries join the marketed configuration table to the catalog, configuration and master marketing
 * line, series and style tables by their storage ID columns. The lookups keyed by all three IDs
 * throw when no row matches. The catalog 1 lookups return empty results instead, and throw only
 * when one configuration maps to conflicting keys. Picture retrieval takes two steps:
 * GetProductImageSetId resolves a binaural picture set ID, which GetProductImageBytes then uses to
 * read the left or right image.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Logging;
using PRINOZO.TeldeLia.DataAccess;
using PRINOZO.TeldeLia.DataAccess.SQLite.ConnectionProvider;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using Newtonsoft.Json;
using PRINOZO.Common.DataAccess;

namespace PRINOZO.VirtualFitting.DataAccess.SQLite
{
	public class SQLiteProductResourceDataProvider : SQLiteDataProviderBase, IProductResourceDataProvider
	{
		public class MarketedIdResults
		{
			public int MarketedId { get; set; }
		}

		/// <summary>
		/// Row shape for the single-configuration catalog 1 query; the SQL aliases give each column
		/// the name of one of these properties, and MarketedLineName is read only to build the
		/// conflict message.
		/// </summary>
		private class ProductKeysForUsa
		{
			public string ProductStringKey { get; set; }
			public string SeriesStringKey { get; set; }
			public string MarketedLineName { get; set; }
		}

		/// <summary>
		/// Row shape for the bulk catalog 1 query, carrying the storage configuration ID that
		/// becomes the dictionary key next to the three resource keys.
		/// </summary>
		private class ConfigurationStringKeysWithId
		{
			public int HearingAidConfigurationId { get; set; }
			public string ProductStringKey { get; set; }
			public string SeriesStringKey { get; set; }
			public string StyleStringKey { get; set; }
		}

		[NeedsDependency]
		private readonly IMelverexMasterSQLiteConnectionProvider _connectionProvider;

		/// <summary>
		/// Overrides the base class's provider member, so base-class queries get their connection
		/// from the injected field.
		/// </summary>
		protected override ISQLiteConnectionProvider ConnectionProvider
		{
			get { return _connectionProvider; }
		}

		/// <summary>
		/// Returns the marketing line resource key for one marketed configuration, matching all
		/// three key IDs against the storage ID columns rather than the tables' own ID columns. If
		/// no row matches, it throws InvalidDataException listing the three IDs.
		/// </summary>
		public string GetMarketedProductStringKey(IMarketedHearingAidConfigurationKey marketedHearingAidConfigurationKey)
		{
			var result = ExecuteScalar<string>(@"
									SELECT mml.CAT_RESOURCE_KEY
									FROM MARKETED_HEARING_AID_CONFIGURATION marketed
									   INNER JOIN CATALOG C on marketed.CATALOG_ID = C.id
									   INNER JOIN HEARING_AID_CONFIGURATION HAC ON marketed.HEARING_AID_CONFIGURATION_ID = HAC.ID
									   INNER JOIN MASTER_MARKETING_LINE mml on marketed.MASTER_MARKETING_LINE_ID = mml.id
									WHERE HAC.AID_STORAGE_HEARING_AID_CONFIGURATION_ID = ?
									  AND C.AID_STORAGE_CATALOG_ID = ?
									  AND mml.AID_STORAGE_MASTER_MARKETING_LINE_ID = ?
					",
				marketedHearingAidConfigurationKey.HearingAidConfigurationId,
				marketedHearingAidConfigurationKey.CatalogId,
				marketedHearingAidConfigurationKey.MasterMarketingLineId);

			if (result == null)
			{
				throw new InvalidDataException("Cannot find MarketedHearingAidConfiguration record for IDs: "
				                               + marketedHearingAidConfigurationKey.HearingAidConfigurationId + ", " + marketedHearingAidConfigurationKey.CatalogId + ", " + marketedHearingAidConfigurationKey.MasterMarketingLineId);
			}

			return result;
		}

		/// <summary>
		/// Looks only in catalog 1 and matches only the configuration ID, so the key's CatalogId
		/// and MasterMarketingLineId are ignored; when nothing matches, it returns a pair of empty
		/// strings.
		/// </summary>
		public (string ProductStringKey, string SeriesStringKey) GetMarketedProductAndSeriesStringKeysAsZenrovioUsa(IMarketedHearingAidConfigurationKey marketedHearingAidConfigurationKey)
		{
			var results = ExecuteQuery<ProductKeysForUsa>(@"
									SELECT MML.CAT_RESOURCE_KEY as ProductStringKey, MMS.CAT_RESOURCE_KEY as SeriesStringKey, MML.NAME as MarketedLineName
									FROM MARKETED_HEARING_AID_CONFIGURATION marketed
									   INNER JOIN CATALOG C on marketed.CATALOG_ID = C.id
									   INNER JOIN HEARING_AID_CONFIGURATION HAC ON marketed.HEARING_AID_CONFIGURATION_ID = HAC.ID
									   INNER JOIN MASTER_MARKETING_LINE MML on marketed.MASTER_MARKETING_LINE_ID = mml.id
									   INNER JOIN MASTER_MARKETING_SERIES MMS ON MML.MASTER_MARKETING_SERIES_ID = MMS.ID
									WHERE HAC.AID_STORAGE_HEARING_AID_CONFIGURATION_ID = ?
									  AND C.AID_STORAGE_CATALOG_ID = 1
					",
				marketedHearingAidConfigurationKey.HearingAidConfigurationId
			);

			if (results == null || results.Count == 0)
			{
				return ("", "");
			}

			// Only one marketing line per configuration is supported in catalog 1. Several matches
			// with differing keys throw and list every line name to show the conflict.
			if (results.Count > 1 && results.Select(d => (d.ProductStringKey, d.SeriesStringKey)).Distinct().Count() > 1)
			{
				string allNames = string.Join(", ", results.Select(d => d.MarketedLineName));
				throw new NotImplementedException("This code needs to be modified to handle 2 MasterMarketingLines for HearingAidConfigurationId "
				                                  + marketedHearingAidConfigurationKey.HearingAidConfigurationId + " in Catalog 1.  They are:  " + allNames);
			}

			// Count is at least one here, and any remaining duplicates share the same pair, so the
			// first row stands for all of them.
			var result = results.First();

			return (result.ProductStringKey, result.SeriesStringKey);
		}

		/// <summary>
		/// Maps each storage configuration ID marketed in catalog 1 to its product, series and
		/// style keys; the optional filter appends a fixed IS_PICCOLO = 1 condition after the
		/// catalog condition, never caller-supplied text.
		/// </summary>
		public Dictionary<int, ConfigurationStringKeys> GetAllMarketedStringKeysAsZenrovioUsa(bool onlyPiccoloAndForward)
		{
			var forwardOnlyWhere = "";
			if (onlyPiccoloAndForward)
			{
				// The leading and trailing spaces keep the appended condition separate from the
				// query text it follows.
				forwardOnlyWhere = " AND IS_PICCOLO = 1 ";
			}

			var results = ExecuteQuery<ConfigurationStringKeysWithId>(@"
									SELECT HAC.AID_STORAGE_HEARING_AID_CONFIGURATION_ID as HearingAidConfigurationId,
										MML.CAT_RESOURCE_KEY as ProductStringKey,
										MMS.CAT_RESOURCE_KEY as SeriesStringKey,
										MMSTYLE.CAT_RESOURCE_KEY as StyleStringKey
									FROM MARKETED_HEARING_AID_CONFIGURATION marketed
									   INNER JOIN CATALOG C on marketed.CATALOG_ID = C.id
									   INNER JOIN HEARING_AID_CONFIGURATION HAC ON marketed.HEARING_AID_CONFIGURATION_ID = HAC.ID
									   INNER JOIN MASTER_MARKETING_LINE MML on marketed.MASTER_MARKETING_LINE_ID = mml.id
									   INNER JOIN MASTER_MARKETING_SERIES MMS ON MML.MASTER_MARKETING_SERIES_ID = MMS.ID
									   INNER JOIN MASTER_MARKETING_STYLE MMSTYLE ON marketed.MASTER_MARKETING_STYLE_ID = MMSTYLE.ID
									WHERE C.AID_STORAGE_CATALOG_ID = 1
					" + forwardOnlyWhere
			);

			if (results == null || results.Count == 0)
			{
				return new Dictionary<int, ConfigurationStringKeys>();
			}

			var resultsToReturn = new Dictionary<int, ConfigurationStringKeys>();
			foreach (var result in results)
			{
				// The first row for an ID is stored, and later rows for that ID must repeat all
				// three keys exactly. For ID 42, rows (P,S,T) and (P,S,T) give one entry, but
				// (P,S,T) then (P,S,U) throw with both style keys named.
				if (!resultsToReturn.ContainsKey(result.HearingAidConfigurationId))
				{
					resultsToReturn[result.HearingAidConfigurationId] = new ConfigurationStringKeys
					{
						ProductStringKey = result.ProductStringKey,
						SeriesStringKey = result.SeriesStringKey,
						StyleStringKey = result.StyleStringKey
					};
				}
				else
				{
					var tempResult = resultsToReturn[result.HearingAidConfigurationId];
					// String != compares ordinally, so keys that differ only in letter case count
					// as a conflict, and two nulls count as equal.
					if (tempResult.ProductStringKey != result.ProductStringKey
					    || tempResult.SeriesStringKey != result.SeriesStringKey
					    || tempResult.StyleStringKey != result.StyleStringKey
					)
					{
						throw new NotImplementedException("This code needs to be modified to handle 2 Marketing records for HearingAidConfigurationId "
						                                  + result.HearingAidConfigurationId + " in Catalog 1.  They are:  ProductStringKeys: "
						                                  + tempResult.ProductStringKey + " and " + result.ProductStringKey + "; SeriesStringKeys: "
						                                  + tempResult.SeriesStringKey + " and " + result.SeriesStringKey + "; StyleStringKeys: "
						                                  + tempResult.StyleStringKey + " and " + result.StyleStringKey + "; "
						);
					}
				}
			}

			return resultsToReturn;
		}

		/// <summary>
		/// Same three-ID lookup as GetMarketedProductStringKey but returns the style key; the line
		/// join is still needed so the line ID can be matched.
		/// </summary>
		public string GetMarketedStyleStringKey(IMarketedHearingAidConfigurationKey marketedHearingAidConfigurationKey)
		{
			var result = ExecuteScalar<string>(@"
									SELECT mms.CAT_RESOURCE_KEY
									FROM MARKETED_HEARING_AID_CONFIGURATION marketed
									   INNER JOIN CATALOG C on marketed.CATALOG_ID = C.id
									   INNER JOIN HEARING_AID_CONFIGURATION HAC ON marketed.HEARING_AID_CONFIGURATION_ID = HAC.ID
									   INNER JOIN MASTER_MARKETING_LINE mml on marketed.MASTER_MARKETING_LINE_ID = mml.id
									   INNER JOIN MASTER_MARKETING_STYLE mms ON marketed.MASTER_MARKETING_STYLE_ID = mms.ID
									WHERE HAC.AID_STORAGE_HEARING_AID_CONFIGURATION_ID = ?
									  AND C.AID_STORAGE_CATALOG_ID = ?
									  AND mml.AID_STORAGE_MASTER_MARKETING_LINE_ID = ?
					",
				marketedHearingAidConfigurationKey.HearingAidConfigurationId,
				marketedHearingAidConfigurationKey.CatalogId,
				marketedHearingAidConfigurationKey.MasterMarketingLineId);

			if (result == null)
			{
				throw new InvalidDataException("Cannot find MarketedHearingAidConfiguration record for IDs: "
					+ marketedHearingAidConfigurationKey.HearingAidConfigurationId + ", " + marketedHearingAidConfigurationKey.CatalogId + ", " + marketedHearingAidConfigurationKey.MasterMarketingLineId);
			}

			return result;
		}

		/// <summary>
		/// Resolves a picture set ID for a configuration and picture type, falling back to the
		/// Generic type when the requested type has no set. The result is 0 when neither query
		/// finds one, so callers should read 0 as no picture.
		/// </summary>
		public int GetProductImageSetId(int hearingAidConfigurationId, PictureType pictureType, string hardwareParameterSetStyle)
		{
			if (pictureType == PictureType.Unknown)
			{
				throw new ArgumentException("You cannot request a PictureType of Unknown.");
			}

			var imageResults = ExecuteScalar<int>(@"
									SELECT PIC.ID
									FROM HEARING_AID_CONFIGURATION HAC
										INNER JOIN HEARING_AID_CONFIGURATION_PICTURE_BINAURAL_SET PICMAP ON HAC.ID = PICMAP.HEARING_AID_CONFIGURATION_ID
										INNER JOIN HEARING_AID_PICTURE_BINAURAL_SET PIC ON PICMAP.HEARING_AID_PICTURE_BINAURAL_SET_ID = PIC.ID
									   WHERE HAC.AID_STORAGE_HEARING_AID_CONFIGURATION_ID = ?
									  AND PIC.HEARING_AID_PICTURE_TYPE_ID = ?
					",
				hearingAidConfigurationId,
				(int)pictureType);

			// Only a positive result counts as a found set; any other value falls through to the
			// fallback.
			if (imageResults > 0)
			{
				return imageResults;
			}

			// When Generic was the type requested, the fallback would repeat the same query, so it
			// is skipped. For example, a request for another type with no rows returns the Generic
			// set's ID if one exists, such as 7.
			if (pictureType != PictureType.Generic)
			{
				imageResults = ExecuteScalar<int>(@"
									SELECT PIC.ID
									FROM HEARING_AID_CONFIGURATION HAC
										INNER JOIN HEARING_AID_CONFIGURATION_PICTURE_BINAURAL_SET PICMAP ON HAC.ID = PICMAP.HEARING_AID_CONFIGURATION_ID
										INNER JOIN HEARING_AID_PICTURE_BINAURAL_SET PIC ON PICMAP.HEARING_AID_PICTURE_BINAURAL_SET_ID = PIC.ID
									   WHERE HAC.AID_STORAGE_HEARING_AID_CONFIGURATION_ID = ?
									  AND PIC.HEARING_AID_PICTURE_TYPE_ID = ?
					",
					hearingAidConfigurationId,
					(int)PictureType.Generic);

				if (imageResults > 0)
				{
					return imageResults;
				}
			}

			return 0;
		}

		/// <summary>
		/// Side.Left selects LEFT_IMAGE and any other Side value selects RIGHT_IMAGE. Only the
		/// column name comes from the two fixed strings, while the set ID stays a bound parameter.
		/// </summary>
		public byte[] GetProductImageBytes(int imageSetId, PRINOZO.Common.ComponentFramework.Data.Side side)
		{
			var query = side == Common.ComponentFramework.Data.Side.Left ? @"
									SELECT LEFT_IMAGE
									FROM HEARING_AID_PICTURE_BINAURAL_SET
								    WHERE ID = ?
					" : @"
									SELECT RIGHT_IMAGE
									FROM HEARING_AID_PICTURE_BINAURAL_SET
								    WHERE ID = ?
					";

			return ExecuteScalar<byte[]>(
				query,
				imageSetId
			);
		}
	}
}
