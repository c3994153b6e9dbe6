/*
 * Shows or cancels a message per side. Closed reports the side with its dialog result, and
 * LastResult holds a pair of the same shape.
 */
using ProFit.Framework.Components;
using Shared.Framework.MVVM;
using System;

namespace ProFit.Application.FittingLogicCore;

public interface ISideAwareMessageHandler 
{
    void ShowMessage(FittingSide side);
    void CancelMessageForSide(FittingSide side);
    event EventHandler<(FittingSide fittingSide, DialogResult result)> Closed;
    (FittingSide Side, DialogResult Result) LastResult { get; }
}
