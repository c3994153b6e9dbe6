namespace PRINOZO.TeldeLia.DataAccess
{
    /// <summary>
    /// An audio input of a hearing aid design, by its name in the product data (INPUT_TYPE).
    /// </summary>
    public enum CircuitAudioInputType
    {
        FrontMicrophone,
        RearMicrophone,
        Telecoil,
    }
}
