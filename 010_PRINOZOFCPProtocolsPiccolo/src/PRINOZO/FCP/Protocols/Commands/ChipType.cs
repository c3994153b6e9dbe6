using System;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Commands
{
    /// <summary>
    /// Class for storing hearing aid device Chip Types.
    /// </summary>
    public class ChipType : IEquatable<ChipType>
    {
        /// <summary>
        /// The three well-known chip types are created lazily on first use and then shared.
        /// </summary>
        private static ChipType? _ezairo;
        private static ChipType? _roxo;
        private static ChipType? _sonnet;

        private readonly string _name;

        /// <summary>
        /// Initializes a new instance of the <see cref="ChipType"/> class.
        /// </summary>
        /// <param name="name">Chip type display name.</param>
        public ChipType(string name)
        {
            // A null name is rejected, so equality and hashing can rely on a name being present.
            _name = name ?? throw new ArgumentNullException(nameof(name));
        }

        /// <summary>Gets the ezairo.</summary>
        /// <value>The ezairo.</value>
        public static ChipType Ezairo => ThreadSafe.LazyInit(ref _ezairo, () => new ChipType("Ezairo"));

        /// <summary>Gets the Roxo.</summary>
        /// <value>The Roxo.</value>
        public static ChipType Roxo => ThreadSafe.LazyInit(ref _roxo, () => new ChipType("Roxo"));

        /// <summary>Gets the sonnet.</summary>
        /// <value>The sonnet.</value>
        public static ChipType Sonnet => ThreadSafe.LazyInit(ref _sonnet, () => new ChipType("Sonnet"));

        /// <inheritdoc />
        public override string ToString() => _name;

        #region Equals

        /// <inheritdoc />
        public static bool operator ==(ChipType? a, ChipType? b) => Equals(a, b);

        /// <inheritdoc />
        public static bool operator !=(ChipType? a, ChipType? b) => !Equals(a, b);

        /// <inheritdoc />
        public bool Equals(ChipType? other) => other != null && _name == other._name;

        /// <inheritdoc />
        public override bool Equals(object? obj) => Equals(obj as ChipType);

        /// <inheritdoc />
        public override int GetHashCode() => _name?.GetHashCode() ?? 0;

        #endregion Equals
    }
}
