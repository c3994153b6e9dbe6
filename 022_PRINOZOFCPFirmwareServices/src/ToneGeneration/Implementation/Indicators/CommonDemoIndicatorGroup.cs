/*
 * Holds one tone indicator and one voice indicator passed in at construction and returns them
 * unchanged through read-only properties. The constructor does no null checks, so a null argument
 * is simply returned by the matching property.
 */
#region Using Directives

using PRINOZO.Common.ComponentFramework;

#endregion UsingDirectives

namespace PRINOZO.FCP.FirmwareServices.ToneGeneration.Implementation.Indicators
{
    public class CommonDemoIndicatorGroup : IDemoIndicatorGroup
    {
        [SubMembersNeedDependencies]
        private readonly IDemoIndicator _toneIndicator;
        [SubMembersNeedDependencies]
        private readonly IDemoIndicator _voiceIndicator;

        public CommonDemoIndicatorGroup(IDemoIndicator toneIndicator, IDemoIndicator voiceIndicator)
        {
            _toneIndicator = toneIndicator;
            _voiceIndicator = voiceIndicator;
        }

        public IDemoIndicator ToneIndicator
        {
            get { return _toneIndicator; }
        }

        public IDemoIndicator VoiceIndicator
        {
            get { return _voiceIndicator; }
        }
    }
}
