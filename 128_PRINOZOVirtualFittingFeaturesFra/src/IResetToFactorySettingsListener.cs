/*
 * Marks a reset to factory settings as in progress through a returned disposable transaction.
 */
using System;

namespace PRINOZO.VirtualFitting.Features.Framework
{
    public interface IResetToFactorySettingsListener
    {
        IDisposable BeginResetToFactorySettingsTransaction();

        bool IsResetToFactorySettingsInProgress { get; }
    }
}
