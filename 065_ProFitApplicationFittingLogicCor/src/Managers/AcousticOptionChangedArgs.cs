/*
 * Event arguments carrying one AcousticOptionChangeType, set once in the constructor and never
 * changed afterwards.
 */
using System;

namespace ProFit.Application.FittingLogicCore.Managers;

public class AcousticOptionChangedArgs : EventArgs
{
    public readonly AcousticOptionChangeType ChangeType;

    public AcousticOptionChangedArgs(AcousticOptionChangeType changeType)
    {
        ChangeType = changeType;
    }
}
