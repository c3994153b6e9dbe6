/*
 * Transform error flags. Bits 1 to 32 are contiguous, then ViewTransform jumps to 256.
 */
using System;

namespace ProFit.Setup.Uninstall
{
    [Flags]
    internal enum MsiTransformError
    {
        None = 0,
        AddExistingRow = 1,
        DelMissingRow = 2,
        AddExistingTable = 4,
        DelMissingTable = 8,
        UpdateMissingRow = 16,
        ChangeCodePage = 32,
        ViewTransform = 256
    }
}
