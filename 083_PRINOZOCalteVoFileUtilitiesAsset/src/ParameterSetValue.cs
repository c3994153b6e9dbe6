/*
 * One named value within a context, turned into a parameter identifier by ParameterSetSerializer.
 */
namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester
{
    public class ParameterSetValue
    {
        public string Context { get; set; }
        public string Name { get; set; }
        public object Value { get; set; }
    }
}
