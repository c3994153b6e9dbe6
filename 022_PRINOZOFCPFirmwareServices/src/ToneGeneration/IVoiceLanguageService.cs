/*
 * Lists the available voice sets, reports the current one and switches to another. All three calls
 * are synchronous, unlike the phrase service.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.DataAccess.VoiceIndicatorLanguage;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System;

namespace PRINOZO.FCP.FirmwareServices.ToneGeneration
{
    public interface IVoiceLanguageService
    {
        IEnumerable<IVoiceSet> GetAvailableVoiceSets();
        void UpdateVoiceSet(IVoiceSet voiceSet);
        IVoiceSet GetCurrentVoiceSet();
    }
}
