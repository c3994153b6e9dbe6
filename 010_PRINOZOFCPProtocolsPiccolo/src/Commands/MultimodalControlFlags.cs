/*
 * Multimodal control word; Pause is bit 8, value 256, in the high byte.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Commands
{
    using System;

    [Flags]
    public enum MultimodalControlFlags : ushort
    {
        None = 0,
        Pause = 1 << (8 + 0),
    }
}
