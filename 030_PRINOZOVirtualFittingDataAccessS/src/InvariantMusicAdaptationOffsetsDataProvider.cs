/*
 * Supplies fixed music adaptation offset tables and multiplier tables, keyed by input level
 * category, that are the same for every hearing aid configuration. One shared instance is reached
 * through the static Common property, which creates it with ThreadSafe.LazyInit, and the private
 * constructor keeps other code from making more. Each table is built by a static factory on first
 * request through a Lazy field and then returned as the same object on later calls. Both getters
 * ignore their configuration argument.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using IReadOnlyOffsetsPerInputLevelDictionary = System.Collections.Generic.IReadOnlyDictionary<PRINOZO.VirtualFitting.ComponentFramework.Data.InputLevelCategory, System.Collections.Generic.IReadOnlyList<double>>;
using IReadOnlyMultiplierPerInputLevelDictionary = System.Collections.Generic.IReadOnlyDictionary<PRINOZO.VirtualFitting.ComponentFramework.Data.InputLevelCategory, System.Collections.Generic.IReadOnlyDictionary<int, double>>;

namespace PRINOZO.VirtualFitting.DataAccess.SQLite
{
	public class InvariantMusicAdaptationOffsetsDataProvider : IMusicAdaptationOffsetsDataProvider
	{
		private static InvariantMusicAdaptationOffsetsDataProvider _common;
		public static InvariantMusicAdaptationOffsetsDataProvider Common
		{
			get { return ThreadSafe.LazyInit(ref _common, () => new InvariantMusicAdaptationOffsetsDataProvider()); }
		}

		/// <summary>
		/// Lazy&lt;T&gt; in its default mode runs the factory at most once, even when first
		/// accessed from several threads, so all callers share one dictionary.
		/// </summary>
		private readonly Lazy<IReadOnlyOffsetsPerInputLevelDictionary> _lazyMusicOffsetData = new(CreateMusicAdaptationOffsetData);
		private readonly Lazy<IReadOnlyMultiplierPerInputLevelDictionary> _lazyMusicOffsetMultiplierData = new(CreateMusicAdaptationOffsetMultiplierData);

		private InvariantMusicAdaptationOffsetsDataProvider()
		{
		}

		/// <inheritdoc />
		public IReadOnlyDictionary<InputLevelCategory, IReadOnlyList<double>> GetMusicAdaptationOffsetData(IHearingAidConfiguration hearingAidConfiguration)
		{
			return _lazyMusicOffsetData.Value;
		}

		/// <inheritdoc />
		public IReadOnlyDictionary<InputLevelCategory, IReadOnlyDictionary<int, double>> GetMusicAdaptationOffsetMultiplierData(IHearingAidConfiguration hearingAidConfiguration)
		{
			return _lazyMusicOffsetMultiplierData.Value;
		}

		private static IReadOnlyOffsetsPerInputLevelDictionary CreateMusicAdaptationOffsetData()
		{
			// Every category holds 24 offsets. The first value is 5.1 and the last is 0 in all
			// three lists, while the values in between differ by level.
			return new Dictionary<InputLevelCategory, IReadOnlyList<double>>
			{
				[InputLevelCategory.Soft] = new[] { 5.1, 1.1, -6.3, -10.4, -10.0, -9.2, -7.8, -6.5, -4.6, -3.2, -2.9, -2.7, -2.5, -2.0, -1.4, -.8, .2, 1.9, 3.7, 3.4, 3.2, 3.0, 2.6, 0d },
				[InputLevelCategory.Moderate] = new[] { 5.1, 3.8, -3.3, -7.4, -7.2, -6.3, -4.8, -3.7, -2.5, -1.6, -1.1, -.8, -.4, 0, .5, .8, 1.8, 3.5, 5.3, 5.0, 4.8, 4.6, 2.7, 0d },
				[InputLevelCategory.Loud] = new[] { 5.1, 5.1, 2.5, -2.0, -2.9, -2.8, -2.7, -3.0, -3.3, -3.4, -3.4, -3.6, -3.7, -3.5, -3.0, -2.7, -1.6, .4, 2.4, 2.4, 3.8, 2.8, 1.3, 0d }
			};
		}

		private static IReadOnlyMultiplierPerInputLevelDictionary CreateMusicAdaptationOffsetMultiplierData()
		{
			// All three categories carry equal values, though each gets its own dictionary: key 2
			// gives 0.67, key 3 gives 0.34 and key 4 gives 0. Any other key is absent, so an
			// indexer lookup for, say, key 1 fails and TryGetValue returns false.
			return new Dictionary<InputLevelCategory, IReadOnlyDictionary<int, double>>
			{
				[InputLevelCategory.Soft] = new Dictionary<int, double> { { 2, 0.67 }, { 3, 0.34 }, { 4, 0 } },
				[InputLevelCategory.Moderate] = new Dictionary<int, double> { { 2, 0.67 }, { 3, 0.34 }, { 4, 0 } },
				[InputLevelCategory.Loud] = new Dictionary<int, double> { { 2, 0.67 }, { 3, 0.34 }, { 4, 0 } }
			};
		}
	}
}
