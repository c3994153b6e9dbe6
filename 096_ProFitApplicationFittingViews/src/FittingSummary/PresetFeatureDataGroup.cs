/*
 * Groups preset feature rows under one navigation command and its tooltip, with a header flag and
 * an automation label object.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ProFit.Application.FittingViews.FittingSummary
{
	public class PresetFeatureDataGroup
	{
		public IList<PresetFeatureDataRow> Rows { get; set; }

		public System.Windows.Input.ICommand NavigationCommand { get; set; }

		public string NavigationToolTip { get; set; }

		public bool IsHeader { get; set; }

		public object AutomationLabel { get; set; }
	}
}
