/*
 * Holds a normalized minimum and maximum pair, assigned in the constructor and kept as public
 * fields.
 */
namespace PRINOZO.FCP.Protocols.Piccolo
{
    public class LpiDefinitionRange
    {
        public int NormalizedMinimum;
        public int NormalizedMaximum;

        public LpiDefinitionRange(int normalizedMinimum, int normalizedMaximum)
        {
            NormalizedMinimum = normalizedMinimum;
            NormalizedMaximum = normalizedMaximum;
        }
    }
}
