namespace Zenrovio.AudiogramModule.Data
{
    /// <summary>
    /// How an audiogram was measured: the first and second channel's signal, output, presentation,
    /// transducer and weighting, and the word list of a speech test.
    /// </summary>
    public class MeasuringCondition
    {
        public Signal SignalType1 { get; set; }
        public Signal SignalType2 { get; set; }
        public AUXParm AuxParm1 { get; set; }
        public AUXParm AuxParm2 { get; set; }
        public SignalOutput SignalOutput1 { get; set; }
        public SignalOutput SignalOutput2 { get; set; }
        public PresentType PresentType1 { get; set; }
        public PresentType PresentType2 { get; set; }
        public TransType TransType1 { get; set; }
        public TransType TransType2 { get; set; }
        public TransCalStand TransCalStand1 { get; set; }
        public TransCalStand TransCalStand2 { get; set; }
        public dbWeighting dBWeighting1 { get; set; }
        public dbWeighting dBWeighting2 { get; set; }
        public Condition Condition1 { get; set; }
        public Condition Condition2 { get; set; }

        /// <summary>Name of the speech word list; at most 16 characters are stored.</summary>
        public string WordList { get; set; } = string.Empty;
    }
}
