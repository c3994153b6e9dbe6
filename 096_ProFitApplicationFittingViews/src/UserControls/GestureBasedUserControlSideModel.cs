/*
 * One side's gesture entry: the side, the gesture name and the ear-to-ear data.
 * GestureBasedUserControlModel uses the side to place the entry in its pair.
 */
using System.Windows.Markup;
using System.Xml.Serialization;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews.UserControls
{
	[ContentProperty("UserControlEarToEarData")]
	public class GestureBasedUserControlSideModel
	{
		[XmlAttribute]
		public FittingSide Side { get; set; }

		[XmlAttribute]
		public string Gesture { get; set; }

		[XmlElement("UserControlEarToEarData")]
		public UserControlEarToEarData UserControlEarToEarData { get; set; }
	}
}
