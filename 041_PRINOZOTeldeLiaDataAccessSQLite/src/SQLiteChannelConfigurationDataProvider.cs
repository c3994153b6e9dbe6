/*
 * Reads the channel layout of a hearing aid configuration from the SQLite product database and
 * hands it out as a configuration object built from delegates. Each delegate goes through
 * GetChannelGroupFromCache, which keeps one application cache per channel type keyed by
 * configuration id and, on a miss, runs the shared channel query and turns the rows into the
 * matching channel list or dictionary. QuickFit and MusicQuickFit groups are built on top of the
 * cached Meco list, so building either one first loads or reuses the Meco group. The two firmware
 * channel counts are read directly each time and are not cached.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Extensions.System;
using PRINOZO.TeldeLia.Definition.ProductStructures;

namespace PRINOZO.TeldeLia.DataAccess.SQLite
{
	public class SQLiteChannelConfigurationDataProvider : SQLiteHearingAidProductDataProviderBase, IChannelConfigurationDataProvider
	{
		/// <summary>
		/// Members take the values 0 through 12 in declaration order. A value is passed as the
		/// group type parameter of the channel query and is compared with
		/// PRODUCT_CHANNEL_GROUP_TYPE_ID. Child group ids read from rows are cast back to this
		/// type, so reordering or inserting members changes which database groups they match.
		/// </summary>
		public enum ChannelTypeID
		{
			Firmware,
			Meco,
			FineTuningSubGroup,
			FineTuningGroup,
			QuickFit,
			Tinnitus,
			VerifyComfort,
			MusicFineTuningSubGroup,
			MusicFineTuningGroup,
			MusicQuickFit,
			RealTimeData,
			TinnitusFineTuningSubGroup,
			TinnitusFineTuningGroup
		}

		[NeedsDependency]
		readonly IHearingAidProductDataSQLiteConnectionProvider _connectionProvider;

		/// <summary>
		/// Holds the per-channel-type caches, each found by a name such as "Channels_Meco" and
		/// keyed by hearing aid configuration id.
		/// </summary>
		[NeedsDependency]
		readonly IApplicationCache _applicationCache;

		/// <summary>
		/// Hands the injected connection provider to the base class, whose query helpers use it.
		/// </summary>
		protected override IMelverexSegmentSQLiteConnectionProvider SegmentConnectionProvider => _connectionProvider;

		/// <summary>
		/// QuickFit, MusicQuickFit and RealTimeData are sent to their own typed caches because
		/// their values are dictionaries or real-time lists rather than
		/// IReadOnlyList&lt;IChannel&gt;. The result is returned as object, and callers cast it
		/// back with "as", so a mismatched cast yields null instead of throwing.
		/// </summary>
		private object GetChannelGroupFromCache(int hearingAidConfigurationId, ChannelTypeID channelType)
		{
			if (channelType == ChannelTypeID.QuickFit)
			{
				return GetChannelDictionaryFromCache(hearingAidConfigurationId);
			}

			if (channelType == ChannelTypeID.MusicQuickFit)
			{
				return GetMusicChannelDictionaryFromCache(hearingAidConfigurationId);
			}

			if (channelType == ChannelTypeID.RealTimeData)
			{
				return GetRealTimeChannelsFromCache(hearingAidConfigurationId);
			}

			// The cache name comes from the enum member name, so each remaining channel type gets
			// its own cache. The three types handled above never reach this point, which keeps
			// their names bound to their own value types.
			var hearingAidConfigToChannelCache = _applicationCache.GetCache<int, IReadOnlyList<IChannel>>("Channels_" + channelType);

			// The factory runs only when this configuration id is missing from this type's cache.
			return hearingAidConfigToChannelCache.AddOrGetExisting(hearingAidConfigurationId, () => GetChannelGroup(hearingAidConfigurationId, channelType));
		}

		private IReadOnlyDictionary<QuickFitChannelType, IReadOnlyList<IProductChannel>> GetChannelDictionaryFromCache(int hearingAidConfigurationId)
		{
			var hearingAidConfigToChannelCache = _applicationCache.GetCache<int, IReadOnlyDictionary<QuickFitChannelType, IReadOnlyList<IProductChannel>>>("Channels_" + ChannelTypeID.QuickFit);

			return hearingAidConfigToChannelCache.AddOrGetExisting(hearingAidConfigurationId, () => GetQuickFitChannelGroup(hearingAidConfigurationId));
		}

		private IReadOnlyDictionary<MusicQuickFitChannelType, IReadOnlyList<IProductChannel>> GetMusicChannelDictionaryFromCache(int hearingAidConfigurationId)
		{
			var hearingAidConfigToChannelCache = _applicationCache.GetCache<int, IReadOnlyDictionary<MusicQuickFitChannelType, IReadOnlyList<IProductChannel>>>("Channels_" + ChannelTypeID.MusicQuickFit);

			return hearingAidConfigToChannelCache.AddOrGetExisting(hearingAidConfigurationId, () => GetMusicQuickFitChannelGroup(hearingAidConfigurationId));
		}

		private IReadOnlyList<IRealTimeDataChannel> GetRealTimeChannelsFromCache(int hearingAidConfigurationId)
		{
			var hearingAidConfigToChannelCache = _applicationCache.GetCache<int, IReadOnlyList<IRealTimeDataChannel>>("Channels_" + ChannelTypeID.RealTimeData);

			return hearingAidConfigToChannelCache.AddOrGetExisting(hearingAidConfigurationId, () => GetRealTimeDataChannelGroup(hearingAidConfigurationId));
		}

		/// <summary>
		/// The query fills only MecoFirmwareChannelCount, and the other property of
		/// FirmwareChannelCountData stays 0. A missing configuration row and a count below 1 both
		/// throw InvalidDataException, so a successful return is always at least 1.
		/// </summary>
		private int GetMecoFirmwareChannelCount(int hearingAidConfigurationId)
		{
			var queryResult =
				ExecuteHearingAidConfigurationQuery<FirmwareChannelCountData>(
					@"
				SELECT MECO_FIRMWARE_CHANNEL_COUNT AS MecoFirmwareChannelCount
				FROM 	HEARING_AID_CONFIGURATION haConfig
				WHERE 	haConfig.AID_STORAGE_HEARING_AID_CONFIGURATION_ID = ?
				", hearingAidConfigurationId);

			if (!queryResult.Any())
			{
				throw new InvalidDataException("Cannot find firmware channel count data for hearing aid configuration:" + Environment.NewLine + hearingAidConfigurationId);
			}

			var firmwareChannelCount = queryResult.First().MecoFirmwareChannelCount;
			if (firmwareChannelCount < 1)
			{
				throw new InvalidDataException(FormattableString.Invariant($"Firmware channel count {firmwareChannelCount} invalid:{Environment.NewLine}{hearingAidConfigurationId}"));
			}

			return firmwareChannelCount;
		}

		/// <summary>
		/// Unlike the Meco count, a missing configuration row returns 0 here instead of throwing. A
		/// row that exists but holds a count below 1, such as 0, still throws InvalidDataException.
		/// </summary>
		private int GetTinnitusFirmwareChannelCount(int hearingAidConfigurationId)
		{
			var queryResult =
				ExecuteHearingAidConfigurationQuery<FirmwareChannelCountData>(
					@"
				SELECT TINNITUS_FIRMWARE_CHANNEL_COUNT AS TinnitusFirmwareChannelCount
				FROM 	HEARING_AID_CONFIGURATION haConfig
				WHERE 	haConfig.AID_STORAGE_HEARING_AID_CONFIGURATION_ID = ?
				", hearingAidConfigurationId);

			if (!queryResult.Any())
			{
				return 0;
			}

			var firmwareChannelCount = queryResult.First().TinnitusFirmwareChannelCount;
			if (firmwareChannelCount < 1)
			{
				throw new InvalidDataException(FormattableString.Invariant($"Firmware channel count {firmwareChannelCount} invalid:{Environment.NewLine}{hearingAidConfigurationId}"));
			}

			return firmwareChannelCount;
		}

		/// <summary>
		/// Passes fifteen delegates rather than values, so each query or cache lookup runs only
		/// when its delegate is invoked. Each cast must match the type that
		/// GetChannelGroupFromCache produces for that channel type, or the delegate returns null.
		/// </summary>
		public IChannelConfiguration GetChannelConfiguration(int hearingAidConfigurationId)
		{
			return new LazyChannelConfiguration(
				() => GetChannelGroupFromCache(hearingAidConfigurationId, ChannelTypeID.Meco) as IReadOnlyList<IProductChannel>,
				() => GetChannelGroupFromCache(hearingAidConfigurationId, ChannelTypeID.Firmware) as IReadOnlyList<IChannel>,
				() => GetChannelGroupFromCache(hearingAidConfigurationId, ChannelTypeID.Tinnitus) as IReadOnlyList<IProductChannel>,
				() => GetChannelGroupFromCache(hearingAidConfigurationId, ChannelTypeID.VerifyComfort) as IReadOnlyList<IProductChannel>,
				() => GetChannelGroupFromCache(hearingAidConfigurationId, ChannelTypeID.FineTuningSubGroup) as IReadOnlyList<IFineTuningSubGroupChannel>,
				() => GetChannelGroupFromCache(hearingAidConfigurationId, ChannelTypeID.FineTuningGroup) as IReadOnlyList<IFineTuningGroupChannel>,
				() => GetChannelGroupFromCache(hearingAidConfigurationId, ChannelTypeID.QuickFit) as IReadOnlyDictionary<QuickFitChannelType, IReadOnlyList<IProductChannel>>,
				() => GetChannelGroupFromCache(hearingAidConfigurationId, ChannelTypeID.MusicFineTuningSubGroup) as IReadOnlyList<IFineTuningSubGroupChannel>,
				() => GetChannelGroupFromCache(hearingAidConfigurationId, ChannelTypeID.MusicFineTuningGroup) as IReadOnlyList<IFineTuningGroupChannel>,
				() => GetChannelGroupFromCache(hearingAidConfigurationId, ChannelTypeID.MusicQuickFit) as IReadOnlyDictionary<MusicQuickFitChannelType, IReadOnlyList<IProductChannel>>,
				() => GetMecoFirmwareChannelCount(hearingAidConfigurationId),
				() => GetTinnitusFirmwareChannelCount(hearingAidConfigurationId),
				() => GetChannelGroupFromCache(hearingAidConfigurationId, ChannelTypeID.RealTimeData) as IReadOnlyList<IRealTimeDataChannel>,
				() => GetChannelGroupFromCache(hearingAidConfigurationId, ChannelTypeID.TinnitusFineTuningGroup) as IReadOnlyList<ITinnitusFineTuningGroupChannel>,
				() => GetChannelGroupFromCache(hearingAidConfigurationId, ChannelTypeID.TinnitusFineTuningSubGroup) as IReadOnlyList<ITinnitusFineTuningSubGroupChannel>);
		}

		/// <summary>
		/// Returns null when the configuration has no QuickFit rows. Otherwise each QuickFit
		/// channel's Index is cast to QuickFitChannelType and mapped to the Meco channels whose
		/// Index appears in its FirmwareChannelIndexes, keeping Meco order. For example, a QuickFit
		/// row with child range 2 to 4 keeps the Meco channels whose Index is 2, 3 or 4, if
		/// FirmwareChannelIndexes holds that range.
		/// </summary>
		private IReadOnlyDictionary<QuickFitChannelType, IReadOnlyList<IProductChannel>> GetQuickFitChannelGroup(int hearingAidConfigurationId)
		{
			var productChannels = GetChannelData(hearingAidConfigurationId, ChannelTypeID.QuickFit);

			if (!productChannels.Any())
			{
				return null;
			}

			var quickFitChannels = CreateProductChannelList(productChannels);
			// The Meco group is fetched through the cache, so it is loaded once and then shared.
			// This method depends on Meco rows existing, because a null Meco list makes the Where
			// call below throw.
			var mecoChannels = GetChannelGroupFromCache(hearingAidConfigurationId, ChannelTypeID.Meco) as IReadOnlyList<IProductChannel>;

			var quickFitChannelsDictionary = new Dictionary<QuickFitChannelType, IReadOnlyList<IProductChannel>>();

			foreach (var quickFitChannel in quickFitChannels)
			{
				var qfChannelType = (QuickFitChannelType)quickFitChannel.Index;
				var filteredChannels = mecoChannels.Where(c => quickFitChannel.FirmwareChannelIndexes.Contains(c.Index)).ToList();
				// Dictionary.Add throws ArgumentException if two QuickFit rows share a channel
				// number.
				quickFitChannelsDictionary.Add(qfChannelType, filteredChannels);
			}
			return quickFitChannelsDictionary;
		}

		/// <summary>
		/// Follows the same steps as GetQuickFitChannelGroup, but reads MusicQuickFit rows and keys
		/// the result by MusicQuickFitChannelType. It uses the same Meco list as the source of its
		/// channels.
		/// </summary>
		private IReadOnlyDictionary<MusicQuickFitChannelType, IReadOnlyList<IProductChannel>> GetMusicQuickFitChannelGroup(int hearingAidConfigurationId)
		{
			var productChannels = GetChannelData(hearingAidConfigurationId, ChannelTypeID.MusicQuickFit);

			if (!productChannels.Any())
			{
				return null;
			}

			var quickFitChannels = CreateProductChannelList(productChannels);
			var mecoChannels = GetChannelGroupFromCache(hearingAidConfigurationId, ChannelTypeID.Meco) as IReadOnlyList<IProductChannel>;
			var quickFitChannelsDictionary = new Dictionary<MusicQuickFitChannelType, IReadOnlyList<IProductChannel>>();

			foreach (var musicQuickFitChannel in quickFitChannels)
			{
				var qfChannelType = (MusicQuickFitChannelType)musicQuickFitChannel.Index;
				var filteredChannels = mecoChannels.Where(c => musicQuickFitChannel.FirmwareChannelIndexes.Contains(c.Index)).ToList();
				quickFitChannelsDictionary.Add(qfChannelType, filteredChannels);
			}
			return quickFitChannelsDictionary;
		}

		/// <summary>
		/// Returns null when no rows exist for the group. Otherwise the channel type picks which
		/// concrete list is built, and any type not listed below, such as Firmware, gets plain
		/// channels without child indexes.
		/// </summary>
		private IReadOnlyList<IChannel> GetChannelGroup(int hearingAidConfigurationId, ChannelTypeID channelType)
		{
			var channelDataList = GetChannelData(hearingAidConfigurationId, channelType);

			if (!channelDataList.Any())
			{
				return null;
			}

			// Only the first row's child group id is checked. A null id becomes 0 (Firmware) and
			// passes the check, while a value outside 0 to 12, such as 13, throws
			// InvalidDataException. The checked value is not used after this point.
			var childChannelGroupTypeId = ((ChannelTypeID?)channelDataList.First().ChildChannelGroupId).GetValueOrDefault();
			if (!Enum.IsDefined(typeof(ChannelTypeID), childChannelGroupTypeId))
			{
				throw new InvalidDataException(FormattableString.Invariant($"Unknown child channel group ID: {childChannelGroupTypeId}"));
			}

			switch (channelType)
			{
				case ChannelTypeID.Meco:
				case ChannelTypeID.Tinnitus:
				case ChannelTypeID.VerifyComfort:
					return CreateProductChannelList(channelDataList);
			}
			if (channelType == ChannelTypeID.FineTuningGroup || channelType == ChannelTypeID.MusicFineTuningGroup)
			{
				return CreateFineTuningGroupChannelList(channelDataList);
			}
			if (channelType == ChannelTypeID.FineTuningSubGroup || channelType == ChannelTypeID.MusicFineTuningSubGroup)
			{
				return CreateFineTuningSubGroupChannelList(channelDataList);
			}
			if (channelType == ChannelTypeID.TinnitusFineTuningGroup)
			{
				return CreateTinnitusFineTuningGroupChannelList(channelDataList);
			}
			if (channelType == ChannelTypeID.TinnitusFineTuningSubGroup)
			{
				return CreateTinnitusFineTuningSubGroupChannelList(channelDataList);
			}

			return CreateChannelList(channelDataList);
		}

		/// <summary>
		/// The two "?" placeholders are bound in order, first to the configuration id and then to
		/// the channel type. Each result row is one PRODUCT_CHANNEL of the matching group, reached
		/// through the configuration's PRODUCT_CHANNEL_GROUP rows, and its columns are aliased to
		/// the ChannelData property names.
		/// </summary>
		[SuppressMessage("ReSharper", "FormatStringProblem", Justification = "ArgCount 3")]
		private ICollection<ChannelData> GetChannelData(int hearingAidConfigurationId, ChannelTypeID channelType)
		{
			return ExecuteHearingAidConfigurationQuery<ChannelData>(
				@"
				SELECT CHANNEL AS ChannelNumber,
						CHILD_CHANNEL_GROUP_TYPE_ID AS ChildChannelGroupId,
						STARTING_CHILD_CHANNEL AS StartingChildChannel,
						ENDING_CHILD_CHANNEL AS EndingChildChannel,
						LOW_FREQUENCY AS LowFrequency,
						HIGH_FREQUENCY AS HighFrequency,
						ACTUAL_CENTER_FREQUENCY AS ModelFrequency,
						DISPLAY_CENTER_FREQUENCY AS DisplayFrequency
				FROM 	HEARING_AID_CONFIGURATION haConfig
						INNER JOIN PRODUCT_CHANNEL_GROUP pcg ON pcg.[HEARING_AID_CONFIGURATION_ID] = haConfig.Id
						INNER JOIN PRODUCT_CHANNEL pc ON pc.[PRODUCT_CHANNEL_GROUP_ID] = pcg.[PRODUCT_CHANNEL_GROUP_ID]
				WHERE 	haConfig.AID_STORAGE_HEARING_AID_CONFIGURATION_ID = ?
					AND pcg.[PRODUCT_CHANNEL_GROUP_TYPE_ID] = ?", hearingAidConfigurationId, channelType);
		}

		/// <summary>
		/// Sorts rows by ChannelNumber, so the list order follows channel number and not query
		/// order. Every product channel also carries its child index range from
		/// GetChildChannelIndexes.
		/// </summary>
		private static IReadOnlyList<IProductChannel> CreateProductChannelList(IEnumerable<ChannelData> channelDataList)
		{
			var productChannels = new List<IProductChannel>(channelDataList.Count());

			foreach (var channel in channelDataList.OrderBy(x => x.ChannelNumber))
			{
				var childChannelIndexes = GetChildChannelIndexes(channel);
				var productChannel = new ProductChannel(channel.ChannelNumber, channel.LowFrequency, channel.HighFrequency, channel.ModelFrequency, channel.DisplayFrequency, childChannelIndexes);
				productChannels.Add(productChannel);
			}

			return productChannels;
		}

		/// <summary>
		/// Follows the same steps as CreateProductChannelList, but builds FineTuningGroupChannel
		/// objects. It serves both the standard and the music fine tuning group.
		/// </summary>
		private static IReadOnlyList<IFineTuningGroupChannel> CreateFineTuningGroupChannelList(IEnumerable<ChannelData> channelDataList)
		{
			var channels = new List<IFineTuningGroupChannel>(channelDataList.Count());

			foreach (var channel in channelDataList.OrderBy(x => x.ChannelNumber))
			{
				var childChannelIndexes = GetChildChannelIndexes(channel);
				var productChannel = new FineTuningGroupChannel(channel.ChannelNumber, channel.LowFrequency, channel.HighFrequency, channel.ModelFrequency, channel.DisplayFrequency, childChannelIndexes);
				channels.Add(productChannel);
			}

			return channels;
		}

		/// <summary>
		/// Follows the same steps as CreateProductChannelList, but builds FineTuningSubGroupChannel
		/// objects. It serves both the standard and the music sub group.
		/// </summary>
		private static IReadOnlyList<IFineTuningSubGroupChannel> CreateFineTuningSubGroupChannelList(IEnumerable<ChannelData> channelDataList)
		{
			var channels = new List<IFineTuningSubGroupChannel>(channelDataList.Count());

			foreach (var channel in channelDataList.OrderBy(x => x.ChannelNumber))
			{
				var childChannelIndexes = GetChildChannelIndexes(channel);
				var productChannel = new FineTuningSubGroupChannel(channel.ChannelNumber, channel.LowFrequency, channel.HighFrequency, channel.ModelFrequency, channel.DisplayFrequency, childChannelIndexes);
				channels.Add(productChannel);
			}

			return channels;
		}

		/// <summary>
		/// Builds TinnitusFineTuningGroupChannel objects, sorted by channel number and with their
		/// child index range.
		/// </summary>
		private static IReadOnlyList<ITinnitusFineTuningGroupChannel> CreateTinnitusFineTuningGroupChannelList(IEnumerable<ChannelData> channelDataList)
		{
			var channels = new List<ITinnitusFineTuningGroupChannel>(channelDataList.Count());

			foreach (var channel in channelDataList.OrderBy(x => x.ChannelNumber))
			{
				var childChannelIndexes = GetChildChannelIndexes(channel);
				var productChannel = new TinnitusFineTuningGroupChannel(channel.ChannelNumber, channel.LowFrequency, channel.HighFrequency, channel.ModelFrequency, channel.DisplayFrequency, childChannelIndexes);
				channels.Add(productChannel);
			}

			return channels;
		}

		/// <summary>
		/// Builds TinnitusFineTuningSubGroupChannel objects, sorted by channel number and with
		/// their child index range.
		/// </summary>
		private static IReadOnlyList<ITinnitusFineTuningSubGroupChannel> CreateTinnitusFineTuningSubGroupChannelList(IEnumerable<ChannelData> channelDataList)
		{
			var channels = new List<ITinnitusFineTuningSubGroupChannel>(channelDataList.Count());

			foreach (var channel in channelDataList.OrderBy(x => x.ChannelNumber))
			{
				var childChannelIndexes = GetChildChannelIndexes(channel);
				var productChannel = new TinnitusFineTuningSubGroupChannel(channel.ChannelNumber, channel.LowFrequency, channel.HighFrequency, channel.ModelFrequency, channel.DisplayFrequency, childChannelIndexes);
				channels.Add(productChannel);
			}

			return channels;
		}

		/// <summary>
		/// Used for Firmware and any other unhandled type. The rows are sorted by channel number,
		/// and both child columns are ignored.
		/// </summary>
		private static IReadOnlyList<IChannel> CreateChannelList(IEnumerable<ChannelData> productChannelDatas)
		{
			var channels = new List<IChannel>(productChannelDatas.Count());

			foreach (var productChannelData in productChannelDatas.OrderBy(x => x.ChannelNumber))
			{
				var channel = new Channel(productChannelData.ChannelNumber, productChannelData.LowFrequency,
					productChannelData.HighFrequency, productChannelData.ModelFrequency, productChannelData.DisplayFrequency);
				channels.Add(channel);
			}

			return channels;
		}

		/// <summary>
		/// Gives the inclusive range from the starting to the ending child channel. For example,
		/// start 3 and end 6 give count 4 and the indexes 3, 4, 5, 6. An end one below the start
		/// gives an empty list, and an end further below the start makes Enumerable.Range throw
		/// ArgumentOutOfRangeException.
		/// </summary>
		private static IReadOnlyList<int> GetChildChannelIndexes(ChannelData channelData)
		{
			var count = channelData.EndingChildChannel - channelData.StartingChildChannel + 1;

			return Enumerable.Range(channelData
				.StartingChildChannel, count)
				.AsReadOnlyList();
		}

		/// <summary>
		/// Returns null when the configuration has no real-time rows. Unlike the other builders, it
		/// keeps the query's row order and does not sort.
		/// </summary>
		private IReadOnlyList<IRealTimeDataChannel> GetRealTimeDataChannelGroup(int hearingAidConfigurationId)
		{
			var productChannelDatas = GetChannelData(hearingAidConfigurationId, ChannelTypeID.RealTimeData);

			if (!productChannelDatas.Any())
			{
				return null;
			}

			var channels = new List<IRealTimeDataChannel>();

			foreach (var productChannelData in productChannelDatas)
			{
				// The last argument is true exactly when the channel's low frequency is 7188 or
				// higher. For example, rows with low frequencies 7188 and 7000 give true and
				// false.
				var channel = new RealTimeDataChannel(productChannelData.ChannelNumber, productChannelData.LowFrequency, productChannelData.HighFrequency, productChannelData.LowFrequency >= 7188);
				channels.Add(channel);
			}
			return channels;
		}

		/// <summary>
		/// The property names match the column aliases in the two firmware count queries, and each
		/// query fills only one of them.
		/// </summary>
		public class FirmwareChannelCountData
		{
			public int MecoFirmwareChannelCount { get; set; }
			public int TinnitusFirmwareChannelCount { get; set; }
		}

		/// <summary>
		/// One row of the channel query, with properties named after its column aliases.
		/// ChildChannelGroupId is the only nullable column.
		/// </summary>
		public class ChannelData
		{
			public int ChannelNumber { get; set; }
			public int? ChildChannelGroupId { get; set; }
			public int StartingChildChannel { get; set; }
			public int EndingChildChannel { get; set; }
			public int LowFrequency { get; set; }
			public int HighFrequency { get; set; }
			public int ModelFrequency { get; set; }
			public int DisplayFrequency { get; set; }
		}
	}
}
