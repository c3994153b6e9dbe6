/*
 * Base class for firmware protocols. It combines a component container with command-list access
 * and disposal, while subclasses decide which application ids they serve and describe their memory
 * banks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Protocols.Exceptions;

namespace PRINOZO.FCP.Protocols
{
    /// <summary>
    /// This is the HI-A2 device Protocol class.
    /// </summary>
    public abstract class Protocol : ComponentContainer, IProtocol, IBuildDependentCommandSet, IDisposable
    {
        /// <summary>
        /// Inclusive range check: 148 and 159 return true, while 147 and 160 return false.
        /// </summary>
        public static bool IsPiccoloProtocolApplicationId(int applicationId) => 148 <= applicationId && applicationId <= 159;

        public IEnumerable<object> GetCommandList()
        {
            // ToList builds a new list, so callers get a snapshot rather than Commands itself.
            return Commands.ToList<object>();
        }

        public static readonly string LoggingCategory = "Protocol";

        public abstract bool IsProtocolApplicableToApplicationId(int applicationId);

        public abstract Dictionary<MemoryIdentifier, MemoryProperties> MemoryBankProperties { get; }

        /// <summary>
        /// Explicit interface member that only forwards to the container's own implementation.
        /// </summary>
        DependencyResolvingContainer IBuildDependentCommandSet.BuildDependentCommandSet(object[] commands, ICategorizedLogger logger, object[] privateCommands) => base.BuildDependentCommandSet(commands, logger, privateCommands);

        protected abstract void Dispose(bool disposing);

        public void Dispose()
        {
            // Calls the subclass override with disposing set to true; no call passing false occurs
            // in this class.
            Dispose(true);
        }
    }
}
