namespace Gallavia.FittingSimulator
{
    /// <summary>  Creates the simulated fitting system. </summary>
    public abstract class Fittingimulator
    {
        /// <summary>
        /// Every call returns a new, independent simulator for the given model name.
        /// </summary>
        public static IFittingSimulator getFittingSystem(string model)
        {
            return new FittingSimulator(model);
        }
    }
}
