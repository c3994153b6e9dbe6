/*
 * A string-backed, open set of programmer kinds. Equality is by name, compared ordinally, so an
 * instance rebuilt from a stored name equals the static instance with that name. The == operator
 * goes through Equals, so IsBleProgrammer and IsWiredProgrammer also match such rebuilt instances.
 * Remote and VirtualWireless are in neither group, so both checks return false for them, as they
 * do for any other name.
 */
using System;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Programmers
{
    /// <summary>
    /// The kind of a programmer, identified by its name; the name is what saved programmers store,
    /// so two instances with the same name are the same type.
    /// </summary>
    public sealed class ProgrammerType : IEquatable<ProgrammerType>
    {
        public static readonly ProgrammerType HiPro = new ProgrammerType(nameof(HiPro));
        public static readonly ProgrammerType HiPro2 = new ProgrammerType(nameof(HiPro2));
        public static readonly ProgrammerType Speedport = new ProgrammerType(nameof(Speedport));
        public static readonly ProgrammerType NoahlinkWired = new ProgrammerType(nameof(NoahlinkWired));
        public static readonly ProgrammerType NoahlinkWireless = new ProgrammerType(nameof(NoahlinkWireless));
        public static readonly ProgrammerType NoahlinkWireless2 = new ProgrammerType(nameof(NoahlinkWireless2));
        public static readonly ProgrammerType Bluegiga = new ProgrammerType(nameof(Bluegiga));
        public static readonly ProgrammerType Nordic = new ProgrammerType(nameof(Nordic));
        public static readonly ProgrammerType ZenvaTec = new ProgrammerType(nameof(ZenvaTec));
        public static readonly ProgrammerType WindowsBluetooth = new ProgrammerType(nameof(WindowsBluetooth));
        public static readonly ProgrammerType Remote = new ProgrammerType(nameof(Remote));
        public static readonly ProgrammerType VirtualWired = new ProgrammerType(nameof(VirtualWired));
        public static readonly ProgrammerType VirtualWireless = new ProgrammerType(nameof(VirtualWireless));

        public ProgrammerType(string name)
        {
            Name = name.ThrowIfNullOrWhiteSpace(nameof(name));
        }

        public string Name { get; }

        /// <summary>
        /// Whether programmers of this type reach their devices over Bluetooth Low Energy.
        /// </summary>
        public bool IsBleProgrammer() =>
            this == Bluegiga || this == Nordic || this == NoahlinkWireless || this == NoahlinkWireless2 ||
            this == ZenvaTec || this == WindowsBluetooth;

        /// <summary>
        /// Whether programmers of this type reach their devices over a cable.
        /// </summary>
        public bool IsWiredProgrammer() =>
            this == HiPro || this == HiPro2 || this == Speedport || this == NoahlinkWired || this == VirtualWired;

        /// <summary>
        /// Ordinal comparison is case-sensitive: new ProgrammerType("hipro") is not equal to HiPro.
        /// </summary>
        public bool Equals(ProgrammerType other) => other is not null && string.Equals(Name, other.Name, StringComparison.Ordinal);

        public override bool Equals(object obj) => Equals(obj as ProgrammerType);

        /// <summary>
        /// Uses the same ordinal comparer as Equals, so equal names give equal hashes and sets or
        /// dictionaries keyed by type stay consistent.
        /// </summary>
        public override int GetHashCode() => StringComparer.Ordinal.GetHashCode(Name);

        public override string ToString() => Name;

        /// <summary>
        /// Handles null without calling Equals on it: null == null is true, and null == HiPro is
        /// false.
        /// </summary>
        public static bool operator ==(ProgrammerType left, ProgrammerType right) => left is null ? right is null : left.Equals(right);

        public static bool operator !=(ProgrammerType left, ProgrammerType right) => !(left == right);

        /// <summary>
        /// A null type converts to a null string, so it can be passed where a name string is
        /// expected without a separate null check.
        /// </summary>
        public static implicit operator string(ProgrammerType programmerType) => programmerType?.Name;
    }
}
