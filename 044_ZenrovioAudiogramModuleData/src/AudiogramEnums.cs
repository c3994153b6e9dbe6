namespace Zenrovio.AudiogramModule.Data
{
    // Value enums of the audiogram session model. Each is stored as one 16-bit word of the
    // session record; the values that a record's words share with the Audiological200 enums are
    // the same numbers, so that a record written here is read back by the raw-data readers. The
    // value 1 is what an empty record holds (CTAudioSession200 fills it), hence "no signal".

    public enum Side
    {
        Left,
        Right,
        Both,
        Binaural = Both
    }

    public enum PureToneAudiogramType
    {
        AirConduction,
        AC = AirConduction,
        AirConverted = AirConduction,
        BoneConduction,
        BC = BoneConduction,
        BoneConverted = BoneConduction,
        UncomfortableLevel,
        UCL = UncomfortableLevel,
        MCL
    }

    public enum SpeechAudiogramType
    {
        WordRecognition,
        DiscriminationLoss = WordRecognition,
        SpeechReceptionThreshold,
        ReceptionThreshold = SpeechReceptionThreshold,
        MostComfortableLevel,
        MCL = MostComfortableLevel,
        UnconvertedUCL,
        UCL = UnconvertedUCL
    }

    public enum SignalOutput
    {
        NOSIGNAL = 1,
        EarPhoneNull = NOSIGNAL,
        Nothing = NOSIGNAL,
        LeftEarPhone = 3,
        Left = LeftEarPhone,
        RightEarPhone = 4,
        Right = RightEarPhone,
        BothEarPhones = 5,
        Binaural = BothEarPhones,
        BoneLeft = 7,
        BoneRight = 8,
        BoneBoth = 9
    }

    public enum Signal
    {
        Undefined00 = 0,
        Sinus = 2,
        Pulse = 3,
        TestSignal = 6
    }

    public enum AUXParm
    {
        Undefined01 = 1,
        WithoutMaskOtherEar = 2
    }

    public enum Condition
    {
        NullBoth = 1,
        BC = 2,
        Ear = 3,
        MeasuringTone = 4
    }

    public enum dbWeighting
    {
        dBA = 4,
        Lin = 5
    }

    public enum PresentType
    {
    }

    public enum TransType
    {
    }

    public enum TransCalStand
    {
    }

    public enum PointStatus
    {
        // 105 (audiogram editor points): the numbers of the record's TPointStatus.
        Active = 2,
        NoResponse = 4
    }
}
