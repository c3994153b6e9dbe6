/*
 * Checks, enters and signals changes to CROS demo mode.
 */
using System;

namespace ProFit.Application.FittingLogicCore;

public interface ICrosDemoMode
{
    bool EnterCrosDemoMode();
    bool OkToEnterDemoMode { get; }
    event EventHandler DemoModeChanged;
}
