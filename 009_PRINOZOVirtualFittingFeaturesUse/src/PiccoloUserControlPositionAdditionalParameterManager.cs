/*
 * Copies the main user-control position into an additional parameter whenever the main provider
 * raises ParameterValueChanged. The map column is looked up once, in the constructor, from the
 * additional context. On each change the value written is either that column's entry for the
 * current position or the raw position name.
 */
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.VirtualFitting.Features.UserControls.Implementation
{
    public class PiccoloUserControlPositionAdditionalParameterManager
    {
        private readonly IParameterValueProvider<string> _userControlPositionMainPvp;
        private readonly IParameterValueProvider<string> _userControlPositionAdditionalPvp;
        private readonly IPositionMap<UserControlFunction> _additionalParametersValuesMapping;
        private readonly int _parameterIndex;

        public PiccoloUserControlPositionAdditionalParameterManager(
            IParameterValueProvider<string> userControlPositionMainPvp,
            IParameterValueProvider<string> userControlPositionAdditionalPvp,
            string userControlPositionAdditionalContext,
            IPositionMap<UserControlFunction> additionalParametersValuesMapping)
        {
            _userControlPositionMainPvp = userControlPositionMainPvp.ThrowIfNull("userControlPositionMainPvp");
            _userControlPositionAdditionalPvp = userControlPositionAdditionalPvp.ThrowIfNull("userControlPositionAdditionalPvp");
            _additionalParametersValuesMapping = additionalParametersValuesMapping.ThrowIfNull("additionalParametersValuesMapping");

            // Map columns are named with a leading "#", so context "X" is looked up as "#X"; a
            // result of -1 means no such column and makes every update copy the position name
            // through.
            _parameterIndex = additionalParametersValuesMapping.GetParameterIndex("#" + userControlPositionAdditionalContext);

            // After this subscription the main provider's event holds a reference to this manager,
            // and that reference keeps it alive.
            _userControlPositionMainPvp.ParameterValueChanged += UserControlPositionPvp_ParameterValueChanged;
        }

        private void UserControlPositionPvp_ParameterValueChanged(object sender, ParameterValueChangedEventArgs e)
        {
            _userControlPositionAdditionalPvp.ParameterValue = GetParameterValueForAdditionalPvp();
        }

        private string GetParameterValueForAdditionalPvp()
        {
            string positionName = _userControlPositionMainPvp.ParameterValue;
            IPositionItem positionItem;
            // The index check runs first, so the map is not searched when there is no column. For
            // example, with main value "Volume" and index 2, a map entry for "Volume" yields
            // ParameterValues[2].ToString(); with no entry the result is "Volume".
            return _parameterIndex == -1 || !_additionalParametersValuesMapping.TryGetPositionItem(new UserControlFunction(positionName), out positionItem)
                ? positionName
                : positionItem.ParameterValues[_parameterIndex].ToString();
        }
    }
}
