/*
 * An indicator that can be played asynchronously and that lists the parameter identifiers tied to
 * it.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Serialization.Parameters;
using PRINOZO.FCP.FirmwareServices.DspChannels;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PRINOZO.FCP.FirmwareServices.ToneGeneration
{
    public interface IDemoIndicator
    {
        Task PlayAsync();
        IEnumerable<ParameterIdentifier> AssociatedParameters { get; }
    }
}
