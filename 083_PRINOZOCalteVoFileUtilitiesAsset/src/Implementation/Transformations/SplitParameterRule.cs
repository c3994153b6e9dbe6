/*
 * Supplies the base ParameterSplittingRule with split rules taken from an injected transformation
 * entity. On first access the rules are formatted once into a map from a parameter name to pairs
 * of index and new name. A parameter needs splitting when its name is a key, and
 * CreateParameterName looks up the new name for each index the base class asks for.
 */
using System;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using PRINOZO.TeldeLia.Parameters.Transformations;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.Transformations
{
    public class SplitParameterRule : ParameterSplittingRule
    {
        [NeedsDependency]
        private readonly ParameterTransformationEntity _configTransforms = null;

        private System.Collections.Generic.IDictionary<string, System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<int, string>>> _parametersToSplit;

        private System.Collections.Generic.IDictionary<string, System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<int, string>>> ParametersToSplit => _parametersToSplit ?? (_parametersToSplit = ParameterTransformationEntity.FormatSplitParameterRules(_configTransforms.SplitParameters));

        public SplitParameterRule()
            : base(true)
        {
        }

        protected override bool RequiresTransformation(FirmwareParameter parameter) => ParametersToSplit.ContainsKey(parameter.Name);

        protected override string CreateParameterName(int index, string currentName)
        {
            // SingleOrDefault returns a default pair with a null Value when the index has no
            // entry, which the check below turns into an exception. It throws if the same index is
            // listed twice, so each index must appear once per parameter.
            var rule = ParametersToSplit[currentName].SingleOrDefault(x => x.Key == index);

            if (string.IsNullOrWhiteSpace(rule.Value))
            {
                throw new InvalidOperationException(FormattableString.Invariant($"Invalid rename for parameter {currentName} at index {index}. It is possible that the rename index hasn't been defined."));
            }

            return rule.Value;
        }
    }
}
