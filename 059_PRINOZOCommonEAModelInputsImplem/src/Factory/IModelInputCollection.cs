using System.Collections.Generic;

namespace PRINOZO.TeldeLia.EAModel.Inputs.Factory
{
    /// <summary>
    /// The inputs an electro-acoustic model is built with.
    /// </summary>
    public interface IModelInputCollection : IEnumerable<object>
    {
        /// <summary>
        /// Adds the input in place of the inputs that provide any of the same model inputs.
        /// </summary>
        void AddOrReplace(object modelInput);
    }
}
