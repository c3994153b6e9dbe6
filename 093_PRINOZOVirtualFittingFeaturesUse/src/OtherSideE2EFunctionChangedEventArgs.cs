/*
 * Event data naming the UserControlOtherSideE2EFunction that changed; it is set once in the
 * constructor and cannot be reassigned.
 */
using System;

namespace PRINOZO.VirtualFitting.Features.UserControls
{
    public class OtherSideE2EFunctionChangedEventArgs : EventArgs
    {
        public UserControlOtherSideE2EFunction ChangedFunction { get; }

        public OtherSideE2EFunctionChangedEventArgs(UserControlOtherSideE2EFunction changedFunction)
        {
            ChangedFunction = changedFunction;
        }
    }
}
