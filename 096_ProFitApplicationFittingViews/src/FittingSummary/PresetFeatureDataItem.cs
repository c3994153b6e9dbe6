/*
 * One cell of a preset feature row, with its template name, data, row name and automation label.
 */
using System.Windows;
using System.Xml.Serialization;

namespace ProFit.Application.FittingViews.FittingSummary
{
	public class PresetFeatureDataItem
	{
		public PresetFeatureDataItem()
		{
			// Items are centred unless a caller sets another alignment after construction.
			this.HorizontalAlignment = HorizontalAlignment.Center;
		}

		public string TemplateName { get; set; }
		public object Data { get; set; }
		public bool IsDirectionalityData { get; set; }
		public HorizontalAlignment HorizontalAlignment { get; set; }
		public string RowName { get; set; }
		public string AutomationLabel { get; set; }
	}
}
