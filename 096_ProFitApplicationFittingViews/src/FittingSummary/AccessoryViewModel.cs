using System.Runtime.CompilerServices;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.FittingViews.FittingSummary;

/// <summary>
/// Plain auto-properties raise no change notification, so values must be set before binding.
/// </summary>
public class AccessoryViewModel : PropertyChangedViewModel
{

    /// <summary>
    /// Name of the accessory to be displayed.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Is the accessory available? Wx2 - accessory is compatable with the hearing aids.  Srx2 - Accessory is paired with HA.
    /// </summary>
    public bool IsEnabled { get; set; }

    /// <summary>
    /// Accessible id for the Name on AccessoryView
    /// </summary>
    public string LabelAutomationID { get; set; }

    /// <summary>
    /// Accessible id for the IsEnabled on AccessoryView
    /// </summary>
    public string ValueAutomationID { get; set; }
}
