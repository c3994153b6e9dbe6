/*
 * A read-only ordered list of update steps that can also fetch a step by its type and swap a
 * replacement in; ReplaceStep reports success as a bool.
 */
using PRINOZO.Common.ComponentFramework;
using System.Collections.Generic;
using System.Linq;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.UpdateSteps
{
    public interface IFirmwareUpdateStepCollection : IReadOnlyList<IFirmwareUpdateStep>
    {
        TUpdateStep GetUpdateStep<TUpdateStep>() where TUpdateStep : IFirmwareUpdateStep;
        bool ReplaceStep<TReplacement>(TReplacement replacementStep) where TReplacement : IFirmwareUpdateStep;
    }
}
