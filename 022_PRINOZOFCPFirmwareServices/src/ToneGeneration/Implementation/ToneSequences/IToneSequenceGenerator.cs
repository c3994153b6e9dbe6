/*
 * Produces bound tone sequence specifications, either as a new specification or by binding a given
 * ToneSequenceSpecification whose tones AddTone checked as they were added.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.EAModel.Tones;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;
using System.Collections.Generic;
using System;

namespace PRINOZO.FCP.FirmwareServices.ToneGeneration.Implementation.ToneSequences
{
    public interface IToneSequenceGenerator
    {
        BoundToneSequenceSpecification SpecifyToneSequence();
        BoundToneSequenceSpecification BindToneSequence(ToneSequenceSpecification spec);
    }
}
