namespace PRINOZO.Common.EAModel.Constants
{
    /// <summary>
    /// Weights of the channels in each output bin.
    /// </summary>
    public interface IOutputMatrix
    {
        double this[int frequency, int channel, int index] { get; }

        /// <summary>
        /// The sum over the channels of the weights of (frequency, index) times the values.
        /// </summary>
        double DotProduct(int frequency, int index, double[] values);
    }
}
