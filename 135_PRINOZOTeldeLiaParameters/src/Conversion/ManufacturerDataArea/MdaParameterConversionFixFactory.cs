/*
 * Creates every IMdaParameterConversionFix implementation in this assembly once, through the
 * assembly service, and caches the resulting instances. The context's values decide the outcome.
 * Support is reported only when values are present and at least one fix accepts them. The
 * accepting fixes are then handed out as a filtered sequence.
 */
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.TeldeLia.Parameters.Conversion.ManufacturerDataArea.Fixes;

namespace PRINOZO.TeldeLia.Parameters.Conversion.ManufacturerDataArea
{
    public class MdaParameterConversionFixFactory : ComponentFactory<MdaParameterConversionFixContext>
    {
        private readonly IAssemblyService _assemblyService;
        private IMdaParameterConversionFix[] _allFixes;

        /// <summary>
        /// The first access builds the array and later calls reuse it, so the same fix instances
        /// serve every context.
        /// </summary>
        private IMdaParameterConversionFix[] AllFixes => _allFixes ?? (_allFixes = _assemblyService.CreateInstancesInAssembly<IMdaParameterConversionFix>(GetType().Assembly).ToArray());

        public MdaParameterConversionFixFactory(IAssemblyService assemblyService = null)
        {
            _assemblyService = assemblyService ?? AssemblyService.Common;
        }

        public override bool IsComponentSupportedFor(MdaParameterConversionFixContext context)
        {
            return context.Values != null && AllFixes.Any(fix => fix.IsApplicable(context.Values));
        }

        public override System.Type ComponentType => typeof(IEnumerable<IMdaParameterConversionFix>);

        public override object CreateComponent(MdaParameterConversionFixContext context)
        {
            // Where is deferred, so IsApplicable runs again each time the caller enumerates the
            // result.
            return AllFixes.Where(fix => fix.IsApplicable(context.Values));
        }
    }
}
