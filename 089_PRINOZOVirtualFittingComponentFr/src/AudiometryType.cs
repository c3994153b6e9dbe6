namespace PRINOZO.VirtualFitting.ComponentFramework.Data
{
    /// <summary>
    /// Transducer the audiogram was measured with.
    /// </summary>
    public enum AudiometryType
    {
        InsertHeadphone,
        Headphone,

        // 065: the transducers of the DSL v5 preferences (TransducerType): values of their own
        Inserts = InsertHeadphone,
        WindowsSoundOut = 6,
        AudioMasterHouseEarphone,
        AudioMasterHouseReceiver,
        AudioMasterHouseInserts,
        ForceFieldStereoSpeakers,

        // 096 DSLIOOptions: the DSL v5 options' threshold types: Air is the air-conduction audiometry the options
        // default to (inserts)
        Air = InsertHeadphone,
        Bone = 11,
        AbrBekesy = 12,
        AbrClicK = 13,
        AbrToneBurst = 14,
        Assr = 15,
        Spectrum = 16,
    }
}
