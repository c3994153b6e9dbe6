using ProFit.Framework.Components;
using System;

namespace ProFit.Application.FittingLogicCore.FittingAdjustments
{
    /// <summary> This is the event args for when the adjustment position fails to change. </summary>
    public class AdjustmentPositionChangeFailedEventArgs : EventArgs
    {
        /// <summary> Ctor</summary>
        public AdjustmentPositionChangeFailedEventArgs(FittingSide side, string errorMessage)
        {
            // Side identifies which ear's device rejected the change.
            Side = side;
            ErrorMessage = errorMessage;
        }

        /// <summary> Read/Write access to the side</summary>
        public FittingSide Side { get; set; }

        /// <summary> Read/Write access to the error message</summary>
        public string ErrorMessage { get; set; }
    }
}
