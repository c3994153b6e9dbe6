/*
 * Decides whether a device can have a CROS device-type access component, and builds the matching
 * implementation. Piccolo devices get PiccoloCrosDeviceTypeAccess, bound to the NFMI GetStatusV1
 * command; every other device gets SsiCrosDeviceTypeAccess with the context log.
 * IsComponentSupportedFor is the gate. Piccolo needs both a System/WiCrosDeviceType parameter and
 * a supported status command, while other devices need two SSI parameters.
 */
using System;
using System.Text;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.FirmwareControl.Command_Discovery;
using PRINOZO.FCP.Protocols;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.CalteVo.FirmwareServices.CROS.Implementation;

namespace PRINOZO.CalteVo.FirmwareServices.CROS.Factory
{
    public class CrosDeviceTypeAccessFactory : DeviceComponentFactory
    {
        /// <summary>
        /// Category passed to the Info log when required SSI parameters are missing.
        /// </summary>
        private const string LogCategory = "CrosDeviceTypeAccessFactory";

        public override Type ComponentType => typeof(ICrosDeviceTypeAccess);

        public override object CreateComponent(IDeviceContext context)
        {
            // If any link in the null-conditional chain is missing, null is passed to the
            // constructor instead of an exception being thrown. The cast to object gives the
            // conditional a common type, because the two branches are unrelated classes.
            return context.IsPiccolo
                ? new PiccoloCrosDeviceTypeAccess(context.FirmwareProtocol.AsPiccoloProtocol()?.Services?.Programming
                    ?.Device?.Nfmi?.GetStatusV1)
                : (object) new SsiCrosDeviceTypeAccess(context.Log);
        }

        private static Boolean SupportsCrosParameters(IDeviceContext context)
        {
            if (context.IsPiccolo)
            {
                // The Piccolo CROS check looks only for this one System-group parameter in the
                // available set.
                var parameterIdentifier = new ParameterIdentifier("System", "WiCrosDeviceType");
                return context.AvailableParameters.Contains(parameterIdentifier);
            }

            return false;
        }

        private static Boolean SupportsNfmiStatusCommand(IDeviceContext context)
        {
            // A Piccolo context whose protocol does not match IPiccoloProtocol also falls through
            // to false.
            if (context.IsPiccolo && context.FirmwareProtocol is IPiccoloProtocol piccolo)
            {
                var nfmi = piccolo.Services?.Programming?.Device?.Nfmi;
                if (nfmi == null) return false;
                return nfmi.GetStatusV1.IsSupported;
            }

            return false;
        }

        public override Boolean IsComponentSupportedFor(IDeviceContext context)
        {
            if (context.IsPiccolo)
            {
                var crosSupported = SupportsCrosParameters(context);
                var nfmiStatusCommandSupported = SupportsNfmiStatusCommand(context);
                // Both checks must pass; either one alone reports the component as unsupported.
                return crosSupported && nfmiStatusCommandSupported;
            }

            // Only non-Piccolo contexts reach this point, so the list used is the two SSI
            // parameters. Support is judged by whether infoFormat ends up non-empty, and that same
            // text is what gets logged.
            var infoFormat = new StringBuilder();
            var requiredParameters = context.IsPiccolo
                ? new[] {PiccoloCrosDeviceTypeAccess.CrosTypeParameterIdentifier}
                : new[]
                {
                    new ParameterIdentifier("StrmE2EXStreamingMode"),
                    new ParameterIdentifier("MDA_CROS/BiCROSDeviceType")
                };
            AppendInfoIfMissingParameters(infoFormat, context.AvailableParameters, requiredParameters);

            var supported = true;
            if (infoFormat.Length > 0)
            {
                supported = false;
                context.Log.Info(LogCategory, infoFormat.ToString(), null);
            }

            return supported;
        }
    }
}
