using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.Data;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;

namespace PRINOZO.VirtualFitting.Features.RemoteProgramming.Implementation
{
    /// <summary>
    /// Implements the remote programming feature.
    /// </summary>
    public class RemoteProgrammingFeature : IRemoteProgrammingFeature
    {
        #region Construction
        /// <summary>
        /// Constructor. NOTE: Hard to define the position map when there are exactly 2 discrete values:<see langword="false"/> and <see langword="true"/>.
        /// In theory it could be defined with spacings and a default value as:
        /// - <see cref="ScalarConstraints{TScalar}.Default"/> = false
        /// - <see cref="ScalarConstraints{TScalar}.StepSize"/> = 1
        /// - <see cref="ScalarConstraints{TScalar}.MinValue"/> = false
        /// - <see cref="ScalarConstraints{TScalar}.MaxValue"/> = true
        /// One can imagine that this kind of definition may become 'hard' for consumers to understand. <see cref="PositionMapNonScalarStepSupplier{T}.GenerateSpacedPositionMapValuesByEqualDistance"/> generates something like:
        /// {false, false, true, true},
        /// {false, true, false, true},
        /// {true, false, true, false},
        /// {true, false, false, true} which are unintuitive to define.
        /// </summary>
        /// <param name="cloudProgrammingEnabledPositionMap">The position map defining values for if cloud programming should be enabled or not.</param>
        /// <param name="adjustmentFactory">The adjustment factory.</param>
        /// <param name="logger">A logger.</param>
        public RemoteProgrammingFeature(
            IPositionMap<bool> cloudProgrammingEnabledPositionMap,
            IAdjustmentFactory adjustmentFactory,
            Logger logger)
        {
            // A null factory throws even when no position map is given and no adjustment will be
            // created.
            adjustmentFactory.ThrowIfNull(nameof(adjustmentFactory));
            ICategorizedLogger categorizedLogger = logger.BindCategory("RemoteProgrammingFeature");

            // When the product data has no position map for the setting, IsCloudProgrammingEnabled
            // stays null, so consumers must check for null.
            if (cloudProgrammingEnabledPositionMap != null)
            {
                IsCloudProgrammingEnabled = adjustmentFactory.CreateAdjustment<bool>(
                    cloudProgrammingEnabledPositionMap,
                    nameof(IRemoteProgrammingFeature),
                    nameof(IsCloudProgrammingEnabled),
                    logger: categorizedLogger);
            }
        }
        #endregion

        #region IRemoteProgrammingFeature Implementation
        /// <inheritdoc />
        public IAdjustment<bool> IsCloudProgrammingEnabled { get; }
        #endregion
    }
}
