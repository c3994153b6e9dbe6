/*
 * Wraps the current reserve output adjustment, exposes its position, and re-raises its
 * PositionChanged as ReserveOutputPositionChanged with the original sender and arguments.
 */
using System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.Tinnitus.Implementation
{
    public class TinnitusReserveOutputProvider : ITinnitusReserveOutputProvider
    {
        private IAdjustment<Int32> _reserveOutput;

        public IAdjustment<Int32> ReserveOutput
        {
            get => _reserveOutput;
            set
            {
                // The handler is detached from the previous adjustment before the new one is
                // stored, so only the current adjustment forwards its changes.
                if (_reserveOutput != null)
                    _reserveOutput.PositionChanged -= ReserveOutput_PositionChanged;

                _reserveOutput = value;
                _reserveOutput.PositionChanged += ReserveOutput_PositionChanged;
            }
        }

        private void ReserveOutput_PositionChanged(object sender, PositionChangedEventArgs<Int32> e)
        {
            ReserveOutputPositionChanged?.Invoke(sender, e);
        }

        /// <summary>
        /// Reads the position of whichever adjustment was assigned most recently.
        /// </summary>
        public Int32 ReserveOutputValue => _reserveOutput.Position;

        public event EventHandler ReserveOutputPositionChanged;
    }
}
