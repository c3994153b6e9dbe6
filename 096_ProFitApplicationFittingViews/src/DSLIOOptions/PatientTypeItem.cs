/*
 * Pairs a PatientType value with the Text shown for it; ToString returns that Text.
 */
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace ProFit.Application.FittingViews.DSLIOOptions
{
    public class PatientTypeItem
    {
        public PatientTypeItem() { }

        public PatientTypeItem(string text, PatientType type)
        {
            Text = text;
            Value = type;
        }

        public override string ToString()
        {
            return Text;
        }

        public PatientType Value { get; set; }

        public string Text { get; set; }
    }
}
