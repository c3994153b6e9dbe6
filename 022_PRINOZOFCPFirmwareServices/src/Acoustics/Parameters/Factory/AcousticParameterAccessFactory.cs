/*
 * Registers AcousticParameterAccess with the component framework as the IAcousticParameterAccess
 * implementation for any ModelDependentDeviceContext. Support is unconditional, and each
 * CreateComponent call builds a new instance without reading the context.
 */
using System;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.FirmwareControl.Command_Discovery;
using PRINOZO.FCP.FirmwareServices.Acoustics.Parameters.Implementation;

namespace PRINOZO.FCP.FirmwareServices.Acoustics.Parameters.Factory
{
    public class AcousticParameterAccessFactory : ComponentFactory<ModelDependentDeviceContext>
    {
        public override bool IsComponentSupportedFor(ModelDependentDeviceContext context)
        {
            return true;
        }

        public override Type ComponentType
        {
            get { return typeof (IAcousticParameterAccess); }
        }

        public override object CreateComponent(ModelDependentDeviceContext context)
        {
            return new AcousticParameterAccess();
        }
    }
}
