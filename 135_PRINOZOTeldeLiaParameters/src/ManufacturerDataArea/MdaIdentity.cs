using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.TeldeLia.Parameters.ManufacturerDataArea
{
    /// <summary>
    /// An enumeration for valid MDA zone identities.
    /// </summary>
    public class MdaIdentity : StringEnumerationBase<MdaIdentity>
    {
        /// <summary>
        /// Filled once on first access to All, so the list always holds the three zones in the
        /// order Fitting, Audiology, Engineering.
        /// </summary>
        private static IReadOnlyList<MdaIdentity> _all;

        /// <summary>
        /// Gets the list of all valid MDA identities.
        /// </summary>
        public static IReadOnlyList<MdaIdentity> All => ThreadSafe.LazyInit(ref _all, () => new []{Fitting, Audiology, Engineering});

        /// <summary>
        /// Initializes a new instance of the <see cref="MdaIdentity"/> class for every field so that
        /// assignment to them work.
        /// </summary>
        public MdaIdentity() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="MdaIdentity"/> class.
        /// </summary>
        /// <param name="name">The name of the enumeration string value.</param>
        public MdaIdentity(string name)
            : base(name)
        {
        }

        /// <summary>
        /// Gets the MDA identity value for identifying the "Fitting" MDA of a firmware image.
        /// </summary>
        public static MdaIdentity Fitting { get; } = new MdaIdentity("Fitting");

        /// <summary>
        /// Gets the MDA identity value for identifying the "Audiology" MDA of a firmware image.
        /// </summary>
        public static MdaIdentity Audiology { get; } = new MdaIdentity("Audiology");

        /// <summary>
        /// Gets the MDA identity value for identifying the "Engineering" MDA of a firmware image.
        /// </summary>
        public static MdaIdentity Engineering { get; } = new MdaIdentity("Engineering");
    }
}
