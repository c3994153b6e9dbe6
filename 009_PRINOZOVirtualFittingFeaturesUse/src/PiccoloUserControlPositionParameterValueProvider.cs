/*
 * Wraps a string provider for a user-control position, created from the factory by identifier. It
 * can also build one additional-parameter manager for each extra identifier, and each of those
 * managers follows the main position. The managers hook themselves to the main provider when they
 * are constructed, so creating them completes the wiring and the array only holds them. A write of
 * "0" is stored as "DoNothing"; reads return the stored value unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.VirtualFitting.Features.UserControls.Implementation
{
    public class PiccoloUserControlPositionParameterValueProvider : IUserControlPositionParameterValueProvider
    {
        private readonly IParameterValueProvider<string> _userControlPositionPvp;
        private readonly IReadOnlyList<PiccoloUserControlPositionAdditionalParameterManager> _additionalParameterManagers;

        public PiccoloUserControlPositionParameterValueProvider(
            IParameterValueProviderFactory parameterValueProviderFactory, 
            ParameterIdentifier parameterIdentifier,
            IReadOnlyList<ParameterIdentifier> additionalParameterIdentifiers = null,
            IPositionMap<UserControlFunction> additionalParametersValuesMapping = null)
        {
            parameterValueProviderFactory.ThrowIfNull("parameterValueProviderFactory");

            _userControlPositionPvp = parameterValueProviderFactory.CreateParameterValueProvider<string>(parameterIdentifier);

            // ToArray creates every manager now, and so subscribes them now; a lazy Select would
            // create them on enumeration instead. Null identifiers leave the field null and attach
            // nothing.
            _additionalParameterManagers = additionalParameterIdentifiers != null
                ? additionalParameterIdentifiers.Select(x => CreateAdditionalParameterManager(parameterValueProviderFactory, x, additionalParametersValuesMapping)).ToArray()
                : null;
        }

        public string ParameterValue
        {
            get { return _userControlPositionPvp.ParameterValue; }
            set
            {
                // After setting "0", the getter returns "DoNothing", not "0".
                if (value.Equals("0", StringComparison.OrdinalIgnoreCase))
                {
                    _userControlPositionPvp.ParameterValue = "DoNothing";
                }
                else
                {
                    _userControlPositionPvp.ParameterValue = value;
                }
            }
        }

        /// <summary>
        /// All managers share the single main provider, and each gets its own provider for its
        /// identifier. The identifier's Context selects the map column that manager reads.
        /// </summary>
        private PiccoloUserControlPositionAdditionalParameterManager CreateAdditionalParameterManager(IParameterValueProviderFactory parameterValueProviderFactory, ParameterIdentifier additionalParameterIdentifier, IPositionMap<UserControlFunction> additionalParametersValuesMapping)
        {
            return new PiccoloUserControlPositionAdditionalParameterManager(
                _userControlPositionPvp,
                parameterValueProviderFactory.CreateParameterValueProvider<string>(additionalParameterIdentifier),
                additionalParameterIdentifier.Context, 
                additionalParametersValuesMapping);
        }
    }
}
