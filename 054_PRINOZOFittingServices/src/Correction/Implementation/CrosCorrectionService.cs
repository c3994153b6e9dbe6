/*
 * Corrects a live CROS or BiCROS device by writing parameter values back to it with every mirrored
 * parameter forced. The constructor keeps the device type, used only in the log message, and a
 * category-bound logger. The parameter access arrives separately as a dependency, so
 * CorrectParameterValues can work only once it has been supplied.
 */
using System;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.Fitting.Services.Framework;
using PRINOZO.VirtualFitting.Features.Framework;

namespace PRINOZO.Fitting.Services.Correction.Implementation
{
    /// <summary>
    /// Forces re-write all values to the live device
    /// </summary>
    public class CrosCorrectionService : ILiveCorrectionService, IParameterCorrection
    {
        public CrosCorrectionService(
            CrosDeviceType crosDeviceType,
            Logger logger)
        {
            logger.ThrowIfNull(nameof(logger));
            _logger = logger.BindCategory();
            _crosDeviceType = crosDeviceType;
        }

        public void CorrectParameterValues()
        {
            _logger.Info(FormattableString.Invariant($"Correcting live parameter values on CROS/BiCROS {_crosDeviceType}."));
            _digitalParameterAccess.WriteValues(
                new DigitalInstrumentValues(),
                MirroredParameterOption.ForceAll,
                true);
        }

        private readonly CrosDeviceType _crosDeviceType;
        private readonly ICategorizedLogger _logger;

        /// <summary>
        /// This field is not assigned in the constructor. If it is still null when
        /// CorrectParameterValues runs, the WriteValues call throws NullReferenceException.
        /// </summary>
        [NeedsDependency]
        private readonly IDigitalParameterAccess _digitalParameterAccess;
    }
}
