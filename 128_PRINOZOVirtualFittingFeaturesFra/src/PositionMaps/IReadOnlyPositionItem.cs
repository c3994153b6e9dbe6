using System.Collections.Generic;

namespace PRINOZO.VirtualFitting.Features.Framework.PositionMaps
{
    /// <summary>
    /// The parameter values, label and enabled state of one position of a position map.
    /// </summary>
    public interface IReadOnlyPositionItem
    {
        IReadOnlyList<object> ParameterValues { get; }
        string LabelStringKey { get; }
        bool Enabled { get; }
    }
}
