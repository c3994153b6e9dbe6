/*
 * Variant of the IMC REM tool that replaces the base launch timeout with -1 and answers
 * GetMeasMode itself with success, without calling the base; every other command goes to the base
 * implementation unchanged.
 */
using ProFit.OfficeSystem.Noah4;
using Himsa.IMC2.DataDefinitions;

namespace ProFit.Application.FittingViews.AutoRealEar.IMC
{
    class IMCComplianceRemTool : IMCRemTool
    {
        public IMCComplianceRemTool(IModule module) : base(module)
        {
        }

        protected override int LaunchTimeoutInMilliseconds => -1;

        public override IMC2RetParam ExecuteCommand(IMCCommandEnum command, int info, ref object data, IMC2RetParam[] allowedResults = null)
        {
            // The compliance module does not respond to GetMeasMode
            if (command == IMCCommandEnum.GetMeasMode)
            {
                return IMC2RetParam.RetSuccess;
            }

            return base.ExecuteCommand(command, info, ref data, allowedResults);
        }
    }
}
