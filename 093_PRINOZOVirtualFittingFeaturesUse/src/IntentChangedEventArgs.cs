/*
 * Event data recording an intent change as the user control function type before and after, plus
 * whether it happened while deserializing. All three values are set once in the constructor and
 * are only read afterwards.
 */
using System;

namespace PRINOZO.VirtualFitting.Features.UserControls
{
    public class IntentChangedEventArgs : EventArgs
    {
        public UserControlFunctionType OldUserControlFunctionType { get; }
        public UserControlFunctionType NewUserControlFunctionType { get; }
        public bool IsDeserilaizing { get; }

        public IntentChangedEventArgs(UserControlFunctionType oldUserControlFunctionType,
            UserControlFunctionType newUserControlFunctionType, bool isDeserilaizing)
        {
            OldUserControlFunctionType = oldUserControlFunctionType;
            NewUserControlFunctionType = newUserControlFunctionType;
            IsDeserilaizing = isDeserilaizing;
        }
    }
}
