using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Logging;
using YAXLib;

namespace PRINOZO.FCP.Programmers
{
    /// <summary>
    /// Finds the programmers of one kind that are attached to this computer, and restores saved ones.
    /// </summary>
    public abstract class ProgrammerHardwareDetector
    {
        /// <summary>
        /// Whether this detector serves the communication methods or programmer types asked for.
        /// </summary>
        public abstract bool IsComponentSupportedFor(ProgrammerHardwareDetectionContext context);

        /// <summary>
        /// Finds the attached programmers of this detector's kind.
        /// </summary>
        public abstract Task<IProgrammer[]> DiscoverProgrammersAsync(ICategorizedLogger logger, ICommonDataPath commonDataPath, CancellationToken cancellationToken = default);

        /// <summary>
        /// Restores a programmer from the text that <see cref="IProgrammer.Serialize"/> gave.
        /// </summary>
        public abstract IProgrammer DeserializeProgrammer(string serialized = null);
    }

    /// <summary>
    /// A detector for programmers of type <typeparamref name="TProgrammer"/>.
    /// </summary>
    public abstract class ProgrammerHardwareDetector<TProgrammer> : ProgrammerHardwareDetector
        where TProgrammer : class, IProgrammer
    {
        public abstract Task<TProgrammer[]> DiscoverHardwareProgrammersAsync(ICategorizedLogger logger, ICommonDataPath commonDataPath, CancellationToken cancellationToken = default);

        public override async Task<IProgrammer[]> DiscoverProgrammersAsync(ICategorizedLogger logger, ICommonDataPath commonDataPath, CancellationToken cancellationToken = default)
        {
            var programmers = await DiscoverHardwareProgrammersAsync(logger, commonDataPath, cancellationToken).ConfigureAwait(false);
            return programmers.Cast<IProgrammer>().ToArray();
        }

        /// <summary>
        /// Reads the XML that <see cref="Programmer.Serialize"/> writes back into a <typeparamref name="TProgrammer"/>.
        /// </summary>
        public override IProgrammer DeserializeProgrammer(string serialized = null)
        {
            return (TProgrammer)new YAXSerializer(typeof(TProgrammer)).Deserialize(serialized);
        }
    }
}
