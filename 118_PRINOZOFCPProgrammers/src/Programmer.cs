/*
 * Abstract base for a programmer identified by its type and serial, which it uses for equality and
 * hashing. It serializes itself with YAXLib and sends the Open overloads that take no logger on to
 * Logger.Common().
 */
namespace PRINOZO.FCP.Programmers
{
    using System.Threading;
    using System.Threading.Tasks;

    using PRINOZO.Common.ComponentFramework.Data;
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.Common.Logging;

    using YAXLib;

    public abstract class Programmer : IProgrammer
    {
        public abstract ProgrammerType ProgrammerType { get; }

        public abstract ProgrammerCommunicationMethods CommunicationType { get; }

        public abstract string Serial { get; }

        public IProgrammerConnection Open(ICommonDataPath commonDataPath)
        {
            return Open(commonDataPath, Logger.Common());
        }

        public Task<IProgrammerConnection> OpenAsync(ICommonDataPath commonDataPath, CancellationToken cancellationToken = default)
        {
            return OpenAsync(commonDataPath, Logger.Common(), cancellationToken);
        }

        public abstract IProgrammerConnection Open(ICommonDataPath commonDataPath, Logger logger);

        public abstract Task<IProgrammerConnection> OpenAsync(ICommonDataPath commonDataPath, Logger logger, CancellationToken cancellationToken = default);

        public string Serialize()
        {
            // Using the runtime type makes the members of the concrete subclass part of the
            // output.
            var ys = new YAXSerializer(GetType());
            return ys.Serialize(this);
        }

        public override bool Equals(object obj)
        {
            // Any IProgrammer can compare equal, not only Programmer subclasses; the same type and
            // serial mean equal.
            var other = obj as IProgrammer;
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return ProgrammerType == other.ProgrammerType &&
                   Serial == other.Serial;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Hashes the same two fields as Equals: ((17 * 29) + serialHash) * 29 + typeHash,
                // which is (493 + serialHash) * 29 + typeHash, wrapping on overflow. A null serial
                // counts as 0.
                return ((17 * 29) + (Serial?.GetHashCode() ?? 0)) * 29 + ProgrammerType.GetHashCode();
            }
        }

        public static bool operator ==(Programmer first, Programmer second)
        {
            // object.Equals returns true for two nulls and false for one, and otherwise calls the
            // override above.
            return Equals(first, second);
        }

        public static bool operator !=(Programmer first, Programmer second)
        {
            return !(first == second);
        }
    }
}
