/*
 * Finds at most one HI-PRO programmer. It asks the detection strategy whether a programmer
 * responds, then wraps the reported version in a HiProProgrammer only if that version is USB,
 * high-speed or has "2" in its name. Tests can supply the strategy through the internal
 * constructor, and IsComponentSupportedFor decides when this detector is used at all.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers.HiPro.DetectionStrategy;

namespace PRINOZO.FCP.Programmers.HiPro
{
    /// <summary>
    /// Provides HI-PRO programmer serial number detection
    /// </summary>
    public class HiProProgrammerDetector : ProgrammerHardwareDetector<HiProProgrammer>
    {
        [SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "False flag, context is checked for null by the calling code")]
        private readonly IHiProDetectionStrategy _detectionStrategy;

        /// <summary>
        /// Initializes a new instance of the <see cref="HiProProgrammerDetector"/> class.
        /// </summary>
        public HiProProgrammerDetector() : this(null)
        {
        }
                
        /// <summary>
        /// Initializes a new instance of the <see cref="HiProProgrammerDetector"/> class.
        /// </summary>
        /// <param name="detectionStrategy">The detection strategy.</param>
        internal HiProProgrammerDetector(IHiProDetectionStrategy detectionStrategy = null)
        {
            // A null strategy falls back to HiProDetectionStrategy, which checks in this process
            // or through the separate host process, depending on ProgrammerHostSettings.
            _detectionStrategy = detectionStrategy ?? new HiProDetectionStrategy();
        }

        /// <inherited/>
        public override bool IsComponentSupportedFor(ProgrammerHardwareDetectionContext context)
        {
            // Any one condition is enough. For example, a context asking only for
            // ProgrammerType.HiPro2 with no Wired flag still returns true.
            return context.CommunicationMethods.HasFlag(ProgrammerCommunicationMethods.Wired) ||
                   context.ProgrammerTypes.Contains(ProgrammerType.HiPro) ||
                   context.ProgrammerTypes.Contains(ProgrammerType.HiPro2);
        }

        /// <inherited/>
        public override async Task<HiProProgrammer[]> DiscoverHardwareProgrammersAsync(ICategorizedLogger logger, ICommonDataPath commonDataPath, CancellationToken cancellationToken = default)
        {
            var programmers = new System.Collections.Generic.List<HiProProgrammer>();

            // Deconstructs the Tuple<bool, HiProVersion> that the strategy returns.
            var (isResponsive, version) = await _detectionStrategy.IsProgrammerRespondingAsync(logger).ConfigureAwait(false);

            if (isResponsive)
            {
                // A serial, non-high-speed version whose name has no "2" is only logged as a
                // warning, so the result stays empty.
                if (version.IsUsb || version.SupportsHighSpeed || version.Name.Contains("2"))
                {
                    logger.Info(FormattableString.Invariant($"Discovered HiPro {version}"));
                    programmers.Add(new HiProProgrammer(version));
                }
                else
                {
                    logger.Warn(FormattableString.Invariant($"Discovered unsupported serial HiPro {version}"));
                }
            }

            // Holds zero or one programmer; it is empty when nothing responds or the version is
            // unsupported.
            return programmers.ToArray();
        }
    }
}
