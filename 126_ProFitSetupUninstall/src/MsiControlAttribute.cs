/*
 * Windows Installer control attribute bits. The low bits from Visible to LeftScroll are common,
 * and BiDi combines RightAligned, RTLRO and LeftScroll into 0xE0. Bits from 0x10000 up are reused
 * for each control kind, so Transparent, MultiLine, Progress95, RemovableVolume, Sorted and
 * ImageHandle all equal 0x10000, and Enum.ToString cannot tell them apart. IconSize48 is 0x600000,
 * both icon-size bits set.
 */
using System;

namespace ProFit.Setup.Uninstall
{
    [Flags]
    internal enum MsiControlAttribute
    {
        Visible = 1,
        Enabled = 2,
        Sunken = 4,
        Indirect = 8,
        Integer = 0x10,
        RTLRO = 0x20,
        RightAligned = 0x40,

        LeftScroll = 0x80,
        BiDi = (RightAligned | RTLRO | LeftScroll),

        Transparent = 0x10000,
        NoPrefix = 0x20000,
        NoWrap = 0x40000,
        FormatSize = 0x80000,
        UsersLanguage = 0x100000,

        MultiLine = 0x10000,
        PasswordInput = 0x200000,
        Progress95 = 0x10000,

        RemovableVolume = 0x10000,
        FixedVolume = 0x20000,
        RemoteVolume = 0x40000,
        CDRomVolume = 0x80000,
        RAMDiskVolume = 0x100000,
        FloppyVolume = 0x200000,
        ShowRollbackCost = 0x400000,

        Sorted = 0x10000,
        ComboList = 0x20000,

        ImageHandle = 0x10000,
        PushLike = 0x20000,
        Bitmap = 0x40000,
        Icon = 0x80000,
        FixedSize = 0x100000,
        IconSize16 = 0x200000,
        IconSize32 = 0x400000,
        IconSize48 = (IconSize16 | IconSize32),
        HasBorder = 0x1000000,
    }

}
