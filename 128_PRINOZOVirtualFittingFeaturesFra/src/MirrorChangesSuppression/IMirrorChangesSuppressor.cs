using System;

namespace PRINOZO.VirtualFitting.Features.Framework.MirrorChangesSuppression
{
    /// <summary>
    /// While a transaction it begins is open, changes are not mirrored to the other side's hearing aid.
    /// </summary>
    public interface IMirrorChangesSuppressor
    {
        bool AreMirrorChangesSuppressed { get; }

        IDisposable BeginSuppressMirrorChangesTransaction();
    }
}
