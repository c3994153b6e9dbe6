using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRINOZO.VirtualFitting.Features.UserControls.Implementation.Rules
{
    /// <summary>
    /// Base for rules that turn a stored parameter value back into a gesture function, taking
    /// account of side and pairing.
    /// </summary>
    public abstract class UpdateGestureFromParameterRuleBase
    {
        private readonly IFittingConfigurationFeature _fittingConfigurationFeature;
        private readonly IReadOnlyCollection<UserControlFunctionType> _functionsWhereE2EShouldBeForcedOn;
        /// <summary>
        /// The side is cached on first use, so later changes to the fitting configuration's side
        /// are not seen by this instance.
        /// </summary>
        private Side? _side;

        protected UpdateGestureFromParameterRuleBase(IFittingConfigurationFeature fittingConfigurationFeature, IReadOnlyCollection<UserControlFunctionType> functionsWhereE2EShouldBeForcedOn)
        {
            _fittingConfigurationFeature = fittingConfigurationFeature.ThrowIfNull(nameof(fittingConfigurationFeature));
            _functionsWhereE2EShouldBeForcedOn = functionsWhereE2EShouldBeForcedOn.ThrowIfNull(nameof(functionsWhereE2EShouldBeForcedOn));
        }

        /// <summary>
        /// Gets the side for the update gesture from parameter rules.
        /// </summary>
        /// <value>
        /// The side.
        /// </value>
        protected Side Side => _side ?? (_side= _fittingConfigurationFeature.Side.Position.AsEnum()).Value;

        /// <summary>
        /// Gets the first position map function that exactly matches the passed in colon delimited parameters - this is not guaranteed to be the first in the map if there are duplicate parameters
        /// avoid calling this when you know you don't need a specific position based on side - this modifies the map, so only use when there is a potentially multiple parameters
        /// </summary>
        /// <param name="positionMap">The map to retrieve values from</param>
        /// <param name="value">The 1 or 2 colon delimited parameters to match for a function on map region</param>
        /// <param name="usedE2E">Out variable to determine if the function used E2E or non E2E</param>
        /// <returns>The first function in position map that matches this</returns>
        protected UserControlFunction GetFirstMatchingPosition(IPositionMap<UserControlFunction> positionMap, string value, out bool usedE2E)
        {
            string e2eSideParameterIdentifier;
            if (positionMap.ParameterIdentifiers.Contains(new ParameterIdentifier("#E2ELeft")))
            {
                e2eSideParameterIdentifier = (Side == Side.Right) ?
                    "#E2ERight" :
                    "#E2ELeft";
            }
            else
            {
                e2eSideParameterIdentifier = "#E2EEnable";
            }

            // "#NoE2E" is the default column; it becomes per side only when the map contains
            // "#NoE2ELeft".
            string noE2ESideParameterIdentifier = "#NoE2E";
            if (positionMap.ParameterIdentifiers.Contains(new ParameterIdentifier("#NoE2ELeft")))
            {
                noE2ESideParameterIdentifier = (Side == Side.Right) ?
                    "#NoE2ERight" :
                    "#NoE2ELeft";
            }

            var parameterIndex = positionMap.GetParameterIndex(noE2ESideParameterIdentifier);
            var firmwareConfigurationParameterValue = positionMap.GetParameterIndex(e2eSideParameterIdentifier);

            bool aidPaired = _fittingConfigurationFeature.WirelessConfiguration.IsAidPaired();

            // Functions are tried in map order and disabled ones are skipped. The first function
            // whose value matches wins, so duplicates resolve to the earlier function.
            foreach (var positionMapFunction in positionMap.ToOrderedEnumerable().Where(x => x.Value.Enabled))
            {
                // Check firmware configuration values
                if (aidPaired && firmwareConfigurationParameterValue > -1 &&
                    ParameterAtIndexMatchesValue(positionMapFunction.Value.ParameterValues, firmwareConfigurationParameterValue, value)
                    && positionMapFunction.Key.ShouldE2EBeForcedOn(_functionsWhereE2EShouldBeForcedOn))
                {
                    usedE2E = true;
                    return positionMapFunction.Key;
                }

                // Otherwise, check binaural
                if (ParameterAtIndexMatchesValue(positionMapFunction.Value.ParameterValues, parameterIndex, value))
                {
                    usedE2E = false;
                    return positionMapFunction.Key;
                }

                // Otherwise, check non firmware configuration values
                if (ParameterAtIndexMatchesValue(positionMapFunction.Value.ParameterValues, firmwareConfigurationParameterValue, value))
                {
                    usedE2E = true;
                    return positionMapFunction.Key;
                }
            }

            // When nothing matches, the result is Disabled with usedE2E false.
            usedE2E = false;
            return UserControlFunction.Disabled;
        }

        private static bool ParameterAtIndexMatchesValue(IReadOnlyList<object> parameterValues, int index, string value)
        {
            // The match ignores case and compares the cell's ToString form; an index of -1 never
            // matches.
            return index > -1 && parameterValues[index].ToString().Equals(value, StringComparison.OrdinalIgnoreCase);
        }

        public abstract void Apply();
    }
}
