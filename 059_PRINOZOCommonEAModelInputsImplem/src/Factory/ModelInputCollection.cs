using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace PRINOZO.TeldeLia.EAModel.Inputs.Factory
{
    /// <summary>
    /// Model inputs, at most one provider of each model input interface (the interfaces of
    /// PRINOZO.Common.EAModel.Inputs).
    /// </summary>
    public class ModelInputCollection : IModelInputCollection
    {
        private const string ModelInputNamespace = "PRINOZO.Common.EAModel.Inputs";

        private readonly List<object> _modelInputs = new List<object>();

        public ModelInputCollection(IEnumerable<object> modelInputs)
        {
            foreach (var modelInput in modelInputs)
            {
                AddOrReplace(modelInput);
            }
        }

        /// <summary>
        /// A feature that provides, say, the plumbing gain replaces the default plumbing input but no
        /// other input; a null input is ignored.
        /// </summary>
        public void AddOrReplace(object modelInput)
        {
            if (modelInput == null)
            {
                return;
            }
            var provided = ModelInputInterfaces(modelInput.GetType());
            _modelInputs.RemoveAll(existing => ModelInputInterfaces(existing.GetType()).Overlaps(provided));
            _modelInputs.Add(modelInput);
        }

        private static HashSet<Type> ModelInputInterfaces(Type type)
        {
            return new HashSet<Type>(type.GetInterfaces().Where(i => i.Namespace == ModelInputNamespace));
        }

        public IEnumerator<object> GetEnumerator() => _modelInputs.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
