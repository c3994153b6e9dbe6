using System.Collections.Generic;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.Common.Extensions;

using PRINOZO.Common.Definition.FirmwareStructures;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Reply to a V2 feature command.
    /// </summary>
    public interface IUiExecFeatureV2Response
    {
        UiErrorCodes ReturnCode { get; }
        /// <summary>
        /// Matches the RequestId in the feature-completed notification for this request.
        /// </summary>
        byte RequestId { get; }

        /// <summary>
        /// The entry data a later protocol returns for a state request (the fitting-entry task of 111 reads them); this
        /// frame carries none, so they read as zero.
        /// </summary>
        byte EntryData0 { get; }
        byte EntryData1 { get; }

        /// <summary>
        /// Raw response bytes.
        /// </summary>
        IReadOnlyList<byte> GetBytes();
    }
}
