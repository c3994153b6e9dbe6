/*
 * Wraps a map from preset number to PresetInfo and, in the constructor, sorts its keys into four
 * lists: all presets, fitting presets, mobile presets and auto-streaming presets. Every
 * IReadOnlyDictionary member simply forwards to the wrapped map. The lists are copies made once,
 * so later changes to the source map are not reflected in them.
 */
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using System.Collections;
using System.Collections.Generic;
using System.Linq;


namespace PRINOZO.VirtualFitting.DataAccess.SQLite
{
	internal class PresetConfiguration : IPresetConfiguration, IReadOnlyDictionary<int, PresetInfo>
	{
		/// <summary>
		/// The setters are public, so a caller can replace these lists after construction, and they
		/// then no longer match the wrapped dictionary.
		/// </summary>
		public IReadOnlyCollection<int> ProductPresets { get; set; }

		public IReadOnlyCollection<int> FittingPresets { get; set; }

		public IReadOnlyCollection<int> MobilePresets { get; set; }

		public IReadOnlyCollection<int> AutoStreamingPresets { get; set; }

		private readonly IReadOnlyDictionary<int, PresetInfo> _presetConfigurationData;

		public PresetConfiguration(IReadOnlyDictionary<int, PresetInfo> presetConfigurationData)
		{
			// A null argument fails on the next line when its Keys are read.
			_presetConfigurationData = presetConfigurationData;
			ProductPresets = presetConfigurationData.Keys.ToList();
			// A fitting preset is kept unless it plays input-referred speech without being
			// auto-streaming. For example, IsFitting plus IsInputReferredSpeechPlayback with
			// IsAutoStreaming false is excluded, but the same preset with IsAutoStreaming true
			// stays.
			FittingPresets = presetConfigurationData.Where(x => x.Value.IsFitting && !IsInputReferredSpeechAndNotAutoStreaming(x.Value))
			                                        .Select(kvp => kvp.Key)
			                                        .ToList();
			MobilePresets = presetConfigurationData.Where(x => x.Value.IsMobile).Select(kvp => kvp.Key).ToList();
			AutoStreamingPresets = presetConfigurationData.Where(x => x.Value.IsAutoStreaming)
			                                              .Select(kvp => kvp.Key)
			                                              .ToList();
		}

		/// <summary>
		/// Mobile is not counted when determining which Speech Detection Filter to apply. Mobile has its own filters
		/// </summary>
		/// <param name="preset"></param>
		/// <returns></returns>
		private static bool IsInputReferredSpeechAndNotAutoStreaming(PresetInfo preset)
		{
			// This is used only by the FittingPresets filter in the constructor.
			return preset.IsInputReferredSpeechPlayback && !preset.IsAutoStreaming;
		}

		#region IReadOnlyDictionary<int, PresetInfo>
		/// <summary>
		/// Enumeration, count and lookups behave exactly as the wrapped dictionary does, including
		/// for missing keys.
		/// </summary>
		public IEnumerator<KeyValuePair<int, PresetInfo>> GetEnumerator() => _presetConfigurationData.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

		public int Count => _presetConfigurationData.Count;

		public bool ContainsKey(int key) => _presetConfigurationData.ContainsKey(key);

		public bool TryGetValue(int key, out PresetInfo value) => _presetConfigurationData.TryGetValue(key, out value);

		public PresetInfo this[int key] => _presetConfigurationData[key];

		public IEnumerable<int> Keys => _presetConfigurationData.Keys;

		public IEnumerable<PresetInfo> Values => _presetConfigurationData.Values;

		#endregion IReadOnlyDictionary<int, PresetInfo>
	}
}
