/*
 * Declares two events raised after a memory copy, one for each copy direction.
 */
using System;

namespace ProFit.Application.FittingViews
{
    public interface IAlertPostMemoryCopy
    {
        event EventHandler PostCopyRtoL;
        event EventHandler PostCopyLtoR;
    }
}
