using System;

namespace PRINOZO.VirtualFitting.Features.Tinnitus
{
    /// <summary>
    /// Groups changes of the tinnitus level controls, so that the rules between them run once at the end.
    /// </summary>
    public interface ITinnitusTransactionAccess
    {
        IDisposable BeginTinnitusTransaction();
    }
}
