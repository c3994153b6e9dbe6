/*
 * Holds part of the notification-transforming service: the "MemoryEnable" parameter name, a
 * required digital parameter access dependency, and a shared list of two program data version
 * identifiers.
 */
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Fitting.Services.Framework;

namespace PRINOZO.Fitting.Services.ParameterTransformations.Implementation
{
    [HiddenCommand(Unsafe = true)]
    public partial class AppleChangeNotificationParameterTransformingService : IParameterTransformingFittingService
    {
        #region Fields
        private const string MemoryEnableParameterName = "MemoryEnable";
        [NeedsDependency]
        private readonly FCP.Parameters.Interfaces.IDigitalParameterAccess _digitalParameterAccess;

        #endregion

        #region Statics

        /// <summary>
        /// Static, so every instance and caller sees the same two identifiers; both are built with
        /// the name-only constructor.
        /// </summary>
        public static IReadOnlyList<ParameterIdentifier> ActiveProgramVersionParameters = new[]
        { new ParameterIdentifier("HIP_ProgramDataVersion"), new ParameterIdentifier("His_ProgramsVersion") };
        #endregion
    }
}
