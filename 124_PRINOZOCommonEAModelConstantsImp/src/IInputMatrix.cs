using System.Collections.Generic;

namespace PRINOZO.Common.EAModel.Constants
{
    /// <summary>
    /// A matrix read by rows; row i holds the weights of the input bins for output i.
    /// </summary>
    public interface IInputMatrix<out TRow>
    {
        TRow this[int index] { get; }
    }

    /// <summary>
    /// A matrix of real weights.
    /// </summary>
    public interface IInputMatrix : IInputMatrix<IReadOnlyList<double>>
    {
    }
}
