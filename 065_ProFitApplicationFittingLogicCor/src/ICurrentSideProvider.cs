/*
 * Holds the settable side in focus with its change event, plus the CROS transmitter side and
 * whether its data shows.
 */
using ProFit.Framework.Components;
using System;

namespace ProFit.Application.FittingLogicCore;

public interface ICurrentSideProvider
{
    FittingSide CurrentSide { get; set; }
    event EventHandler CurrentSideChanged;

    FittingSide CrosTransmitterSide { get; }
    bool ShowCrosTransmitterData { get; }
}
