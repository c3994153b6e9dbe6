/*
 * Stores the current side, the CROS transmitter side and the display flag as plain properties;
 * setting them never raises CurrentSideChanged.
 */
using ProFit.Application.FittingLogicCore;
using ProFit.Framework.Components;

namespace ProFit.Application.Main;

public class DummySideProvider : ICurrentSideProvider
{
    public FittingSide CurrentSide { get; set; }

    public event EventHandler CurrentSideChanged;

    public FittingSide CrosTransmitterSide { get; set; }

    public bool ShowCrosTransmitterData { get; set; }
}
