namespace PRINOZO.VirtualFitting.ComponentFramework.Data
{
    /// <summary>
    /// Transducer the audiogram was measured with.
    /// </summary>
    public enum AudiometryType
    {
        InsertHeadphone,
        Headphone,

        // 065: the transducers of the DSL v5 preferences (TransducerType) no file numbers here: values of their own
        Inserts = InsertHeadphone,
        WindowsSoundOut = 6,
        AudioMasterHouseEarphone,
        AudioMasterHouseReceiver,
        AudioMasterHouseInserts,
        ForceFieldStereoSpeakers,
    }
}
