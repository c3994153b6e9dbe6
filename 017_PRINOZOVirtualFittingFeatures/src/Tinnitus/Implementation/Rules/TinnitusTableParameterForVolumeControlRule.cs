/*
 * Keeps three integer adjustments (step size, reserve output, attenuation limit) and a list-valued
 * stimulus table parameter in agreement in both directions. RefreshParameterFromAdjustments
 * rebuilds the table from the three positions, and RefreshAdjustmentsFromParameter reads the
 * positions back from fixed table slots. Two flags, each true only while one direction is writing,
 * make the other direction return early so a write is not echoed back.
 */
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;

namespace PRINOZO.VirtualFitting.Features.Tinnitus.Implementation.Rules
{
    /// <summary>
    /// Rule that keeps the Volume Controls adjustments in sync with the tinnitus table.
    /// That is, when volume control adjustments are changed, the change is applied to the table,
    /// and when table changes outside of these adjustments, the adjustments are updated accordingly.
    /// </summary>
    public class TinnitusTableParameterForVolumeControlRule
    {
        private readonly IAdjustment<int> _stepSizeAdjustment;
        private readonly IAdjustment<int> _reserveOutputAdjustment;
        private readonly IAdjustment<int> _attenuationLimitAdjustment;
        private readonly IParameterValueProvider<List<int>> _tinnitusStimulusTablePvp;
        private bool _settingAdjustmentsFromInsideRule;
        private bool _settingParameterFromInsideRule;

        public TinnitusTableParameterForVolumeControlRule(
            IAdjustment<int> stepSizeAdjustment, IAdjustment<int> reserveOutputAdjustment,
            IAdjustment<int> attenuationLimitAdjustment, IParameterValueProvider<List<int>> tinnitusStimulusTablePvp)
        {
            _stepSizeAdjustment = stepSizeAdjustment.ThrowIfNull(nameof(stepSizeAdjustment));
            _reserveOutputAdjustment = reserveOutputAdjustment.ThrowIfNull(nameof(reserveOutputAdjustment));
            _attenuationLimitAdjustment = attenuationLimitAdjustment.ThrowIfNull(nameof(attenuationLimitAdjustment));
            _tinnitusStimulusTablePvp = tinnitusStimulusTablePvp.ThrowIfNull(nameof(tinnitusStimulusTablePvp));
        }

        public void RefreshParameterFromAdjustments()
        {
            if (_settingAdjustmentsFromInsideRule)
            {
                return;
            }

            // Only the length of the current table is kept; every written value is recomputed. The
            // bottom loop needs at least 18 entries, and index 18 is never written, so it stays 0
            // as the center.
            var lastIndex = _tinnitusStimulusTablePvp.ParameterValue.Count - 1;
            var table = new int[lastIndex + 1];

            // Bottom half (0 to 17)
            //   Center to bottom.
            var stepSize = _stepSizeAdjustment.Position;
            var add = 0;

            // Steps down from the center until the value is no longer above the limit, then holds
            // it. With step 2 and limit -6, indices 17, 16 and 15 get -2, -4 and -6, and every
            // lower index keeps -6.
            for (var tableIndex = 17; tableIndex >= 0; tableIndex--)
            {
                if (add > _attenuationLimitAdjustment.Position)
                {
                    add -= stepSize;
                }
                table[tableIndex] = add;
            }

            // Top half (19 to 36 [or 35, or 34, etc])
            //   Center-ish to top.
            add = 0;
            // This mirrors the bottom loop, stepping up toward the reserve output. With step 2 and
            // reserve 4, index 19 gets 2 and index 20 onward gets 4.
            for (var tableIndex = 19; tableIndex <= lastIndex; tableIndex++)
            {
                if (add < _reserveOutputAdjustment.Position)
                {
                    add += stepSize;
                }
                table[tableIndex] = add;
            }

            // The flag is cleared in finally, so an exception from the setter cannot leave
            // RefreshAdjustmentsFromParameter returning early forever.
            _settingParameterFromInsideRule = true;
            try
            {
                _tinnitusStimulusTablePvp.ParameterValue = table.ToList();
            }
            finally
            {
                _settingParameterFromInsideRule = false;
            }
        }

        public void RefreshAdjustmentsFromParameter()
        {
            if (_settingParameterFromInsideRule)
            {
                return;
            }

            // Reads the layout built above. The step is the difference across the center (0 - (-2)
            // = 2 in the example), the attenuation limit is the first entry and the reserve output
            // is the last. Index 18 must exist.
            var newStepSize = _tinnitusStimulusTablePvp.ParameterValue[18] - _tinnitusStimulusTablePvp.ParameterValue[17];
            var newAttenuationLimit = _tinnitusStimulusTablePvp.ParameterValue[0];
            var newReserveOutput = _tinnitusStimulusTablePvp.ParameterValue[_tinnitusStimulusTablePvp.ParameterValue.Count - 1];

            _settingAdjustmentsFromInsideRule = true;
            try
            {
                _stepSizeAdjustment.Position = newStepSize;
                _reserveOutputAdjustment.Position = newReserveOutput;
                _attenuationLimitAdjustment.Position = newAttenuationLimit;
            }
            finally
            {
                _settingAdjustmentsFromInsideRule = false;
            }
        }
    }
}
