namespace PRINOZO.FCP.FirmwareServices.ToneGeneration
{
    /// <summary>
    /// The indicator event a voice phrase is presented for; voice phrase data stores it as an integer.
    /// </summary>
    public enum PhrasePresentationType
    {
        None = 0,
        PowerOn,
        MemoryChange,
        LowBattery,
        StandBy,
        SelfDiagSuccess,
        SelfDiagFailAndReminder
    }
}
