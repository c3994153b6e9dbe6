/*
 * Describes version information as chip id, application type, encryption and QSpy tracing support.
 * Ordering and equality both come from a single field-by-field comparison, and hashing and the ==
 * operators build on it.
 */
using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands
{
  public struct VersionInformation : IEquatable<VersionInformation>, IComparable<VersionInformation>
  {
    public VersionInformation(int chipId, int applicationType, bool isEncrypted, bool SupportsQSpyTracing)
    {
      ChipId = chipId;
      ApplicationType = applicationType;
      IsEncrypted = isEncrypted;
      // The parameter has the same name as the property, so this. is needed to assign the
      // property.
      this.SupportsQSpyTracing = SupportsQSpyTracing;
    }

    public int ChipId { get; }

    public int ApplicationType { get; }

    public bool IsEncrypted { get; }

    public bool SupportsQSpyTracing { get; }

    public bool Equals(VersionInformation other)
    {
      return CompareTo(other) == 0;
    }

    /// <summary>
    /// Fields are compared in the order chip id, encryption, tracing support, application type, and
    /// false sorts before true. For example, two values with equal chip ids are ordered by
    /// IsEncrypted before ApplicationType is looked at.
    /// </summary>
    public int CompareTo(VersionInformation other)
    {
      int result;
      if ((result = ChipId.CompareTo(other.ChipId)) != 0)
        return result;
      if ((result = IsEncrypted.CompareTo(other.IsEncrypted)) != 0)
        return result;
      if ((result = SupportsQSpyTracing.CompareTo(other.SupportsQSpyTracing)) != 0)
        return result;
      if ((result = ApplicationType.CompareTo(other.ApplicationType)) != 0)
        return result;
      return 0;
    }

    public override bool Equals(object obj)
    {
      // A null or differently typed object fails the type test and is unequal.
      if (!(obj is VersionInformation))
        return false;
      return Equals((VersionInformation)obj);
    }

    /// <summary>
    /// Hashing uses the same four fields as CompareTo, so values that compare equal hash equally.
    /// </summary>
    public override int GetHashCode()
    {
      unchecked
      {
        var hashCode = 1073676287;
        hashCode = (hashCode * 397) ^ ChipId.GetHashCode();
        hashCode = (hashCode * 397) ^ ApplicationType.GetHashCode();
        hashCode = (hashCode * 397) ^ IsEncrypted.GetHashCode();
        hashCode = (hashCode * 397) ^ SupportsQSpyTracing.GetHashCode();
        return hashCode;
      }
    }

    public static bool operator ==(VersionInformation left, VersionInformation right)
    {
      return left.Equals(right);
    }

    public static bool operator !=(VersionInformation left, VersionInformation right)
    {
      return !(left == right);
    }
  }
}
