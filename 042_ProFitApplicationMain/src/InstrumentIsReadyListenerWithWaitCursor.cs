/*
 * Extends the base instrument-ready listener so the main view shows a wait cursor for as long as
 * the listener is bound to communication events.
 */
using ProFit.Application.FittingLogicCore;
using ProFit.Framework.Components;
using ProFit.Framework.Communications.FittingInterfacesAndTypes;
using Zenrovio.Shared.Controls.WPF;

namespace ProFit.Application.Main
{
    /// <summary>
    /// ProFit-specific InstrumentIsReadyListener that changes to a wait cursor
    /// while this listener is bound.
    /// </summary>
    class InstrumentIsReadyListenerWithWaitCursor : InstrumentIsReadyListener
    {
        public InstrumentIsReadyListenerWithWaitCursor(FittingSide side,
            ICommunicationsServiceProvider commServices,
            SideOperation instrumentReady)
            : base(side, commServices, instrumentReady)
        {
        }

        protected override void OnBindToCommEvents()
        {
            // The cursor is set before the base binding runs, so the wait cursor is already
            // showing when event handling begins.
            ProFitController.Instance.View.SetCursor( CursorType.Wait );

            base.OnBindToCommEvents();
        }

        protected override void OnUnbindFromCommEvents()
        {
            // Passes the same Wait type that was used when binding, then lets the base class
            // unbind.
            ProFitController.Instance.View.RestoreCursor( CursorType.Wait );

            base.OnUnbindFromCommEvents();
        }
    }
}
