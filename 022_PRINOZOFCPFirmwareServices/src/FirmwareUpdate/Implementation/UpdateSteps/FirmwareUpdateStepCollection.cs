/*
 * A list of update steps that can be looked up or swapped by step type. Both operations scan the
 * whole list and accept at most one compatible step. A type matched by several steps therefore
 * throws instead of picking one of them.
 */
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.UpdateSteps
{
    public class FirmwareUpdateStepCollection : List<IFirmwareUpdateStep>, IFirmwareUpdateStepCollection
    {
        public TUpdateStep GetUpdateStep<TUpdateStep>() where TUpdateStep : IFirmwareUpdateStep
        {
            var index = GetIndexOfComponentWithType<TUpdateStep>(this);

            if (index > -1)
            {
                return (TUpdateStep)this[index];
            }

            // When nothing matches, this returns default, which is null for a reference type, so
            // callers must check the result.
            return default(TUpdateStep);
        }

        public bool ReplaceStep<TReplacement>(TReplacement replacementStep) where TReplacement : IFirmwareUpdateStep
        {
            var result = false;
            var currentStepCollectionIndex = GetIndexOfComponentWithType<TReplacement>(this);

            // When no compatible step exists, the method returns false and leaves the list
            // unchanged; otherwise the new step takes the old one's place in the run order.
            if (currentStepCollectionIndex > -1)
            {
                this[currentStepCollectionIndex] = replacementStep;
                result = true;
            }

            return result;
        }

        private static int GetIndexOfComponentWithType<T>(IReadOnlyList<IFirmwareUpdateStep> stepCollection)
        {
            var result = -1;
            var componentType = typeof(T);

            for (var i = 0; i < stepCollection.Count; i++)
            {
                var stepType = stepCollection[i].GetType();

                if (componentType.IsCompatibleComponentType(stepType))
                {
                    // A second compatible step throws AmbiguousComponentException, which lists the
                    // types of every compatible step, so the result is never just the first of
                    // several.
                    if (result != -1)
                    {
                        throw new AmbiguousComponentException<T>(
                            stepCollection.Select(x => x.GetType()).Where(x => componentType.IsCompatibleComponentType(x)));
                    }

                    result = i;
                }
            }

            return result;
        }
    }
}
