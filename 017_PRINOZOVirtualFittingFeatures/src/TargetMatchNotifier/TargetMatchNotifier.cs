/*
 * Tracks whether a target match is running and holds its context meanwhile.
 * TargetMatchInProgressChanged is raised only when the flag actually flips, so a repeated start or
 * a repeated complete is ignored. A second start also keeps the first context.
 */
using System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Features.TargetMatchNotifier
{
    public class TargetMatchNotifier : ITargetMatchNotifier, ITargetMatchNotifierTargetMatchServiceAccess
    {
        public bool TargetMatchInProgress { get; private set; } = false;

        public event EventHandler TargetMatchInProgressChanged;

        public TargetMatchContext? TargetMatchContext { get; private set; } = null;

        public void NotifyTargetMatchStarted(TargetMatchContext targetMatchContext)
        {
            if (TargetMatchInProgress)
            {
                return;
            }

            // The context is stored before the flag is set and the event fires, so handlers can
            // already read it.
            TargetMatchContext = targetMatchContext;
            TargetMatchInProgress = true;
            TargetMatchInProgressChanged?.Invoke(this, EventArgs.Empty);
        }

        public void NotifyTargetMatchComplete()
        {
            if (!TargetMatchInProgress)
            {
                return;
            }
            TargetMatchContext = null;
            TargetMatchInProgress = false;
            TargetMatchInProgressChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
