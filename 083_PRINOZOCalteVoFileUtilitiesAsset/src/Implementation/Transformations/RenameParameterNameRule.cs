/*
 * Renames block parameters using a name map built from an injected transformation entity. The map
 * is created lazily on first use through CreateParameterMap in the TeldeLia rule of the same name,
 * and it is cached for the life of the instance. IsApplicableTo reports whether any parameter name
 * is a key, and Transform replaces each such name with its mapped value.
 */
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.TeldeLia.Parameters.Transformations;
using PRINOZO.TeldeLia.Parameters.Transformations.Implementation;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.Transformations
{
    public class RenameParameterNameRule : ITransformRuleSet
    {
        /// <summary>
        /// This field is left null here, and ParameterMap dereferences it on first read, so it has
        /// to be assigned before IsApplicableTo or Transform runs.
        /// </summary>
        [NeedsDependency]
        private readonly ParameterTransformationEntity _transforms = null;
        private IDictionary<string, string> _parameterMap = null;
        
        private IDictionary<string, string> ParameterMap => _parameterMap ?? (_parameterMap = global::PRINOZO.TeldeLia.Parameters.Transformations.Implementation.RenameParameterNameRule.CreateParameterMap(_transforms.ParameterMap));

        public bool IsApplicableTo(MetadataTransformationContext context)
        {
            var parameters = context.BlockNameMap.Values
                .SelectMany(block => block.Parameters)
                .Select(parameter => parameter.Name);

            return parameters.Any(name => ParameterMap.ContainsKey(name));
        }

        public void Transform(MetadataTransformationContext context)
        {
            var parameters = context.BlockNameMap.Values
                .SelectMany(block => block.Parameters);

            foreach (var parameter in parameters)
            {
                if (ParameterMap.ContainsKey(parameter.Name)) parameter.Name = ParameterMap[parameter.Name];
            }
        }

        /// <summary>
        /// This property has no setter and no initializer, so it always returns the enum's default
        /// value.
        /// </summary>
        public MetadataTransformationContextPhase Phase { get; }
    }
}
