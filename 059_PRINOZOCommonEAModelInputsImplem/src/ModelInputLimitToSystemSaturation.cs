/*
 * Holds a saturation flag that defaults to true; the plain auto-property raises no change
 * notification, so setting it triggers nothing here.
 */
namespace PRINOZO.Common.EAModel.Inputs.Implementation
{
    public class ModelInputLimitToSystemSaturation : IModelInputLimitToSystemSaturation
    {
        public ModelInputLimitToSystemSaturation()
        {
            PreventSaturation = true;
        }

        public ModelInputLimitToSystemSaturation(bool initialPreventSaturation)
        {
            PreventSaturation = initialPreventSaturation;
        }

        public bool PreventSaturation { get; set; }
    }
}
