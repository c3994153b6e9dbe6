namespace PRINOZO.FCP.Parameters.ParameterMapping
{
    using System.Globalization;
    using global::PRINOZO.Common.Extensions.System;
    using global::PRINOZO.Common.Logging;
    using global::PRINOZO.Common.Parameters.PhysicalDefinitions;
    using global::PRINOZO.FCP.Protocols;

    /// <summary>
    ///     Resolves parameter name conflicts caused by the FCP's handling of dual image parameter sections
    /// </summary>
    public class ForcedDualImageConflictResolver : FaradayDualImageConflictResolver
    {
        /// <summary>
        /// Stored as strings because the base class compares image numbers as strings.
        /// </summary>
        private readonly string _activeBleApplicationImage;
        private readonly string _activeBleParameterSection;

        /// <summary>
        ///     Initializes a new instance of the <see cref="ForcedDualImageConflictResolver"/> class.
        /// </summary>
        /// <param name="protocol">Protocol through which device parameters are communicated.</param>
        /// <param name="definitions">Storage for parameter definitions.</param>
        /// <param name="activeBleApplicationImage">The active BLE application image, | 1 or 2.</param>
        /// <param name="activeBleParameterSection">The active BLE parameters, | 1 or 2.</param>
        public ForcedDualImageConflictResolver(
            IProtocol protocol,
            IParameterDefinitionStorage definitions,
            int activeBleApplicationImage,
            int activeBleParameterSection)
            : base(protocol, definitions)
        {
            // Only 1 or 2 are allowed, unlike device reads which also accept 0.
            activeBleApplicationImage.ThrowIfOutOfBounds(nameof(activeBleApplicationImage), 1, 2);
            activeBleParameterSection.ThrowIfOutOfBounds(nameof(activeBleParameterSection), 1, 2);

            // Current implementation uses strings - avoid continually converting ints to strings
            _activeBleApplicationImage = activeBleApplicationImage.ToString(CultureInfo.InvariantCulture);
            _activeBleParameterSection = activeBleParameterSection.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        ///     Determines which combination of dual images will be active.
        /// </summary>
        /// <param name="logger">The current categorized logger.</param>
        protected override void DetermineActiveImages(ICategorizedLogger logger)
        {
            // Replaces the device read, so no protocol traffic occurs and the forced numbers are
            // used for every conflict.
            ActiveApplicationImageNumber = _activeBleApplicationImage;
            ActiveParameterSectionNumber = _activeBleParameterSection;
        }
    }
}
