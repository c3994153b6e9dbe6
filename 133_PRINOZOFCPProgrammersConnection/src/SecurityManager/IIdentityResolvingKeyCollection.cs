using System;
using System.Collections.Generic;

namespace PRINOZO.FCP.Programmers.Connection.SecurityManager
{
    /// <summary>
    /// The sixteen bytes of an identity resolving key.
    /// </summary>
    public interface IIdentityResolvingKeyCollection : IReadOnlyCollection<byte>, IEquatable<IIdentityResolvingKeyCollection>, IComparable<IIdentityResolvingKeyCollection>
    {
    }
}
