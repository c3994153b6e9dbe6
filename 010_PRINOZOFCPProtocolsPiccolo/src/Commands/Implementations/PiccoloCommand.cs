/*
 * Holds one Piccolo command as its service type, its raw bytes and whether it needs the
 * programming lock, with value equality over those three fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations
{
  public class PiccoloCommand : IPiccoloCommand, IEquatable<PiccoloCommand>
  {
    public PiccoloServiceType Service { get; }
    public bool IsProgrammingLockRequired { get; }
    public IReadOnlyList<byte> CommandBytes { get; }

    public PiccoloCommand(PiccoloServiceType service, IReadOnlyList<byte> commandBytes, bool isProgrammingLockRequired)
    {
      Service = service;
      CommandBytes = commandBytes;
      IsProgrammingLockRequired = isProgrammingLockRequired;
    }

    public bool Equals(PiccoloCommand other)
    {
      if (other == null)
        return false;

      if (Service != other.Service)
        return false;

      if (IsProgrammingLockRequired != other.IsProgrammingLockRequired)
        return false;

      // Bytes are compared element by element, so two commands built separately with the same
      // content are equal. Derived types are compared on these three fields only.
      return CommandBytes.SequenceEqual(other.CommandBytes);
    }

    public override bool Equals(object obj)
    {
      // A null argument, or an object that is not a PiccoloCommand, becomes null through the as
      // cast and compares unequal.
      return Equals(obj as PiccoloCommand);
    }

    public override string ToString()
    {
      return Service.ToString() + ": " + CommandBytes.ToHexString(" ");
    }

    public override int GetHashCode()
    {
      // With unchecked, overflow in the multiply-by-397 and xor fold wraps around instead of
      // throwing.
      unchecked
      {
        var hashCode = 1073676287;
        hashCode = (hashCode * 397) ^ Service.GetHashCode();
        hashCode = (hashCode * 397) ^ EnumerableExtensions.GetHashCode<byte>(CommandBytes);
        hashCode = (hashCode * 397) ^ IsProgrammingLockRequired.GetHashCode();
        return hashCode;
      }
    }
  }
}
