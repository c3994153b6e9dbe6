/*
 * Splits each parameter listed in the configuration's PerMemoryParams into one parameter per
 * element, using the splitting steps inherited from ParameterSplittingRule.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using PRINOZO.TeldeLia.Parameters.Transformations;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.Transformations
{
    public class PerMemoryParameterRule : ParameterSplittingRule
    {
        #region Private Fields

        [NeedsDependency]
        private readonly ParameterTransformationEntity _transforms;
        private HashSet<string> _perMemoryParameters;

        #endregion

        #region Ctors + Dtors
        
        /// <summary>
        /// Passing false means a listed parameter with a single element is kept as it is, not
        /// renamed to "~0 name".
        /// </summary>
        public PerMemoryParameterRule()
            : base(false)
        {
        }

        #endregion
        #region Private Members
        
        private HashSet<string> PerMemoryParameters
        {
            get
            {
                // Names are read from the configuration once and kept as a set for the lookup done
                // on every parameter.
                return _perMemoryParameters ?? 
                    (_perMemoryParameters = _transforms.PerMemoryParams.ToHashSet(x => x.Name));
            }            
        }
        
        #endregion
        
        #region ParameterSplittingRule Methods

        protected override bool RequiresTransformation(FirmwareParameter parameter)
        {
            return PerMemoryParameters.Contains(parameter.Name);
        }
        
        /// <summary>
        /// Index 2 with "Gain" gives "~2 Gain"; ParameterPropertyAlterationRule looks past this
        /// prefix when matching, so its sub-rules still reach each part.
        /// </summary>
        protected override string CreateParameterName(int index, string currentName)
        {
            return string.Format("~{0} {1}", index, currentName);
        }

        #endregion
    }
}
