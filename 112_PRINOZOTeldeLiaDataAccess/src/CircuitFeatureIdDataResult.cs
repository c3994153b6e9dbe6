/*
 * Result row holding one circuit feature id as an integer.
 */
namespace PRINOZO.TeldeLia.DataAccess
{
    public class CircuitFeatureIdDataResult
    {
        public int CircuitFeatureId { get; set; }
    }
}
