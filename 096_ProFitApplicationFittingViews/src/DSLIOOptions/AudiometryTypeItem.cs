/*
 * Pairs a display string with an audiometry type and an auditory brainstem response flag. ToString
 * returns the text, so a list control shows the label while code reads the type and the flag.
 */
namespace ProFit.Application.FittingViews.DSLIOOptions
{
    using PRINOZO.VirtualFitting.ComponentFramework.Data;

    public class AudiometryTypeItem
    {
        public AudiometryTypeItem(string text, AudiometryType type, bool abrEnabled)
        {
            Text = text;
            Value = type;
            AuditoryBrainstemResponseEnabled = abrEnabled;
        }

        public override string ToString()
        {
            return Text;
        }

        public string Text { get; set; }

        public AudiometryType Value { get; set; }

        public bool AuditoryBrainstemResponseEnabled { get; set; }
    }
}
