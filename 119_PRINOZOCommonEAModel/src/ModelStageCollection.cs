/*
 * Chains model stages into a single IModelCalculation. Processing towards the ear feeds each
 * stage's output spectrum into the next in list order, and all stages share one
 * IntermediateModelData. The constructor rejects empty input and duplicate stage types, and
 * forwards each stage's ModelChanged to this collection's own event. SubModel and Replace leave
 * this instance unchanged; they build new collections from a slice or an edited copy, which rerun
 * the same checks and subscribe to the same stage objects again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using System.Globalization;

namespace PRINOZO.Common.EAModel
{
    public class ModelStageCollection : IModelStageCollection
    {
        /// <summary>
        /// Kept in the order given, which is the processing order.
        /// </summary>
        [SubMembersNeedDependencies]
        private readonly List<IModelStage> _stages;
        public event EventHandler<ModelChangedEventArgs> ModelChanged;

        public ModelStageCollection(IEnumerable<IModelStage> stages)
        {
            // The stages argument is enumerated several times in this constructor, so a lazy
            // sequence is re-evaluated on each pass.
            if (!stages.Any())
            {
                throw new ArgumentException("The stages passed into the constructor of this ModelStageCollection is empty.");
            }


            // Ensure only one stage of each type...
            foreach (var stage in stages)
            {
                // A duplicate type throws as soon as the first stage of that type is checked.
                if (stages.Count(s => s.ModelStageType == stage.ModelStageType) > 1)
                {
                    throw new ArgumentException("The stages passed into the constructor of this ModelStageCollection contain duplicate stages of type " + stage.ModelStageType);
                }

                // Forward ModelChanged events...
                // ReSharper disable once ImplicitlyCapturedClosure
                stage.ModelChanged += (sender, args) => ModelChanged?.Invoke(this, args);
            }

            // Copies the sequence, so later changes to the caller's collection do not alter this
            // chain.
            _stages = new List<IModelStage>(stages);
        }

        public int Count => _stages.Count;

        public Spectrum ProcessTowardsEar(Spectrum input, MecoModelInputSource modelInputSource, ref IntermediateModelData intermediateModelData)
        {
            // Set from the original input before any stage changes the spectrum, so every stage
            // sees whether the caller's input was a single tone.
            intermediateModelData.IsPuretoneInput = input.IsSingleTone;
            foreach (var stage in _stages)
            {
                // Each stage's output becomes the next stage's input; one ref data object is
                // shared across all stages.
                input = stage.ProcessTowardsEar(input, modelInputSource, ref intermediateModelData);
            }
            
            return input;
        }

        public DigitalInstrumentValues GetCurrentModelInputs()
        {
            // Collects the model inputs of all stages into one DigitalInstrumentValues, appended
            // in stage order.
            return _stages.Aggregate(new DigitalInstrumentValues(),
                                     (acc, stage) =>
                                     {
                                         acc.AddRange(stage.GetCurrentModelInputs());
                                         return acc;
                                     });
        }

        public IModelStageCollection SubModel(ModelStageType fromStage, ModelStageType toStage)
        {
            if (_stages.Count(s => s.ModelStageType == fromStage) == 0)
            {
                throw new InvalidOperationException("The fromStage of " + fromStage + " does not exist in this ModelStageCollection.");
            }
            if (_stages.Count(s => s.ModelStageType == toStage) == 0)
            {
                throw new InvalidOperationException("The toStage of " + toStage + " does not exist in this ModelStageCollection.");
            }

            // Finds whichever endpoint comes first, so the argument order does not matter.
            // Example: for stages A, B, C, D, SubModel(C, B) yields B, C.
            var firstIndex = _stages.FindIndex(s => s.ModelStageType == fromStage || s.ModelStageType == toStage);
            // With equal endpoints the slice is that one stage. Neither search can fail, because
            // both types were checked above and types are unique.
            var secondIndex = fromStage == toStage ? firstIndex : _stages.FindIndex(firstIndex + 1, t => t.ModelStageType == fromStage || t.ModelStageType == toStage);

            return new ModelStageCollection(_stages.GetRange(firstIndex, secondIndex - firstIndex + 1));
        }

        public T GetStageByClass<T>() where T : class, IModelCalculation
        {
            // Returns the first stage assignable to T, or null if there is none.
            return _stages.Where(s => s is T).Cast<T>().FirstOrDefault();
        }

        public IModelCalculation GetStage(ModelStageType stageType)
        {
            // Returns null when no stage has this type; at most one stage can match.
            return _stages.Where(s => s.ModelStageType == stageType).Cast<IModelCalculation>().FirstOrDefault();
        }

        public IModelStageCollection Replace(IModelStage stage)
        {
            return Replace(new[] { stage });
        }

        public IModelStageCollection Replace(IList<IModelStage> stages)
        {
            var newStages = new List<IModelStage>(_stages);
            foreach (var newStage in stages)
            {
                // The index comes from the original list and is still valid in the copy, because
                // each replacement keeps its position; a type that is not present throws before
                // any collection is built.
                int indexOfExistingStage = _stages.FindIndex(s => s.ModelStageType == newStage.ModelStageType);
                if (indexOfExistingStage == -1)
                {
                    throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Stage of type '{0}' does not exist, so cannot be replaced.", newStage.ModelStageType));
                }

                newStages.RemoveAt(indexOfExistingStage);
                newStages.Insert(indexOfExistingStage, newStage);
            }
            // The new collection reruns the constructor checks and subscribes to the replacement
            // stages' events.
            return new ModelStageCollection(newStages);
        }
    }
}
