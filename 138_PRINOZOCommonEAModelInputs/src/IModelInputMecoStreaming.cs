namespace PRINOZO.Common.EAModel.Inputs
{
    /// <summary>
    /// The compression settings used while streaming, under their own input source.
    /// </summary>
    public interface IModelInputMecoStreaming
    {
        IModelInputMecoPreset StreamingMecoInputs { get; }
    }
}
