/*
 * Serializable report model holding the per-gesture rows and the side being shown; only the side
 * is set through the base view model's SetProperty.
 */
using ProFit.Framework.Components;
using Zenrovio.Shared.Framework.MVVM;
using System.Xml.Serialization;

namespace ProFit.Application.FittingViews.UserControls;

[XmlRoot(Namespace = "clr-namespace:ProFit.Application.FittingViews.UserControls;assembly=ProFit.App")]
public class UserControlsReportControlModel : PropertyChangedViewModel
{
    private FittingSide currentSide;

    /// <summary>
    /// The XML element name becomes "UserControlsReportControlModel.Gestures"; setting this list
    /// does not go through SetProperty.
    /// </summary>
    [XmlArray(nameof(UserControlsReportControlModel) + "." + nameof(Gestures))]
    public List<GestureBasedUserControlModel> Gestures { get; set; }

    [XmlAttribute]
    public FittingSide CurrentSide
    {
        get { return currentSide; }
        set { SetProperty(ref currentSide, value, nameof(CurrentSide)); }
    }
}
