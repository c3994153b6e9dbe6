using System;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.Meco.Implementation.Rules
{
    /// <summary>
    /// Ties the soft and moderate (average) gain positions of one channel together while dedicated
    /// music is on: the changing adjustment's position is mirrored onto the affected one. Outside
    /// dedicated music the rule does nothing.
    /// </summary>
    public class TieAveragePositionToSoftPositionRule : MirrorPositionRule<int>
    {
        private readonly Func<bool> _isDedicatedMusicEnabled;

        public TieAveragePositionToSoftPositionRule(Func<bool> isDedicatedMusicEnabled)
            : base(null)
        {
            _isDedicatedMusicEnabled = isDedicatedMusicEnabled.ThrowIfNull(nameof(isDedicatedMusicEnabled));
        }

        public override void Apply(IReadOnlyAdjustment<int> changingAdjustment, PositionChangedEventArgs<int> positionChangeInfo, IAdjustment<int> affectedAdjustment)
        {
            if (!_isDedicatedMusicEnabled())
            {
                return;
            }

            base.Apply(changingAdjustment, positionChangeInfo, affectedAdjustment);
        }
    }
}
