using System;

namespace PRINOZO.VirtualFitting.Features.Framework.PositionMaps
{
    /// <summary>
    /// A position item whose label and enabled state can change; each change raises <see cref="Changed"/>.
    /// </summary>
    public interface IPositionItem : IReadOnlyPositionItem
    {
        event EventHandler Changed;

        new string LabelStringKey { get; set; }
        new bool Enabled { get; set; }

        IPositionItem Clone();
    }
}
