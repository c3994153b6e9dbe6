namespace PRINOZO.Common.EAModel.Inputs
{
    /// <summary>
    /// The gain reduction per channel while the wearer gets used to the fitting.
    /// </summary>
    public interface IModelInputGainAcclimationReduction : IModelChangeNotifier
    {
        bool GainAcclimationReductionAppliedInModeling { get; set; }

        double[] GetReductionValues();
    }
}
