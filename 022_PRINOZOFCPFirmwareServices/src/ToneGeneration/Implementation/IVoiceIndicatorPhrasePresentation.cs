/*
 * Describes a voice indicator phrase by a presentation type that may be null and a settable phrase
 * value held as a double.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;

namespace PRINOZO.FCP.FirmwareServices.ToneGeneration.Implementation
{
    public interface IVoiceIndicatorPhrasePresentation
    {
        PhrasePresentationType? PresentationType { get; }
        double PhraseToPlay { get; set; }
    }
}
