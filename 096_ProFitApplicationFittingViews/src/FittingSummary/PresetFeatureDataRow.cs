/*
 * One preset feature row: its cell items plus the feature, which can be set only within this
 * assembly.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ProFit.Application.FittingViews.FittingSummary
{
	public class PresetFeatureDataRow
	{
		public IList<PresetFeatureDataItem> Items { get; set; }

		public FittingSummaryPresetFeature MemoryFeature { get; internal set; }
	}
}
